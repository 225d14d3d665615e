using Milavik.Collecteur.Gestion;

namespace Milavik.Collecteur
{
    public class ExecutionClient : Execution
    {
        private bool m_aRéussi;
        private string m_message;

        /// <summary>
        /// Failure gets a fixed generic message. Success leaves the message null.
        /// </summary>
        public ExecutionClient(bool _aRéussi)
        {
            m_aRéussi = _aRéussi;
            m_message = _aRéussi ? null : "Erreur sur une ou plusieures variables";
        }

        public ExecutionClient(string _message)
        {
            // Success means no message: null or "" counts as success, any other text as failure.
            m_aRéussi = string.IsNullOrEmpty(_message);
            m_message = _message;
        }

        public override string GetMessageErreur()
        {
            return m_message;
        }

        public override bool AReussi()
        {
            return m_aRéussi;
        }

        /// <summary>
        /// Cette fonction renvoi la liste des variables qui sont "concernée" par l'execution , tester les méthodes qui héritent 
        /// pour comprendre le fonctionnement
        /// </summary>
        /// <returns></returns>
        public virtual string[] GetVarList()
        {
            // The base class knows no variables. Callers must handle null.
            return null;
        }

    }
}
