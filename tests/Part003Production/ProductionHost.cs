using System;
using System.IO;
using System.Linq;
using BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.SmartHmi.WopProduction;
using HmiHost;
using Xunit;

namespace BelneVel.Tests.Part003Production
{
    /// <summary>
    /// The host stand-in over a temporary folder; the installed WopCore package brings the template "Empty" and its
    /// production variables on the controller.
    /// </summary>
    public sealed class ProductionHost : IDisposable
    {
        public const string Ret = "X_HMILoadProduction_Ret.";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "p003p_" + Guid.NewGuid().ToString("N"));
        public readonly Host Host;

        public ProductionHost()
        {
            Host = Host.Start(Folder);
        }

        public WopProductionViewModel Vm => Host.WopProduction;

        public T Dialog<T>() => Assert.IsType<T>(Vm.CurrentDialogViewModel);

        /// <summary>A file in the controller's memory.</summary>
        public string Ram(string folder, string file) => Path.Combine(Vm.DataBase.RamFolder, folder, file);

        public string[] RamTrajectories() => Directory.GetFiles(Path.Combine(Vm.DataBase.RamFolder, ProductionAccess.TrajectoriesKrcFolder), "*.src").Select(Path.GetFileName).OrderBy(f => f).ToArray();

        public void Set(string name, object value) => Host.Variables.SetVar("", name, value);

        public T Var<T>(string name) => Host.Variables.ShowVar<T>("", name);

        /// <summary>The PLC asks for a production, reads the answer and drops its request.</summary>
        public int PlcRequest(int code)
        {
            Set(Ret + "RequestProdNumber", code);
            Set(Ret + "RequestLoadProd", true);
            Vm.PlcHandshake();
            int result = Var<int>(Ret + "Result");
            Set(Ret + "RequestLoadProd", false);
            Vm.PlcHandshake();
            Assert.Equal(0, Var<int>(Ret + "Result"));
            return result;
        }

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
