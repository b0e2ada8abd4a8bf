using System;

namespace BelneVel.Variables.SmartHmi.Dialog
{
   /// <summary>
   /// Dialog Result.
   /// </summary>
    [Flags]
   public enum DialogResult
   {
      /// <summary>
      /// The ok result.
      /// </summary>
      Ok = 4,

      /// <summary>
      /// The apply result.
      /// </summary>
      Apply = 1,

      /// <summary>
      /// The cancel result.
      /// </summary>
      Cancel = 2,
   }
}
