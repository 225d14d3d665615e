using System;

namespace Milavik.Collecteur.Gestion
{
    /// <summary>
    /// Une exécution du collecteur, transmise par valeur à ses clients
    /// </summary>
    [Serializable]
    public class ExecutionDC : ExecutionString
    {
        #region Procédures et Fonctions
        public ExecutionDC(string _message)
            : base(_message)
        {
        }
        #endregion
    }
}
