using System;
using System.Collections.Generic;

namespace Milavik.Collecteur.Gestion
{
    /// <summary>
    /// Un noeud de l'arbre de diagnostic : ses enfants et les exécutions de ses opérations
    /// </summary>
    [Serializable]
    public class Diagnostic
    {
        #region Champs Privés
        private string m_nom;
        private string m_fichier;
        private List<Diagnostic> m_enfants = new List<Diagnostic>();
        private Dictionary<string, Operation> m_operations = new Dictionary<string, Operation>();
        #endregion

        protected TypeOperation m_DiagStateFiltre;

        #region Procédures et Fonctions
        public Diagnostic(string _nom, string _fichier)
        {
            m_nom = _nom;
            m_fichier = _fichier;
        }

        public string Nom
        {
            get { return m_nom; }
        }

        public void AddChild(Diagnostic _enfant)
        {
            m_enfants.Add(_enfant);
        }

        /// <summary>
        /// Ajoute une exécution à l'opération _opId, créée à sa première exécution
        /// </summary>
        public void AddExecution(string _opId, TypeOperation _type, Execution _execution)
        {
            Operation operation;
            if (!m_operations.TryGetValue(_opId, out operation))
            {
                operation = new Operation(_type);
                m_operations.Add(_opId, operation);
            }
            operation.Executions.Add(_execution);
        }

        /// <summary>
        /// Renvoi la dernière exécution de l'opération _opId, null si elle n'a jamais été enregistrée
        /// </summary>
        public Execution LastExecution(string _opId)
        {
            Operation operation;
            if (!m_operations.TryGetValue(_opId, out operation))
                return null;
            return operation.Executions[operation.Executions.Count - 1];
        }
        #endregion
    }
}
