// Stand-in for the host SDK: namespaces the plug-ins import (parts 001, 003, 004, 005) while their code uses none of their types. A
// using directive needs its namespace to hold a type, so each holds one empty internal class.
namespace BelneVel.Common.Core.Diagnostics { internal static class ImportedNamespace { } }
namespace BelneVel.Common.Core.Util { internal static class ImportedNamespace { } }
namespace BelneVel.Common.Technology.Api.ProRobot { internal static class ImportedNamespace { } }
namespace BelneVel.Common.Technology.IsxBitmapApi { internal static class ImportedNamespace { } }
namespace BelneVel.Common.Technology.File { internal static class ImportedNamespace { } }
namespace BelneVel.Common.Model.VarAccessors.Variables { internal static class ImportedNamespace { } }
namespace BelneVel.Krc.Model.Variables { internal static class ImportedNamespace { } }
namespace BelneVel.CoreUtil.GoodHelp { internal static class ImportedNamespace { } }
namespace BelneVel.CoreUtil.SmartHmi.Services.Providers { internal static class ImportedNamespace { } }
namespace BelneVel.CoreUtil.SmartHmi.Services.Variables { internal static class ImportedNamespace { } }
namespace BelneVel.HmiDynamicForms.InlineFormSections.Drawings { internal static class ImportedNamespace { } }
namespace BelneVel.HmiDynamicForms.InlineFormSections.Toolbox { internal static class ImportedNamespace { } }
namespace BelneVel.CoreUtil.Resourcing { internal static class ImportedNamespace { } }
namespace BelneVel.Krl.Formatting.Identifiers { internal static class ImportedNamespace { } }
namespace BelneVel.Common.Technology.TechHandler2.Attributes { internal static class ImportedNamespace { } }
namespace BelneVel.Atoms.Atoms { internal static class ImportedNamespace { } }
namespace BelneVel.KRL { internal static class ImportedNamespace { } }
namespace BelneVel.SmartHMI.UIFrameworkServices.Graphics { internal static class ImportedNamespace { } }
namespace BelneVel.CommonLegacy.Krc.ServiceLib { internal static class ImportedNamespace { } }
namespace Ade.ObjectStore { internal static class ImportedNamespace { } }
namespace BelneVel.CoreUtil.Windows { internal static class ImportedNamespace { } }
namespace BelneVel.CoreUtil.Windows.Dialogs { internal static class ImportedNamespace { } }
namespace BelneVel.CoreUtil.Collection { internal static class ImportedNamespace { } }
namespace BelneVel.CoreUtil.Diagnostics.Trace { internal static class ImportedNamespace { } }
namespace BelneVel.Common.Technology.ModelSupport { internal static class ImportedNamespace { } }
namespace BelneVel.SmartHMI.ControlLibrary.Kep { internal static class ImportedNamespace { } }
namespace BelneVel.SmartHMI.ControlLibrary.Helper { internal static class ImportedNamespace { } }

namespace BelneVel.Common.Technology.InlineFormGeneration
{
  /// <summary>Named by an alias of the plug-ins (part 004), which use none of its values.</summary>
  public enum AttributeType
  {
  }
}
