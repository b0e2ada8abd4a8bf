// Stand-in for the HMI host program: start of part 001 (configurable variables page).
using System;
using System.Reflection;
using BelneVel.Common.Attributes;
using BelneVel.Variables.SmartHmi.ViewModels;

namespace HmiHost
{
  public partial class Host
  {
    public const string VariablesView = "BelneVel.Variables.SmartHmi.Views.LuxuriousView, BelneVel.Variables.SmartHmi";

    public LuxuriousViewModel VariablesViewModel { get; private set; }

    partial void StartPart001()
    {
      // The view names its view model by [ViewModelType]; the view is WPF, which Mono cannot load.
      Type viewModelType = typeof(LuxuriousViewModel);
      try
      {
        viewModelType = Type.GetType(VariablesView, true).GetCustomAttribute<ViewModelTypeAttribute>().ViewModelType;
      }
      catch (Exception e)
      {
        Console.WriteLine("View {0} not loaded here (WPF): {1}", VariablesView, e.GetBaseException().Message);
      }
      VariablesViewModel = Initialize((LuxuriousViewModel)Activator.CreateInstance(viewModelType));
      Console.WriteLine("Variables page: {0} started", viewModelType.Name);
    }

    /// <summary>Opens the variables page with "mode|technology|configFile": the view model connects, then gets the
    /// argument as LuxuriousView hands it over; the page is built when the dispatcher runs.</summary>
    public LuxuriousViewModel OpenVariablesPage(string argument)
    {
      VariablesViewModel.Connect();
      VariablesViewModel.InitializeArguments(argument);
      return VariablesViewModel;
    }
  }
}
