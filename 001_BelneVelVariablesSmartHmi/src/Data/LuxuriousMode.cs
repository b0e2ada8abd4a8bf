namespace BelneVel.Variables.SmartHmi.Data
{
   /// <summary>
   /// Luxurious mode
   /// </summary>
    public enum LuxuriousMode
   {
      /// <summary>
      /// The none mode.
      /// </summary>
      None,

      /// <summary>
      /// The config mode.
      /// </summary>
      Config,

      /// <summary>
      /// The normal mode.
      /// </summary>
      Normal,

      /// <summary>
      /// The monitor mode.
      /// </summary>
      Monitor,
   }
}
