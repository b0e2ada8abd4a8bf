// Stand-in for the HMI host program: start of part 006 (load data inline form).
namespace HmiHost
{
  public partial class Host
  {
    partial void StartPart006()
    {
      RegisterInlineForm("WopLoadData", "BelneVel.WopLoadData.SmartHmi.InlineForms.WopLoadDataInlineForm, BelneVel.WopLoadData.SmartHmi", "SetLoadData");
    }
  }
}
