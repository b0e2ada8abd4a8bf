using System;

namespace BelneVel.WopCore.SmartHmi.Data.WopMessage
{
    /// <summary>
    /// None (0) is the default value; only 1 to 4 choose a display type for the keyboard dialog.
    /// </summary>
    public enum ParamType
    {
        // Type non défini
        None = 0,
        // Pour les messages dialogue clavier affichage chaine
        TypeText = 1,
        // Pour les messages dialogue clavier affichage entier
        TypeInt = 2,
        // Pour les messages dialogue clavier affichage réel
        TypeReal = 3,
        // Pour les messages dialogue clavier affichage bool
        TypeBool = 4,
    }
}
