namespace BelneVel.WopCore.SmartHmi.InlineForms
{
    /// <summary>
    /// The values are set explicitly, so reordering the members leaves their numbers unchanged.
    /// </summary>
    public enum FormType
    {
        // Message de dialogue 
        DialogMessage = 0,
        // Message d'acquitement
        NotifyMessage = 1,
        // Message d'etat 
        StateMessage = 2,
        // Message de validation 
        QuitMessage = 3,
        // Message de suppression d'etat
        DelStateMessage = 4,
    }
}
