using BelneVel.WopCore.Common.Production;

namespace BelneVel.WopCore.SmartHmi.WopProduction
{
    /// <summary>
    /// Etat des productions
    /// </summary>
    public enum ProductionLoadedResult
    {
        // La production est en cours de changement
        Loading = 0x1,
        /// <summary>
        /// Each value is a separate bit; 0x8 and 0x10 are not used.
        /// </summary>
        LoadedSuccess = 0x2,
        Error = 0x4,

        RobotInterpreter = 0x20,
        SubmitInterpreter = 0x40,
        Backup = 0x80,
        Clean = 0x100
    }


    public delegate void ProductionLoadedComplet(Production oldProd, Production prodRequest, ProductionLoadedResult result);
}
