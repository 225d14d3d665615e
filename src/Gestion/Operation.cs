/*
 * Holds one operation of a diagnostic: a type fixed at construction, and the list of its
 * executions, which callers append to directly through Executions, so the last element is the
 * latest one that Diagnostic.LastExecution returns.
 */
using System;
using System.Collections.Generic;

namespace Milavik.Collecteur.Gestion
{
    /// <summary>
    /// Une opération d'un diagnostic : son type et ses exécutions, dans l'ordre
    /// </summary>
    [Serializable]
    public class Operation
    {
        #region Champs Privés
        private TypeOperation m_type;
        private List<Execution> m_executions = new List<Execution>();
        #endregion

        #region Procédures et Fonctions
        public Operation(TypeOperation _type)
        {
            m_type = _type;
        }

        public TypeOperation Type
        {
            get { return m_type; }
        }

        public List<Execution> Executions
        {
            get { return m_executions; }
        }
        #endregion
    }
}
