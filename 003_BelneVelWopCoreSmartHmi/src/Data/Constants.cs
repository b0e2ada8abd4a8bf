/*
 * Shared constants: the folder path for screen files and the string names of the core, production,
 * licence and message events.
 */
namespace BelneVel.WopCore.SmartHmi.Data
{
    public static class Constants
    {
        #region Data
        public const string WopCoreScreenFilePath = @"C:\KRC\TP\WOPCore\SmartHMI";
        #endregion

        #region EventMessager
        public const string WopCoreEventName            = "WopCore";
        public const string WopProductionEventName      = "WopProduction";
        public const string WopLicenceEventName         = "WopLicence";
        public const string WopMessageEventName         = "WopMessage";
        #endregion
    }
}
