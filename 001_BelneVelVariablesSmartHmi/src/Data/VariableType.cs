using System;

namespace BelneVel.Variables.SmartHmi.Data
{
   /// <summary>
   /// Possible type for a variable.
   /// </summary>
   public enum VariableType
   {
      /// <summary>
      /// The none type.
      /// </summary>
      None,

      /// <summary>
      /// The String type.
      /// </summary>
      String,

      /// <summary>
      /// The Int type.
      /// </summary>
      Int,

      /// <summary>
      /// The Real type.
      /// </summary>
      Real,

      /// <summary>
      /// The Bool type.
      /// </summary>
      Bool,

      /// <summary>
      /// The InAddress type.
      /// </summary>
      InAddress,

      /// <summary>
      /// The OutAddress type.
      /// </summary>
      OutAddress,

      /// <summary>
      /// The Enum type.
      /// </summary>
      Enum,

      /// <summary>
      /// The Signal type.
      /// </summary>
      Signal,

      /// <summary>
      /// The DeclEnum type.
      /// </summary>
      DeclEnum,

      /// <summary>
      /// The image selector type.
      /// </summary>
      ImageSelector
   }
}
