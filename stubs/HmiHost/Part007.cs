// Stand-in for the HMI host program: start of part 007 (tool changer inline form and user-key bar).
using BelneVel.PelviRex.SmartHmi.StatusKeys;

namespace HmiHost
{
  public partial class Host
  {
    public PelviRexUserKeyRepository PelviRexBars { get; private set; }

    partial void StartPart007()
    {
      RegisterInlineForm("PelviRex", "BelneVel.PelviRex.SmartHmi.InlineForms.PelviRexInlineForm, BelneVel.PelviRex.SmartHmi", "Steering", "Control");
      PelviRexBars = AddUserkeyBars(new PelviRexUserKeyRepository());
    }
  }
}
