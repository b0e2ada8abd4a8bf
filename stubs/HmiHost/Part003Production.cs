// Stand-in for the HMI host program: start of part 003's production screen (its view model and the WopCore
// service), called from StartPart003.
using System;
using BelneVel.Common.Configuration;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.WopCore.SmartHmi.Services;
using BelneVel.WopCore.SmartHmi.WopProduction;

namespace HmiHost
{
  public partial class Host
  {
    public WopCoreService WopCoreService { get; private set; }
    public WopProductionViewModel WopProduction { get; private set; }

    /// <summary>Both are services under their own types, as the real host registers them.</summary>
    private void StartPart003Production()
    {
      AddHostService<IApplicationEnvironment, ApplicationEnvironment>(ApplicationEnvironment.Current);
      // The editor closes the program the robot interpreter cancels.
      Robot.Interpreters[InterpreterTypes.Robot].Cancelled += (s, e) => Editor?.CloseBuffer();
      WopCoreService = Initialize(new WopCoreService());
      Services.AddService(typeof(WopCoreService), WopCoreService);
      WopProduction = Initialize(new WopProductionViewModel());
      Services.AddService(typeof(WopProductionViewModel), WopProduction);
      Framework.StartupCompleted += (s, e) => Console.WriteLine("Productions: {0} in the controller's memory, {1} in all",
        WopProduction.CurrentProduction?.Name, WopProduction.DataBase.ProductionRepository.Productions.Count);
    }
  }
}
