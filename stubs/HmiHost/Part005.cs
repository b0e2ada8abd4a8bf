// Stand-in for the HMI host program: start of part 005 (gripper inline form and user-key bar).
using BelneVel.WopGripper.SmartHmi.StatusKeys;

namespace HmiHost
{
  public partial class Host
  {
    public WopGripperUserKeyRepository WopGripperBars { get; private set; }

    partial void StartPart005()
    {
      RegisterInlineForm("WopGripper", "BelneVel.WopGripper.SmartHmi.InlineForms.WopGripperInlineForm, BelneVel.WopGripper.SmartHmi", "Command", "Check");
      WopGripperBars = AddUserkeyBars(new WopGripperUserKeyRepository());
    }
  }
}
