using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using BelneVel.Variables.SmartHmi.Data;

namespace BelneVel.Variables.SmartHmi.Configuration
{
   /// <summary>
   /// '<Param>' XML elements' data.
   /// </summary>
   [Serializable]
   public class ParameterConfigData : BaseConfigData
   {
      /// <summary>
      /// Holds the parameter name.
      /// </summary>
      private string name;

      /// <summary>
      /// Gets or sets a value indicating whether the value should be crypted (true) or not (false).
      /// </summary>
      private bool isCrypted;

      /// <summary>
      /// Gets or sets a value indicating whether the value should be refreshed (true) or not (false).
      /// </summary>
      private bool isRefreshed;

      /// <summary>
      /// Gets or sets the value unit.
      /// </summary>
      private string unit;

      /// <summary>
      /// Gets or sets the help text.
      /// </summary>
      private string helpText;

      /// <summary>
      /// Gets or sets the path to navigate when the user perform a long click on the value.
      /// </summary>
      private string path;

      /// <summary>
      /// Gets or sets the value format.
      /// </summary>
      private string format;

      /// <summary>
      /// Gets or sets a value indicating whether the value is editable (true) or not (false).
      /// </summary>
      private bool isEditable;

      /// <summary>
      /// Gets or sets the user level needed to edit this data.
      /// </summary>
      private int editableUserLevel;


      /// <summary>
      /// Gets or sets the operation mode condition.
      /// </summary>
      private OperationModeCondition modeToEdit;

      /// <summary>
      /// Gets or sets the user level needed to see this data.
      /// </summary>
      private int visibilityUserLevel = 0;

      /// <summary>
      /// Holds condition which determine when a parameter should be displayed.
      /// Only mode allowed for now separated by comma without space.
      /// </summary>
      private string visibilityCondition;

      /// <summary>
      /// Holds the parameter's category name.
      /// </summary>
      private string category;

      /// <summary>
      /// Gets or sets the minimum value.
      /// </summary>
      private double minValue = double.NaN;

      /// <summary>
      /// Gets or sets the maximum value.
      /// </summary>
      private double maxValue = double.NaN;

      /// <summary>
      /// Gets or sets the variable type.
      /// </summary>
      private VariableType type;

      /// <summary>
      /// Gets or sets the possible values.
      /// </summary>
      private ObservableCollection<ValueItemConfigData> possibleValues;

      /// <summary>
      /// Gets or sets the position.
      /// </summary>
      private int position;

      /// <summary>
      /// Holds the subconfigdataelement iogrouplayout.
      /// </summary>
      private IOGroupConfigData ioGroupParams;

      /// <summary>
      /// Holds the subconfigdataelement imageSelector.
      /// </summary>
      private ImageSelectorConfigData imageSelectorParams;

      /// <summary>
      /// Initializes a new instance of the <see cref="ParameterConfigData"/> class.
      /// </summary>
      public ParameterConfigData()
      {
      }

      /// <summary>
      /// Gets or sets the parameter name.
      /// </summary>
      [XmlAttribute]
      public string Name
      {
         // Parameter setters follow the same rule as the group ones: only a real change sets
         // IsDirty and raises PropertyChanged with the property's own name.
         get
         {
            return this.name;
         }

         set
         {
            if (this.name != value)
            {
               this.name = value;
               this.IsDirty = true;
               this.FirePropertyChanged("Name");
            }
         }
      }

      /// <summary>
      /// Gets or sets a value indicating whether the value should be crypted (true) or not (false).
      /// </summary>
      [XmlAttribute]
      public bool IsCrypted
      {
         get
         {
            return this.isCrypted;
         }

         set
         {
            if (this.isCrypted != value)
            {
               this.isCrypted = value;
               this.IsDirty = true;
               this.FirePropertyChanged("IsCrypted");
            }
         }
      }

      /// <summary>
      /// Gets or sets a value indicating whether the value should be refreshed (true) or not (false).
      /// </summary>
      public bool IsRefreshed
      {
         get
         {
            return this.isRefreshed;
         }

         set
         {
            if (this.isRefreshed != value)
            {
               this.isRefreshed = value;
               this.IsDirty = true;
               this.FirePropertyChanged("IsRefreshed");
            }
         }
      }

      /// <summary>
      /// Gets or sets the value unit.
      /// </summary>
      public string Unit
      {
         get
         {
            return this.unit;
         }

         set
         {
            if (this.unit != value)
            {
               this.unit = value;
               this.IsDirty = true;
               this.FirePropertyChanged("Unit");
            }
         }
      }

      /// <summary>
      /// Gets or sets the help text.
      /// </summary>
      public string HelpText
      {
         get
         {
            return this.helpText;
         }

         set
         {
            if (this.helpText != value)
            {
               this.helpText = value;
               this.IsDirty = true;
               this.FirePropertyChanged("HelpText");
            }
         }
      }

      /// <summary>
      /// Gets or sets the path to navigate when the user perform a long click on the value.
      /// </summary>
      public string Path
      {
         get
         {
            return this.path;
         }

         set
         {
            if (this.path != value)
            {
               this.path = value;
               this.IsDirty = true;
               this.FirePropertyChanged("Path");
            }
         }
      }

      /// <summary>
      /// Gets or sets the value format.
      /// </summary>
      public string Format
      {
         get
         {
            return this.format;
         }

         set
         {
            if (this.format != value)
            {
               this.format = value;
               this.IsDirty = true;
               this.FirePropertyChanged("Format");
            }
         }
      }

      /// <summary>
      /// Gets or sets a value indicating whether the value is editable (true) or not (false).
      /// </summary>
      public bool IsEditable
      {
         get
         {
            return this.isEditable;
         }

         set
         {
            if (this.isEditable != value)
            {
               this.isEditable = value;
               this.IsDirty = true;
               this.FirePropertyChanged("IsEditable");
            }
         }
      }

      /// <summary>
      /// Gets or sets the user level needed to edit this data.
      /// </summary>
      /// <remarks>
      /// Usage of enum UserModeCondition is recommended.
      /// </remarks>
      public int EditableUserLevel
      {
         // The value is compared with user levels such as AllUser = 0, ExpertUser = 20 and
         // AdministratorUser = 30, so a level of 20 means expert or higher.
         get
         {
            return this.editableUserLevel;
         }

         set
         {
            if (this.editableUserLevel != value)
            {
               this.editableUserLevel = value;
               this.IsDirty = true;
               this.FirePropertyChanged("EditableUserLevel");
            }
         }
      }


      /// <summary>
      /// Gets or sets the operation mode condition.
      /// </summary>
      public OperationModeCondition ModeToEdit
      {
         get
         {
            return this.modeToEdit;
         }

         // The default is the first enum member, OnlyManualMode, so a parameter with no explicit
         // mode is not editable in running mode.
         set
         {
            if (this.modeToEdit != value)
            {
               this.modeToEdit = value;
               this.IsDirty = true;
               this.FirePropertyChanged("ModeToEdit");
            }
         }
      }

      /// <summary>
      /// Gets or sets the user level needed to see this data.
      /// </summary>
      /// <remarks>
      /// Usage of enum UserModeCondition is recommended.
      /// </remarks>
      public int VisibilityUserLevel
      {
         get
         {
            // The default of 0 matches UserModeCondition.AllUser, so a parameter is visible to
            // every user unless a level is set.
            return this.visibilityUserLevel;
         }
         set
         {
            if (this.visibilityUserLevel != value)
            {
               this.visibilityUserLevel = value;
               this.IsDirty = true;
               this.FirePropertyChanged("VisibilityUserLevel");
            }
         }
      }

      /// <summary>
      /// Gets or sets the value indicating the visibility condition.
      /// Only mode allowed for now separated by comma without space.
      /// </summary>
      public string VisibilityCondition
      {
         get
         {
            // Unlike the group condition, this may be null when the element is absent, so callers
            // have to handle both null and empty.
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

      /// <summary>
      /// Gets or sets the category name.
      /// Default value is the empty string.
      /// </summary>
      /// <value>The category name.</value>
      [XmlAttribute]
      [DefaultValue("")]
      public string Category
      {
         // DefaultValue("") only tells XmlSerializer to leave out the attribute when the value is
         // empty. It does not initialize the field, which stays null until it is set.
         get
         {
            return this.category;
         }

         set
         {
            if (this.category != value)
            {
               this.category = value;
               this.IsDirty = true;
               this.FirePropertyChanged("Category");
            }
         }
      }

      /// <summary>
      /// Gets or sets the minimum value.
      /// </summary>
      public double MinValue
      {
         get
         {
            // NaN is the default and means no lower bound. A NaN bound never compares equal, so
            // callers should test it with double.IsNaN.
            return this.minValue;
         }
         // Because NaN != NaN, assigning NaN when the value is already NaN still counts as a
         // change, so IsDirty is set and the event is raised.
         set
         {
            if (this.minValue != value)
            {
               this.minValue = value;
               this.IsDirty = true;
               this.FirePropertyChanged("MinValue");
            }
         }
      }

      /// <summary>
      /// Gets or sets the maximum value.
      /// </summary>
      public double MaxValue
      {
         get
         {
            // NaN means no upper bound. The same NaN comparison rule applies as for MinValue.
            return this.maxValue;
         }
         set
         {
            if (this.maxValue != value)
            {
               this.maxValue = value;
               this.IsDirty = true;
               this.FirePropertyChanged("MaxValue");
            }
         }
      }

      /// <summary>
      /// Gets or sets the variable type.
      /// </summary>
      public VariableType Type
      {
         get
         {
            // The default is VariableType.None when the element is absent.
            return this.type;
         }

         set
         {
            if (this.type != value)
            {
               this.type = value;
               this.IsDirty = true;
               this.FirePropertyChanged("Type");
            }
         }
      }

      /// <summary>
      /// Gets or sets the possible values.
      /// </summary>
      [XmlArray(ElementName = "PossibleValues")]
      [XmlArrayItem("Value")]
      public ObservableCollection<ValueItemConfigData> PossibleValues
      {
         // XmlSerializer fills this through the getter, adding one item per <Value> inside
         // <PossibleValues>, so the getter must never return null.
         get
         {
            // Never return a null data.
            if (this.possibleValues == null)
            {
               this.possibleValues = new ObservableCollection<ValueItemConfigData>();
            }

            return this.possibleValues;
         }
      }

      /// <summary>
      /// Gets or sets the position.
      /// </summary>
      public int Position
      {
         get
         {
            return this.position;
         }
         set
         {
            if (this.position != value)
            {
               this.position = value;
               this.IsDirty = true;
               this.FirePropertyChanged("Position");
            }
         }
      }

      /// <summary>
      /// Gets or sets the IOGroup input/output layout.
      /// </summary>
      public IOGroupConfigData IOGroupParams
      {
         get
         {
            // This stays null unless an IOGroupParams element is present, so callers must check it
            // before reading the bit lengths.
            return this.ioGroupParams;
         }

         set
         {
            // Reference equality is used because these classes do not override Equals. Assigning a
            // different object with identical contents still sets IsDirty.
            if (!object.ReferenceEquals(this.ioGroupParams, value))
            {
               this.ioGroupParams = value;
               this.IsDirty = true;
               this.FirePropertyChanged("IOGroupParams");
            }
         }
      }

      /// <summary>
      /// Gets or sets the image selector parameters.
      /// </summary>
      public ImageSelectorConfigData ImageSelectorParams
      {
         get
         {
            // This stays null unless the element is present, so callers must check it before use.
            return this.imageSelectorParams;
         }

         set
         {
            if (!object.ReferenceEquals(this.imageSelectorParams, value))
            {
               this.imageSelectorParams = value;
               this.IsDirty = true;
               this.FirePropertyChanged("ImageSelectorParams");
            }
         }
      }
   }

   /// <summary>
   /// XML possible value data element.
   /// </summary>
   [Serializable]
   public class ValueItemConfigData : BaseConfigData
   {
      /// <summary>
      /// Holds the value's key.
      /// </summary>
      private string key;

      /// <summary>
      ///  Holds the value.
      /// </summary>
      private string value;

      /// <summary>
      /// Initializes a new instance of the <see cref="ValueItemConfigData"/> class.
      /// </summary>
      public ValueItemConfigData()
      {
      }

      /// <summary>
      /// Gets or sets the value's key.
      /// </summary>
      [XmlAttribute]
      public string Key
      {
         get
         {
            return this.key;
         }

         set
         {
            if (this.key != value)
            {
               this.key = value;
               this.IsDirty = true;
               this.FirePropertyChanged("Key");
            }
         }
      }

      /// <summary>
      /// Gets or sets the value.
      /// </summary>
      [XmlText]
      public string Value
      {
         // Bound with XmlText, so the element's inner text becomes Value and the Key attribute
         // sits next to it.
         get
         {
            return this.value;
         }

         set
         {
            if (this.value != value)
            {
               this.value = value;
               this.IsDirty = true;
               this.FirePropertyChanged("Value");
            }
         }
      }
   }


   /// <summary>
   /// IOGroup parameters XML data.
   /// </summary>
   [Serializable]
   [XmlRoot(ElementName = "IOGroupParams")]
   public class IOGroupConfigData : BaseConfigData
   {
      /// <summary>
      /// Gets or sets th min number of bits of the variable.
      /// </summary>
      private int minBitsLength;

      /// <summary>
      /// Gets or sets th max number of bits of the variable.
      /// </summary>
      private int maxBitsLength;


      /// <summary>
      /// Initializes a new instance of the <see cref="IOGroupConfigData"/> class.
      /// </summary>
      public IOGroupConfigData()
      {
         // The default bit range is 1 to 32 when the attributes are absent. These are plain field
         // writes, so a new instance does not start dirty.
         this.minBitsLength = 1;
         this.maxBitsLength = 32;
      }

      /// <summary>
      /// Gets or sets th min number of bits of the variable.
      /// </summary>
      [XmlAttribute]
      public int MinBitsLength
      {
         get
         {
            return this.minBitsLength;
         }

         set
         {
            if (this.minBitsLength != value)
            {
               this.minBitsLength = value;
               this.IsDirty = true;
               this.FirePropertyChanged("MinBitsLength");
            }
         }
      }

      /// <summary>
      /// Gets or sets th max number of bits of the variable.
      /// </summary>
      [XmlAttribute]
      public int MaxBitsLength
      {
         get
         {
            return this.maxBitsLength;
         }

         set
         {
            if (this.maxBitsLength != value)
            {
               this.maxBitsLength = value;
               this.IsDirty = true;
               this.FirePropertyChanged("MaxBitsLength");
            }
         }
      }
   }

   /// <summary>
   /// XML image selector data element.
   /// </summary>
   [Serializable]
   [XmlRoot(ElementName = "ImageSelector")]
   public class ImageSelectorConfigData : BaseConfigData
   {
      /// <summary>
      /// Gets or sets the folder path.
      /// </summary>
      private string folderPath;

      /// <summary>
      /// Gets or sets the extensions of the image in the desired folder.
      /// </summary>
      private string extensions;

      /// <summary>
      /// Initializes a new instance of the <see cref="ImageSelectorConfigData"/> class.
      /// </summary>
      public ImageSelectorConfigData()
      {
      }

      /// <summary>
      /// Gets or sets the folder path.
      /// </summary>
      [XmlAttribute(AttributeName = "Folder")]
      public string FolderPath
      {
         // Serialized as the Folder attribute, not FolderPath, so renaming this property keeps the
         // XML format unchanged.
         get
         {
            return this.folderPath;
         }

         set
         {
            if (this.folderPath != value)
            {
               this.folderPath = value;
               this.IsDirty = true;
               this.FirePropertyChanged("FolderPath");
            }
         }
      }

      /// <summary>
      /// Gets or sets the extensions of the image in the desired folder.
      /// </summary>
      [XmlAttribute]
      public string Extensions
      {
         get
         {
            return this.extensions;
         }

         set
         {
            if (this.extensions != value)
            {
               this.extensions = value;
               this.IsDirty = true;
               this.FirePropertyChanged("Extensions");
            }
         }
      }
   }
}
