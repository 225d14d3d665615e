using System;

namespace Milavik.Collecteur.Gestion
{
    /// <summary>
    /// Une exécution faite d'un seul message : réussie quand le message est vide
    /// </summary>
    [Serializable]
    public class ExecutionString : Execution
    {
        #region Champs Privés
        private string m_message;
        #endregion

        #region Procédures et Fonctions
        public ExecutionString(string _message)
        {
            m_message = _message;
        }

        public override string GetMessageErreur()
        {
            return m_message;
        }

        public override bool AReussi()
        {
            return string.IsNullOrEmpty(m_message);
        }
        #endregion
    }
}
