namespace BelneVel.WopCore.SmartHmi.Data
{
    /// <summary>
    /// Invalid is 0, so a field that was never set reads as Invalid.
    /// </summary>
    public enum ExpressionState
    {
        // (Champs invalide)
        Invalid = 0,
        // Champs valide 
        Ok = 1,
        // Champs valide evalué à true
        True = 2,
        // Champs valide evalué à false 
        False = 3,
        // Champs non évalué car il n'est pas lié à d'autre expressions
        NeverCall = 4,
    }
}
