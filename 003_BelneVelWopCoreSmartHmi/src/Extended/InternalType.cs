namespace BelneVel.WopCore.SmartHmi.Extended
{
    /// <summary>
    /// Défini une liste d'éléments internes de type structurel
    /// </summary>
    public enum InternalType 
    {
        // Aucun élement
        None = 0,
        // Element de type variable énumératif
        EnmuElem = 1,
        // Element de type structurel
        StrucElem = 2,
    }
}
