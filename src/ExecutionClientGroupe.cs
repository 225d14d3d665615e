using System.Collections;
using System.Linq;

namespace Milavik.Collecteur
{
    /// <summary>
    /// spécialisation de la classe Execution , qui va permettre d'obtenir des informations sur les groupes d'une opération réussite ou échouées
    /// </summary>
    public class ExecutionClientGroupe : ExecutionClient
    {
        #region Champs Privés

        private string m_groupeName;
        private WrapperDC m_wrapperDC;
        private string m_message;

        #endregion

        #region Procédures et Fonctions

        /// <summary>
        /// The bool constructor leaves m_message null, so GetMessageErreur falls back to the text
        /// built from the group name.
        /// </summary>
        public ExecutionClientGroupe(WrapperDC _wrapperDC, bool _aRéussi, string _groupeName)
            : base(_aRéussi)
        {
            m_wrapperDC = _wrapperDC;
            m_groupeName = _groupeName;            
        }

        public ExecutionClientGroupe(WrapperDC _wrapperDC, string _message, string _groupeName)
            : base(_message)
        {
            m_message = _message;
            m_wrapperDC = _wrapperDC;
            m_groupeName = _groupeName;
        }

        /// <summary>
        /// Renvoi la liste des variables associées au groupe au moment de l'execution
        /// Attention : peut etre potentiellement Vide si la méthode m_wrapperDC echoue 
        /// ( exemple : pb de communication , le groupe n'existe plus, peu probable car l'execution dans ches un groupe n'en supprime jamais ( il est encore possible de le faire via les interfaces vc++ ) 
        /// 
        /// </summary>
        /// <returns></returns>
        public override string[] GetVarList()
        {
            // Each call is a remote round-trip. It also updates the wrapper's CommError and
            // ErrorDescription, which ClientDC reads after its own calls.
            ArrayList varList;
            m_wrapperDC.ListVariables(m_groupeName, out varList);
            // ListVariables sets the list to null when the wrapper refuses the call or catches an
            // exception. That case becomes an empty array, never null.
            if ( varList == null )
                return new string[0];
            else 
                return varList.ToArray(typeof(string)) as string[];
        }

        public override string GetMessageErreur()
        {
            if (!AReussi())
                return m_message ?? string.Format("Erreur sur une ou plusieures variables du groupe {0}", m_groupeName);
            else
                return "";
        }
        #endregion
    }
}
