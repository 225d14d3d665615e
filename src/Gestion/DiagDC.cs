using System;

namespace Milavik.Collecteur.Gestion
{
    /// <summary>
    /// Diagnostic du collecteur, transmis par valeur à ses clients
    /// </summary>
    [Serializable]
    public class DiagDC : Diagnostic
    {
        #region Procédures et Fonctions
        public DiagDC(string _nom)
            : base(_nom, null)
        {
        }
        #endregion
    }
}
