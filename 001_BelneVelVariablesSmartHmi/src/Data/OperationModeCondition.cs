namespace BelneVel.Variables.SmartHmi.Data
{
   /// <summary>
   /// Operation Mode Condition
   /// </summary>
   public enum OperationModeCondition
   {
      /// <summary> Parameter not editable in running mode. </summary>
      OnlyManualMode,    // Param not editable in running mode

      /// <summary> Parameter editable in all mode. </summary>
      AllRunningModes    // Param editable in all mode
   }

   /// <summary>
   /// Robot Mode Condition
   /// </summary>
   public enum RobotModeCondition
   {
      /// <summary> The all robot mode. </summary>
      AllMode, // Param visible & editable in all mode

      /// <summary> The free robot mode. </summary>
      FreeMode // Param visible & editable in free mode
   }

   /// <summary>
   /// User Mode Condition
   /// </summary>
   public enum UserModeCondition
   {
      /// <summary> The all user. </summary>
      AllUser = 0, // Param editable by all users

      /// <summary> The expert user. </summary>
      ExpertUser = 20, // Param editable by expert user

      /// <summary> The administrator user. </summary>
      AdministratorUser = 30 // Params editable by admin user
   }
}
