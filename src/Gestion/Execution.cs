using System;

namespace Milavik.Collecteur.Gestion
{
    /// <summary>
    /// Une exécution d'une opération : réussie ou échouée, avec son message d'erreur
    /// </summary>
    [Serializable]
    public abstract class Execution
    {
        #region Procédures et Fonctions
        public abstract string GetMessageErreur();

        public abstract bool AReussi();
        #endregion
    }
}
