using System;
using System.IO;
using System.Linq;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.WopLoadData.SmartHmi.InlineForms;
using HmiHost;
using Xunit;

namespace BelneVel.Tests.Part006
{
  /// <summary>The load data inline form is WPF-bound (its provider overrides a member returning a WPF control): the
  /// host stand-in's start registers it by name; opening it needs the real host.</summary>
  public class WopLoadDataRegistrationTests
  {
    [Fact]
    public void StartRegistersTheProviderWithItsCommands()
    {
      string folder = Path.Combine(Path.GetTempPath(), "part006-" + Guid.NewGuid());
      var host = Host.Start(folder);
      Directory.Delete(folder, true);
      Assert.True(Type.GetType(host.InlineForms.TypeNames["WopLoadData"], true).IsSubclassOf(typeof(InlineFormProviderBase)));
      Assert.All(host.InlineForms.Commands["WopLoadData"], c => Enum.Parse(typeof(FormType), c, true));
    }
  }
}
