namespace BelneVel.WopCore.Common.Production
{
    /// <summary>
    /// One call as read from WopUserCycleEquation.sub: the X_UserCycle_WOP[n] assignments.
    /// </summary>
    public class StrUserCycleWop
    {
        public int Index { get; set; }
        public int CodeCycle { get; set; }
        public string Equation1 { get; set; }
        public string Equation2 { get; set; }
        public string Equation3 { get; set; }
        public string GlobalEquation { get; set; }
        public string PathName { get; set; }
    }

    /// <summary>
    /// One module call inside a CASE of WopUserWorkPath.src.
    /// </summary>
    public class CallModuleStatement
    {
        public int NumLine { get; set; }
        public int CodeCycle { get; set; }
        public string ModuleCalled { get; set; }
        public string ModuleParameters { get; set; }
    }

    /// <summary>
    /// One CASE of WopUserWorkPath.src with the module calls of its body.
    /// </summary>
    public class CallStatement
    {
        public int NumLine { get; set; }
        public int CodeCycle { get; set; }
        public CallModuleStatement[] Modules { get; set; }
    }

    /// <summary>
    /// A call joined from both files by its cycle code.
    /// </summary>
    public class CallJoint
    {
        public int Index { get; set; }
        public int CodeCycle { get; set; }
        public string Equation1 { get; set; }
        public string Equation2 { get; set; }
        public string Equation3 { get; set; }
        public string GlobalEquation { get; set; }
        public string ModuleCalled { get; set; }
        public string ModuleParameters { get; set; }
    }
}
