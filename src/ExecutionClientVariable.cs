namespace Milavik.Collecteur
{
    /// <summary>
    /// spécialisation de la classe Execution , qui va permettre d'obtenir des informations sur les variables d'une opération réussie ou échouée
    /// </summary>
    public class ExecutionClientVariable : ExecutionClient
    {
        #region Champs Privés
        private string[] m_tabVarName;
        #endregion

        #region Procédures et Fonctions
        /// <summary>
        /// Success leaves the base message null; failure gives the generic text.
        /// </summary>
        public ExecutionClientVariable(bool _aRéussi, string[] _tabVarName)
            :base(_aRéussi)
        {
            // The array is stored as given, not copied. It may be null. For writes, ClientDC
            // builds it from the keys of the written list.
            m_tabVarName = _tabVarName;
           
        }

        public ExecutionClientVariable( string _message, string[] _tabVarName )
            : base(_message)
        {
            m_tabVarName = _tabVarName;
        }


        /// <summary>
        /// Renvoi la liste des noms des variables qui sont concerneés dans l'exececution
        /// Attention : peut etre potentiellement null si l'execution n'a pas/plus eu de sens, par exemple la lecture d'un groupe de variable qui ont étés supprimées avant 
        /// 
        /// </summary>
        /// <returns></returns>
        public override string[] GetVarList()
        {
            // Returns the stored reference, so changes made by the caller are seen by every
            // holder.
            return m_tabVarName;
        }

        #endregion
    }
}
