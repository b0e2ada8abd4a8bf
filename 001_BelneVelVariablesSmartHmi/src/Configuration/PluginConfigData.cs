using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using BelneVel.CoreUtil.IO;
using BelneVel.Variables.SmartHmi.ViewModels;

namespace BelneVel.Variables.SmartHmi.Configuration
{
   /// <summary>
   /// '<Collection>' root XML data.
   /// </summary>
   [Serializable]
   [XmlRoot(ElementName = "Collection")]
   public class PluginConfigData : BaseConfigData
   {
      /// <summary>
      /// Holds the '<Config>' XML element.
      /// </summary>
      private ViewConfigData config;

      /// <summary>
      /// Holds the <Group> XML element list.
      /// </summary>
      private ObservableCollection<ParametersGroupConfigData> groups;

      /// <summary>
      /// Initializes a new instance of the <see cref="PluginConfigData"/> class.
      /// </summary>
      public PluginConfigData()
      {
      }

      /// <summary>
      /// Gets or sets the '<Config>' XML element.
      /// </summary>
      [XmlElement(ElementName = "Config")]
      public ViewConfigData Config
      {
         // Lazily creating the element means callers can read Config.RowNbr without a null check,
         // even when the XML had no <Config> element and the serializer never called the setter.
         get
         {
            // Never return a null data.
            if (this.config == null)
            {
               // The fallback instance keeps the constructor defaults of 4 rows and 3 columns.
               this.config = new ViewConfigData();
            }

            return this.config;
         }

         set
         {
            // A null assigned here is not kept visible to readers, because the next get replaces
            // it with a fresh default instance.
            this.config = value;
         }
      }

      /// <summary>
      /// Gets or sets the <Group> XML element.
      /// </summary>
      [XmlElement(ElementName = "Group")]
      public ObservableCollection<ParametersGroupConfigData> Groups
      {
         // XmlSerializer fills a read-only collection property by calling this getter and adding
         // each <Group> element to the returned list, so the getter must never return null.
         get
         {
            // Never return a null data.
            if (this.groups == null)
            {
               // An empty list stands for a file with no <Group> elements, so callers can
               // enumerate it without a null check.
               this.groups = new ObservableCollection<ParametersGroupConfigData>();
            }

            return this.groups;
         }
      }

      /// <summary>
      /// Reads the current configuration from XML file.
      /// </summary>
      /// <param name="path">XML file path.</param>
      /// <returns>The loaded configuration.</returns>
      public static PluginConfigData Read(string path)
      {
         // Read never returns null: it returns either the deserialized data or an empty default
         // configuration.
         PluginConfigData result = null;

         try
         {
            // Any failure is caught below, including a missing file, unreadable XML or a type
            // mismatch.
            result = XmlSerializerHelper.DeserializeFromFile<PluginConfigData>(path);
         }
         catch (Exception exc)
         {
            // The exception is traced rather than rethrown, so a bad file degrades the panel to an
            // empty configuration instead of stopping the plugin.
            LuxuriousViewModel.trace.WriteException(exc, true);
            // An empty configuration has no groups and the default 4 x 3 layout, so nothing is
            // shown, but the code that reads it still works.
            result = new PluginConfigData();
         }

         return result;
      }
   }

   /// <summary>
   /// '<Group>' XML elements' data.
   /// </summary>
   [Serializable]
   public class ParametersGroupConfigData : BaseConfigData
   {
      /// <summary>
      /// Holds the group name.
      /// </summary>
      private string name;

      /// <summary>
      /// Gets or sets the value indicating whether this is the main group.
      /// </summary>
      private bool isMainGroup;

      /// <summary>
      /// Gets or sets the group's visibility user level.
      /// </summary>
      private int userLevel;

      /// <summary>
      /// Gets or sets the <see cref="ParameterConfigData"/> instances holded by this group.
      /// </summary>
      private ObservableCollection<ParameterConfigData> parameters;

      /// <summary>
      /// Holds condition which determine when a group should be displayed.
      /// </summary>
      private string visibilityCondition = string.Empty;

      /// <summary>
      /// Initializes a new instance of the <see cref="ParametersGroupConfigData"/> class.
      /// </summary>
      public ParametersGroupConfigData()
      {
      }

      /// <summary>
      /// Gets or sets the group name.
      /// </summary>
      [XmlAttribute]
      public string Name
      {
         get
         {
            return this.name;
         }

         set
         {
            // Every setter only marks the object dirty and raises PropertyChanged on a real
            // change, so assigning the same value, including during deserialization, does not mark
            // the data as edited.
            if (this.name != value)
            {
               this.name = value;
               // IsDirty is set before the notification so that handlers of the event already see
               // the object as modified.
               this.IsDirty = true;
               this.FirePropertyChanged("Name");
            }
         }
      }

      /// <summary>
      /// Gets or sets the value indicating whether this is the main group.
      /// </summary>
      [XmlAttribute]
      public bool IsMainGroup
      {
         get
         {
            return this.isMainGroup;
         }

         set
         {
            if (this.isMainGroup != value)
            {
               this.isMainGroup = value;
               this.IsDirty = true;
               this.FirePropertyChanged("IsMainGroup");
            }
         }
      }

      /// <summary>
      /// Gets or sets the group's visibility user level.
      /// </summary>
      [XmlAttribute]
      public int UserLevel
      {
         get
         {
            return this.userLevel;
         }

         set
         {
            if (this.userLevel != value)
            {
               this.userLevel = value;
               this.IsDirty = true;
               this.FirePropertyChanged("UserLevel");
            }
         }
      }

      /// <summary>
      /// Gets or sets the <see cref="ParameterConfigData"/> instances holded by this group.
      /// </summary>
      [XmlElement(ElementName = "Param")]
      public ObservableCollection<ParameterConfigData> Parameters
      {
         // Same rule as Groups: XmlSerializer adds each <Param> child to the list returned here,
         // so it must never be null.
         get
         {
            // Never return a null data.
            if (this.parameters == null)
            {
               this.parameters = new ObservableCollection<ParameterConfigData>();
            }

            return this.parameters;
         }
      }

      /// <summary>
      /// Gets or sets the value indicating the visibility condition.
      /// Only mode allowed for now separated by comma without space.
      /// </summary>
      [XmlAttribute]
      public string VisibilityCondition
      {
         // Unlike the parameter-level condition, this starts as the empty string, so an absent
         // attribute reads as empty and not as null.
         get
         {
            return this.visibilityCondition;
         }
         set
         {
            if (this.visibilityCondition != value)
            {
               this.visibilityCondition = value;
               this.IsDirty = true;
               this.FirePropertyChanged("VisibilityCondition");
            }
         }
      }
   }

   /// <summary>
   /// '<Config>' XML element data.
   /// </summary>
   [Serializable]
   public class ViewConfigData : BaseConfigData
   {
      /// <summary>
      /// Holds the row number per group.
      /// </summary>
      private int rowNbr;
      /// <summary>
      /// Holds the column number per group.
      /// </summary>
      private int columnNbr;
      /// <summary>
      /// Holds the program name.
      /// </summary>
      private string progName;

      /// <summary>
      /// Initializes a new instance of the <see cref="ViewConfigData"/> class.
      /// </summary>
      public ViewConfigData()
      {
         // This goes through the setter and so sets IsDirty on a new instance, while columnNbr is
         // assigned to the field directly and does not.
         this.RowNbr = 4;
         // Default grid per group is 4 rows by 3 columns, which gives at most 12 parameter cells
         // per page.
         this.columnNbr = 3;
      }

      /// <summary>
      /// Gets or sets the row number per group.
      /// </summary>
      public int RowNbr
      {
         get
         {
            return this.rowNbr;
         }

         set
         {
            if (this.rowNbr != value)
            {
               this.rowNbr = value;
               this.IsDirty = true;
               this.FirePropertyChanged("RowNbr");
            }
         }
      }

      /// <summary>
      /// Gets or sets the column number per group.
      /// </summary>
      public int ColumnNbr
      {
         get
         {
            return this.columnNbr;
         }

         set
         {
            if (this.columnNbr != value)
            {
               this.columnNbr = value;
               this.IsDirty = true;
               this.FirePropertyChanged("ColumnNbr");
            }
         }
      }

      /// <summary>
      /// Gets or sets the program name.
      /// </summary>
      public string ProgName
      {
         get
         {
            return this.progName;
         }

         set
         {
            if (this.progName != value)
            {
               this.progName = value;
               this.IsDirty = true;
               this.FirePropertyChanged("ProgName");
            }
         }
      }
   }
}
