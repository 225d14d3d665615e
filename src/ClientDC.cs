using Milavik.Collecteur.Gestion;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Milavik.Collecteur
{
    /// <summary>
    /// les différentes opérations effectuées par le client sont enregistrées, afin d'obtenir les log ET de générer les erreurs client.
    /// En exemple, une lecture de variable , si un groupe contient deux variables et que seulement une des valeurs est valide, la lecture du groupe renvoit un échec (un groupe est valide uniquement si toutes les variables qui le composent ont une valeur valide )
    /// </summary>
    public class ClientDC : Diagnostic
    {
        #region Champs Privés
        /// <summary>
        /// Prefix of the text logged when the wrapper reports an error; the wrapper's
        /// ErrorDescription is appended after the colon.
        /// </summary>
        private const string m_ErreurComm = "Problème de communication avec le collecteur : ";
        private WrapperDC m_serveurDC;
        private Diagnostic m_parent;
        #endregion

        #region Event
        /// <summary>
        /// c'est une variable static , car on veut uniquement un evenement sur cette event dans tt le projet
        /// </summary>
        public static event EventHandler VariablesEchangées;
        #endregion

        #region Procédures et Fonctions
        private Dictionary<string, Operation> m_operations = new Dictionary<string, Operation>();

        /// <summary>
        /// Shared by every instance so that each ClientDC gets its own suffix: two clients named
        /// "IHM" become "IHM [0]" and "IHM [1]". The increment runs inside the base-call argument,
        /// before the constructor body.
        /// </summary>
        private static int s_count = 0;
        public ClientDC(Diagnostic _parent, WrapperDC _serveurDC, string _nom)
            :base(_nom + " [" + s_count++ + "]", "XmlData:\\Common_data\\Collecteur\\ErreurExportXml.txt")
        {
            m_parent = _parent;
            m_serveurDC = _serveurDC;
            m_DiagStateFiltre = TypeOperation.Erreur;
            // The client registers with its parent only after both fields are set.
            m_parent.AddChild(this);
        }
        public WrapperDC WrapperDC
        {
            get{ return m_serveurDC;}
        }
        public Diagnostic DiagParent
        {
            get { return m_parent; }
        }
        /// <summary>
        /// Recuper la valeur d'une liste de variable
        /// </summary>
        /// <param name="_OperationId"></param>
        /// <param name="_tabVarName"></param>
        /// <param name="_listVal"></param>
        /// <returns></returns>
        public bool Variables_ReadValue(string _OperationId, string[] _tabVarName, out SortedList _listVal)
        {
            // The wrapper never throws. On failure it returns false and leaves _listVal null.
            bool bRet = m_serveurDC.Variables_ReadValue(_tabVarName, out _listVal);
            // The event fires only on success. Handlers get a copy of the list, so changing it
            // does not touch the list returned to the caller.
            if (bRet && VariablesEchangées != null)
                VariablesEchangées.Invoke(this, new ClientDCEventHandlerArg(_OperationId, null,
                    new SortedList(_listVal)));
            Execution execution = null;
            // The wrapper sets CommError for any exception, not only for a lost connection. It
            // stays set while the wrapper refuses calls after an error. So
            // ExecutionClientVariable(false, ...) is recorded only when the server itself answered
            // false.
            if (!bRet && m_serveurDC.CommError)
                execution = new ExecutionString(m_ErreurComm + m_serveurDC.ErrorDescription);
            else
                execution = new ExecutionClientVariable(bRet, _tabVarName);
            // Every call is recorded under _OperationId as ssDétails, whether it succeeds or
            // fails.
            AddExecution(_OperationId, TypeOperation.ssDétails, execution);
            return bRet;
        }


        /// <summary>
        /// Recuper la valeur d'une liste de variable
        /// </summary>
        /// <param name="_OperationId"></param>
        /// <param name="_tabVarName"></param>
        /// <param name="_listVal"></param>
        /// <returns></returns>
        public bool Variables_ReadLastEvent(string _OperationId, string[] _tabVarName, out SortedList _listVal)
        {
            // Same steps as Variables_ReadValue. Only the wrapper call differs.
            bool bRet = m_serveurDC.Variables_ReadLastEvent(_tabVarName, out _listVal);
            if (bRet && VariablesEchangées != null)
                VariablesEchangées.Invoke(this, new ClientDCEventHandlerArg(_OperationId, null,
                    new SortedList(_listVal)));
            Execution execution = null;
            if (!bRet && m_serveurDC.CommError)
                execution = new ExecutionString(m_ErreurComm + m_serveurDC.ErrorDescription);
            else
                execution = new ExecutionClientVariable(bRet, _tabVarName);
            AddExecution(_OperationId, TypeOperation.ssDétails, execution);
            return bRet;
        }



        /// <summary>
        /// Ecriture Variable simple ou variable liée à un brassage
        /// </summary>
        /// <param name="_OperationId"></param>
        /// <param name="_listVal"></param>
        /// <returns></returns>
        public bool Variables_WriteValue(string _OperationId, SortedList _listVal)
        {
            // Same steps as the reads, except that the logged names come from the written list
            // rather than from a name array.
            bool bRet = m_serveurDC.Variables_WriteValue(_listVal);
            if (bRet && VariablesEchangées != null)
                VariablesEchangées.Invoke(this, new ClientDCEventHandlerArg(_OperationId, null,
                    new SortedList(_listVal)));
            Execution execution = null;
            if (!bRet && m_serveurDC.CommError)
                execution = new ExecutionString(m_ErreurComm + m_serveurDC.ErrorDescription);
            else
                execution = new ExecutionClientVariable(bRet, new ArrayList(_listVal.Keys).ToArray(typeof(string)) as string[]);
            AddExecution(_OperationId, TypeOperation.ssDétails, execution);
            return bRet;
        }


        public bool Groupe_ReadValue(string _OperationId, string groupeName, out SortedList _listVal)
        {
            bool bRet = m_serveurDC.Groupe_ReadValue(groupeName, out _listVal);
            // Group operations pass groupeName to the event; variable operations pass null.
            if (bRet && VariablesEchangées != null)
                VariablesEchangées.Invoke(this, new ClientDCEventHandlerArg(_OperationId, groupeName,
                    new SortedList(_listVal)));
            Execution execution = null;
            if (!bRet && m_serveurDC.CommError)
                execution = new ExecutionString(m_ErreurComm + m_serveurDC.ErrorDescription);
            else
                execution = new ExecutionClientGroupe(m_serveurDC, bRet, groupeName);

            AddExecution(_OperationId, TypeOperation.ssDétails, execution);
            return bRet;
        }

        public bool Groupe_ReadLastEvent(string _OperationId, string groupeName, out SortedList _listVal)
        {
            // Same steps as Groupe_ReadValue, with the last valid values instead of the current
            // ones.
            bool bRet = m_serveurDC.Groupe_ReadLastEvent(groupeName, out _listVal);
            if (bRet && VariablesEchangées != null)
                VariablesEchangées.Invoke(this, new ClientDCEventHandlerArg(_OperationId, groupeName,
                    new SortedList(_listVal)));
            Execution execution = null;
            if (!bRet && m_serveurDC.CommError)
                execution = new ExecutionString(m_ErreurComm + m_serveurDC.ErrorDescription);
            else
                execution = new ExecutionClientGroupe(m_serveurDC, bRet, groupeName);    

            AddExecution(_OperationId, TypeOperation.ssDétails, execution);
            return bRet;
        }


        /// <summary>
        /// Ecriture variable groupée
        /// </summary>
        /// <param name="_OperationId"></param>
        /// <param name="groupeName"></param>
        /// <param name="_listVal"></param>
        /// <returns></returns>
        public bool Groupe_WriteValue(string _OperationId, string groupeName, SortedList _listVal)
        {
            // Same steps as the group reads. The event copies the list that was written.
            bool bRet = m_serveurDC.Groupe_WriteValue(groupeName, _listVal);
            if (bRet && VariablesEchangées != null)
                VariablesEchangées.Invoke(this, new ClientDCEventHandlerArg(_OperationId, groupeName,
                    new SortedList(_listVal)));
            Execution execution = null;
            if (!bRet && m_serveurDC.CommError)
                execution = new ExecutionString(m_ErreurComm + m_serveurDC.ErrorDescription);
            else
                execution = new ExecutionClientGroupe(m_serveurDC, bRet, groupeName);  
            AddExecution(_OperationId, TypeOperation.ssDétails, execution);
            return bRet;
        }
        #endregion
    }
}
