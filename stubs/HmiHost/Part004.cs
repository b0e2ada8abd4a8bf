// Stand-in for the HMI host program: start of part 004 (motion inline forms).
namespace HmiHost
{
  public partial class Host
  {
    partial void StartPart004()
    {
      const string assembly = ", BelneVel.SeldeTra.SmartHmi";
      const string forms = "BelneVel.SeldeTra.SmartHmi.InlineForms.";
      RegisterInlineForm("XpertMotion", forms + "XpertMotion" + assembly, "PTP", "LIN", "CIRC");
      RegisterInlineForm("ExpertPoints", forms + "ExpertPoints" + assembly, "PTP", "LIN", "CIRC");
      RegisterInlineForm("OffsetMotion", forms + "OffsetMotion" + assembly, "PTP", "LIN");
      RegisterInlineForm("SearchAndStop", forms + "SearchAndStop" + assembly, "SearchAndStop");
      RegisterInlineForm("BaseSelection", forms + "BaseSelection" + assembly, "SelectBase");
      RegisterInlineForm("ToolSelection", forms + "ToolSelection" + assembly, "SelectTool");
      RegisterInlineForm("SpeedModification", forms + "SpeedModification" + assembly, "SpeedModif");
      RegisterInlineForm("ApproxModification", forms + "ApproxModification" + assembly, "ApproxModif");
      RegisterInlineForm("AccelerationModification", forms + "AccelerationModification" + assembly, "AccModif");
      RegisterInlineForm("ExpertWait", forms + "ExpertWait" + assembly, "ExpertWait");
      RegisterInlineForm("LimitPtpMotion", forms + "LimitPtpMotion" + assembly, "LimitRange");
    }
  }
}
