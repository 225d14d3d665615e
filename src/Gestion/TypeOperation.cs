namespace Milavik.Collecteur.Gestion
{
    /// <summary>
    /// Type d'une opération enregistrée dans un diagnostic
    /// </summary>
    public enum TypeOperation
    {
        ssDétails,
        Erreur
    }
}
