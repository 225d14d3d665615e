namespace Milavik.Collecteur.Gestion
{
    /// <summary>
    /// Etat d'un serveur d'équipement tel que le collecteur le donne
    /// </summary>
    public enum StateServer
    {
        Connected,
        Disconnected,
        Simulated,
        /// <summary>
        /// le collecteur ne peut pas être interrogé
        /// </summary>
        Blocked
    }
}
