/*
 * Models a page of controller parameters for the HMI: a page holds parameter models, and each
 * parameter sits in a group and in a category within that group. All models derive from ModelBase,
 * which links them to the shared Environment and supplies the lifecycle hooks OnConnected,
 * OnCultureChanged, OnUserModeChanged and OnTimerRefresh. GroupModel forwards these hooks to its
 * categories. Parameters read and write controller values through abstract members and validate
 * edits through the IDataErrorInfo members. Initialize must run before OnConnected, because
 * visibility and localization read the stored configuration.
 */
namespace BelneVel.Variables.SmartHmi.Model
{
    using BelneVel.Variables.SmartHmi.Configuration;
    using BelneVel.Variables.SmartHmi.Data;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// A parameter group built from configuration; it owns the categories its parameters are filed
    /// under.
    /// </summary>
    public class GroupModel : ModelBase
    {
        private string displayName;
        private bool isVisible;
        public ParametersGroupConfigData Groupconfig;

        public GroupModel(PageModel page) : base(page.Environment)
        {
            this.page = page;
            // Category names compare case-insensitively, so "Speed" and "speed" share one
            // CategoryGroup.
            this.Categories = new Dictionary<string, CategoryGroup>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Stores the configuration before localizing, since Name reads Groupconfig.
        /// </summary>
        public virtual void Initialize(ParametersGroupConfigData config)
        {
            this.Groupconfig = config;
            this.UpdateLocalization();
        }

        /// <summary>
        /// Decides visibility: a group without configuration is visible, a configured group with no
        /// parameters is hidden, and otherwise the visibility expression and the user right must
        /// both pass.
        /// </summary>
        private void RefreshVisibility()
        {
            bool isVisible = true;
            bool expressionVisibility = true;
            if (this.Groupconfig == null)
            {
                isVisible = true;
            }
            else
            {
                if (this.Groupconfig.Parameters.Count > 0)
                {
                    string visibilityCondition = this.Groupconfig.VisibilityCondition.Trim();
                    if (!string.IsNullOrEmpty(visibilityCondition))
                    {
                        try
                        {
                            string lpVarValue = this.Environment.LegacyKRCInterface.Robot.KRLVariables.ShowExpression(visibilityCondition);
                            // TryParse leaves false for any reply that is not "true" or "false"
                            // (ignoring case), so an unexpected controller reply hides the group.
                            bool.TryParse(lpVarValue, out expressionVisibility);
                        }
                        catch (Exception)
                        {
                            expressionVisibility = false;
                        }
                    }
                    // The configured user level becomes a right name, so a level of 20 checks the
                    // right "UM20".
                    bool authorisation = base.Environment.AuthorizationService.HasRight(string.Format("UM{0}", this.Groupconfig.UserLevel), null);
                    isVisible = authorisation && expressionVisibility;
                }
                else
                {
                    isVisible = false;
                }
            }
            // IsVisible is notified only when the value actually changes; the field starts as
            // false, so a first evaluation to true is announced.
            if (this.isVisible != isVisible)
            {
                this.isVisible = isVisible;
                base.FirePropertyChanged("IsVisible");
            }
        }

        private void UpdateLocalization()
        {
            // The group name is used as a localizable text, so it may carry "|" parameters as
            // handled by GetLocalizableText.
            this.DisplayName = base.Environment.GetLocalizableText(base.Environment.PluginResources, this.Name);
        }

        public override void OnConnected()
        {
            base.OnConnected();
            // Categories are connected before the group evaluates its own visibility.
            foreach (CategoryGroup current in this.Categories.Values)
            {
                current.OnConnected();
            }
            this.RefreshVisibility();
        }

        public override void OnCultureChanged()
        {
            base.OnCultureChanged();
            this.UpdateLocalization();
            foreach (CategoryGroup current in this.Categories.Values)
            {
                current.OnCultureChanged();
            }
        }

        public override void OnUserModeChanged()
        {
            base.OnUserModeChanged();
            this.RefreshVisibility();
        }

        public override void OnTimerRefresh()
        {
            base.OnTimerRefresh();
            // Visibility is re-evaluated on every timer tick, then each category recomputes
            // whether any of its items is visible.
            this.RefreshVisibility();
            foreach (CategoryGroup current in this.Categories.Values)
            {
                current.OnTimerRefresh();
            }
        }

        /// <summary>
        /// Filled only through GetCategory.
        /// </summary>
        private Dictionary<string, CategoryGroup> Categories { get; }

        /// <summary>
        /// Returns the category with the given name, creating it on first request; a null name maps
        /// to the empty-string category.
        /// </summary>
        public CategoryGroup GetCategory(string categoryName)
        {
            if (categoryName == null)
            {
                categoryName = string.Empty;
            }
            if (!this.Categories.ContainsKey(categoryName))
            {
                this.Categories.Add(categoryName, new CategoryGroup(this.page, categoryName));
            }
            return this.Categories[categoryName];
        }

        protected PageModel page { get; }

        /// <summary>
        /// Reads the configuration, so it needs Initialize to have run first.
        /// </summary>
        public virtual string Name
        {
            get
            {
                return this.Groupconfig.Name;
            }
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            private set
            {
                if (this.displayName != value)
                {
                    this.displayName = value;
                    base.FirePropertyChanged("DisplayName");
                }
            }
        }

        public virtual bool HasRight
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
        }

        public virtual bool IsMain
        {
            get
            {
                return this.Groupconfig.IsMainGroup;
            }
        }
    }

    /// <summary>
    /// A group without configuration: it takes the plugin technology name, is always visible and
    /// main, and ignores connect, timer and user-mode notifications.
    /// </summary>
    public class DefaultGroup : GroupModel
    {
        public DefaultGroup(PageModel page) : base(page)
        {
        }

        public override string Name
        {
            get
            {
                return base.Environment.PluginTechnologyName;
            }
        }

        public override bool HasRight
        {
            get
            {
                return true;
            }
        }

        public override bool IsMain
        {
            get
            {
                return true;
            }
        }

        public override bool IsVisible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The base is not called, so IsConnected stays false and no category is notified for this
        /// group.
        /// </summary>
        public override void OnConnected()
        {
        }

        public override void OnTimerRefresh()
        {
        }

        public override void OnUserModeChanged()
        {
        }
    }

    /// <summary>
    /// A named subsection of a group; it tracks whether any page element filed under it is visible.
    /// </summary>
    public class CategoryGroup : ModelBase
    {
        private PageModel page;
        private bool hasName;
        private string displayName;
        /// <summary>
        /// Starts true so the category is shown until the first timer refresh computes it.
        /// </summary>
        private bool anyItemsVisible = true;

        public CategoryGroup(PageModel page, string categoryName) : base(page.Environment)
        {
            this.page = page;
            this.Name = categoryName;
            // A name beginning with "%" marks a category without a heading: "%misc" gets no
            // display name, just like an empty name.
            this.hasName = !string.IsNullOrEmpty(this.Name) && !this.Name.StartsWith("%");
            this.UpdateLocalization();
        }

        private void UpdateLocalization()
        {
            // Categories without a name keep a null DisplayName.
            if (this.HasName)
            {
                this.DisplayName = base.Environment.GetLocalizableText(base.Environment.PluginResources, this.Name);
            }
            else
            {
                this.DisplayName = null;
            }
        }

        public override void OnCultureChanged()
        {
            base.OnCultureChanged();
            this.UpdateLocalization();
        }

        public override void OnTimerRefresh()
        {
            base.OnTimerRefresh();
            // Unnamed categories always report visible items; a named one scans the page elements
            // whose Category is this exact instance and checks whether any is visible.
            this.AnyItemsVisible = !this.HasName || page.Elements.Where(el => el.Category == this).Any(el => el.IsVisible);
        }

        public string Name { get; }

        public bool HasName
        {
            get
            {
                return hasName;
            }
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            private set
            {
                if (this.displayName != value)
                {
                    this.displayName = value;
                    base.FirePropertyChanged("DisplayName");
                }
            }
        }

        public bool AnyItemsVisible
        {
            get
            {
                return this.anyItemsVisible;
            }
            private set
            {
                if (this.anyItemsVisible != value)
                {
                    this.anyItemsVisible = value;
                    base.FirePropertyChanged("AnyItemsVisible");
                }
            }
        }
    }

    /// <summary>
    /// Base for a page of parameters; derived pages override the virtual members below to supply
    /// saving, dirty tracking and placeholder values.
    /// </summary>
    public abstract class PageModel : ModelBase
    {
        private System.Collections.ObjectModel.ObservableCollection<ParameterModelBase> elements;
        public PageModel(Data.Environment environment) : base(environment)
        {
        }


        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Created on first access and then reused, so bindings always see the same collection.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ParameterModelBase> Elements
        {
            get
            {
                if (elements == null)
                {
                    this.elements = new System.Collections.ObjectModel.ObservableCollection<ParameterModelBase>();
                }
                return elements;
            }
        }

        /// <summary>
        /// The base page never reports unsaved changes.
        /// </summary>
        public virtual bool IsDirty
        {
            get { return false; }
        }

        public virtual void Save()
        {
        }

        /// <summary>
        /// Returning true lets the page close; the base has no condition to check.
        /// </summary>
        public virtual bool OnClose()
        {
            return true;
        }

        /// <summary>
        /// Announces IsDirty so bindings query it again; parameters call this after each value
        /// change.
        /// </summary>
        public virtual void RefreshRequest()
        {
            FirePropertyChanged("IsDirty");
        }

        /// <summary>
        /// Supplies the values substituted for {name} placeholders in
        /// Environment.GetExpressionValue; the base knows no names and returns null, which removes
        /// the placeholder.
        /// </summary>
        public virtual object GetValueFrom(string name)
        {
            return null;
        }
    }

    /// <summary>
    /// Base for one editable controller parameter: tracks the value read from the controller and
    /// the edited value, validates edits, and writes them back immediately.
    /// </summary>
    public abstract class ParameterModelBase : ModelBase, IDataErrorInfo
    {
        private string displayName;
        private string displayDescription;
        private string displayUnit;
        private BelneVel.Common.ComponentModel.Interfaces.ILockCondition hasRight;
        private bool isVisible = false;
        private bool isDirty;
        private object originalValue;
        private object currentValue;

        /// <summary>
        /// Holds one resource key per property name; messages are looked up in
        /// Environment.Resources when shown.
        /// </summary>
        private Dictionary<string, string> errors = new Dictionary<string, string>();

        public ParameterModelBase(PageModel page) : base(page.Environment)
        {
            this.Page = page;
        }

        /// <summary>
        /// Sets up the parameter from its configuration: localized texts, the edit lock condition,
        /// the selectable values and the category.
        /// </summary>
        public virtual void Initialize(GroupModel group, ParameterConfigData config)
        {
            this.Configuration = config;
            this.Group = group;

            this.UpdateLocalization();


            if(this.Configuration != null)
            {
                // The lock condition combines the license with the user level and edit-mode
                // restrictions, and is shared with every parameter that has the same settings.
                hasRight = Environment.GetLockCondition(this.Configuration.EditableUserLevel, Configuration.ModeToEdit);
            }

            if (Configuration.PossibleValues != null && Configuration.PossibleValues.Count > 0)
            {
                this.Items = new List<ItemValue>();
                foreach (ValueItemConfigData item in config.PossibleValues)
                {
                    // Each configured possible value is passed through ConvertValue, so derived
                    // types can turn the configured value into their own type.
                    Items.Add(new ItemValue(Environment, item.Key, ConvertValue(item.Value)));
                }
            }

            // Categories come from the group, so parameters in different groups never share a
            // category.
            this.Category = this.Group.GetCategory(this.Configuration.Category);
        }

        /// <summary>
        /// Same rule as the group visibility, but using VisibilityUserLevel and without the
        /// parameter-count check.
        /// </summary>
        private void RefreshVisibility()
        {
            bool isVisible = true;
            bool expressionVisibility = true;
            string visibilityCondition = Configuration.VisibilityCondition.Trim();
            if (!string.IsNullOrEmpty(visibilityCondition))
            {
                try
                {
                    string lpVarValue = this.Environment.LegacyKRCInterface.Robot.KRLVariables.ShowExpression(visibilityCondition);
                    bool.TryParse(lpVarValue, out expressionVisibility);
                }
                catch (System.Exception)
                {
                    expressionVisibility = false;
                }
            }
            bool authorisation = Environment.AuthorizationService.HasRight(string.Format("UM{0}", Configuration.VisibilityUserLevel), null);
            isVisible = authorisation && expressionVisibility;
            if (this.isVisible != isVisible)
            {
                this.isVisible = isVisible;
                base.FirePropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Both null counts as unchanged and exactly one null as changed; otherwise Equals compares
        /// the contents, so two boxed values of 5 count as equal.
        /// </summary>
        private void CheckDiff()
        {
            if (originalValue == null && currentValue == null)
            {
                IsDirty = false;
            }
            else if ((originalValue == null) ^ (currentValue == null))
            {
                IsDirty = true;
            }
            else
            {
                IsDirty = !originalValue.Equals(currentValue);
            }
        }

        /// <summary>
        /// On connection the visibility is computed and both values are reloaded from the
        /// controller.
        /// </summary>
        public override void OnConnected()
        {
            base.OnConnected();
            this.RefreshVisibility();
            Update();
        }

        public override void OnCultureChanged()
        {
            base.OnCultureChanged();
            this.UpdateLocalization();
        }

        public override void OnUserModeChanged()
        {
            base.OnUserModeChanged();
            this.RefreshVisibility();
        }

        public override void OnTimerRefresh()
        {
            base.OnTimerRefresh();
            this.RefreshVisibility();
        }

        private void UpdateLocalization()
        {
            this.DisplayName = base.Environment.GetLocalizableText(base.Environment.PluginResources, this.Configuration.Name);
            this.DisplayDescription = base.Environment.GetLocalizableText(base.Environment.PluginResources, this.Configuration.HelpText);
            this.DisplayUnit = base.Environment.GetLocalizableText(base.Environment.PluginResources, this.Configuration.Unit);
        }

        public PageModel Page { get; }

        public ParameterConfigData Configuration { get; private set; }

        public GroupModel Group { get; private set; }

        public CategoryGroup Category { get; private set; }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            private set
            {
                if (this.displayName != value)
                {
                    this.displayName = value;
                    base.FirePropertyChanged("DisplayName");
                }
            }
        }

        public string DisplayDescription
        {
            get
            {
                return this.displayDescription;
            }
            private set
            {
                if (this.displayDescription != value)
                {
                    this.displayDescription = value;
                    base.FirePropertyChanged("DisplayDescription");
                }
            }
        }

        public string DisplayUnit
        {
            get
            {
                return this.displayUnit;
            }
            private set
            {
                if (this.displayUnit != value)
                {
                    this.displayUnit = value;
                    base.FirePropertyChanged("DisplayUnit");
                }
            }
        }

        public bool HasUnit
        {
            get { return !string.IsNullOrEmpty(Configuration.Unit); }
        }

        public bool HasMin
        {
            get { return !double.IsNaN(Configuration.MinValue); }
        }

        public bool HasMax
        {
            get { return !double.IsNaN(Configuration.MaxValue); }
        }

        public BelneVel.Common.ComponentModel.Interfaces.ILockCondition HasRight
        {
            get { return hasRight; }
        }

        public bool IsContraint
        {
            get { return !double.IsNaN(Configuration.MaxValue) || !double.IsNaN(Configuration.MinValue); }
        }

        public bool IsEditable
        {
            get { return this.Configuration.IsEditable; }
        }

        public bool IsVisible
        {
            get { return isVisible; }
        }

        public bool IsSelectableValue
        {
            get { return Items?.Count > 0; }
        }

        public List<ItemValue> Items { get; private set; }

        public bool HasError
        {
            get { return this.errors != null && this.errors.Count > 0; }
        }

        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    FirePropertyChanged("IsDirty");
                }
            }
        }

        public object OriginalValue
        {
            get { return originalValue; }
            set
            {
                // On object fields, != compares references, so assigning a freshly boxed equal
                // value still runs the setter body.
                if (originalValue != value)
                {
                    originalValue = value;
                    FirePropertyChanged("OriginalValue");
                    CheckDiff();
                }
            }
        }

        public object CurrentValue
        {
            get { return currentValue; }
            set
            {
                // Also a reference comparison, so an edit with an equal but newly boxed value
                // still validates and saves.
                if (currentValue != value)
                {
                    currentValue = value;
                    // Validation runs before OnValueChanged, so HasError is current when Save
                    // decides whether to write.
                    ValidationRequest("CurrentValue", value);
                    FirePropertyChanged("CurrentValue");
                    CheckDiff();
                    OnValueChanged();
                }
            }
        }

        /// <summary>
        /// Records or clears the error for one property and notifies HasError and Error only when
        /// the stored errors changed.
        /// </summary>
        protected void ValidationRequest(string propertyName, object value)
        {
            string validationError = ValidValue(propertyName, value);
            // An empty property name is stored under the concrete type name.
            if (string.IsNullOrEmpty(propertyName))
                propertyName = this.GetType().Name;
            bool changed = false;
            if (string.IsNullOrEmpty(validationError))
            {
                if (errors.ContainsKey(propertyName))
                {
                    errors.Remove(propertyName);
                    changed = true;
                }
            }
            else
            {
                if (errors.ContainsKey(propertyName))
                    errors[propertyName] = validationError;
                else
                    errors.Add(propertyName, validationError);

                changed = true;
            }
            if (changed)
            {
                FirePropertyChanged("HasError");
                FirePropertyChanged("Error");
            }
        }

        /// <summary>
        /// The IDataErrorInfo indexer: an empty column gives the combined Error, a column with its
        /// own error gives that message, and any other column gets the first stored error, so every
        /// bound field shows an error while one exists.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (string.IsNullOrEmpty(columnName))
                    return Error;
                else
                    if (this.errors.ContainsKey(columnName))
                    return Environment.Resources.Strings[this.errors[columnName]];
                else if (this.errors.Count > 0)
                    return Environment.Resources.Strings[this.errors.First().Value];
                else
                    return null;
            }
        }

        public string Error
        {
            get
            {
                if (this.errors != null && errors.Count > 0)
                {
                    // Localized messages are joined with "|", so errors "UpperOutOfRange" and
                    // "NullValue" give their two texts separated by "|".
                    string errorMessage = this.errors.Aggregate("", (acc, cur) => string.IsNullOrEmpty(acc) ? Environment.Resources.Strings[cur.Value] : acc + "|" + Environment.Resources.Strings[cur.Value]);
                    return errorMessage;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Reloads both values from the controller, leaving the parameter clean.
        /// </summary>
        protected void Update()
        {
            // The fields are set directly so that no validation, save or refresh is triggered;
            // ReadValue is called once for each field.
            originalValue = ReadValue();
            currentValue = ReadValue();
            FirePropertyChanged("OriginalValue");
            FirePropertyChanged("CurrentValue");
            CheckDiff();
        }

        public abstract object ReadValue();

        public abstract void WriteValue();

        /// <summary>
        /// Writes only when no validation error is stored; OriginalValue is then re-read through
        /// its setter, which notifies bindings.
        /// </summary>
        public virtual void Save()
        {
            if (!this.HasError)
            {
                WriteValue();
                OriginalValue = ReadValue();
                CheckDiff();
            }
        }

        public abstract string ValidValue(string propertyName, object value);

        /// <summary>
        /// Every accepted edit is saved at once, then the page is asked to refresh IsDirty.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            Save();
            Page.RefreshRequest();
        }

        /// <summary>
        /// Identity by default; derived parameters convert configured possible values to their
        /// value type.
        /// </summary>
        public virtual object ConvertValue(object data)
        {
            return data;
        }
    }

    /// <summary>
    /// One entry of a parameter's possible values, pairing a resource key for display with the
    /// value written to the controller.
    /// </summary>
    public class ItemValue : ModelBase
    {
        public ItemValue(Data.Environment environment, string key, object value) : base(environment)
        {
            Value = value;
            Key=key;
        }

        public object Value { get; }
        public string Key { get; }

        public string Display
        {
            get
            {
                // The display text is looked up in the plugin resources; a null key is looked up
                // as the empty string.
                return Environment.PluginResources.Strings[Key ?? ""];
            }
        }

        /// <summary>
        /// Display is computed on every read, so announcing the change is enough to refresh it
        /// after a language switch.
        /// </summary>
        public override void OnCultureChanged()
        {
            base.OnCultureChanged();
            FirePropertyChanged("Display");
        }
    }

    /// <summary>
    /// Links a model to the shared Environment and defines the lifecycle hooks that derived models
    /// override and chain.
    /// </summary>
    public class ModelBase : NotifierObject
    {
        private bool isConnected = false;

        public ModelBase(Data.Environment environment)
        {
            this.Environment = environment;
        }

        /// <summary>
        /// Shortcuts to the environment's resources; PluginResources is read through the
        /// environment's lazy getter on each access.
        /// </summary>
        public BelneVel.Common.ResourceAccess.IIndexedResourceAccessor Resources => this.Environment.Resources;

        public BelneVel.Common.ResourceAccess.IIndexedResourceAccessor PluginResources => this.Environment.PluginResources;

        public Data.Environment Environment { get; }

        public bool IsConnected => isConnected;

        /// <summary>
        /// Derived overrides call the base first so IsConnected is set before their own work runs.
        /// </summary>
        public virtual void OnConnected()
        {
            isConnected = true;
        }
        public virtual void OnDisconnect()
        {
            isConnected = false;
        }


        public virtual void OnCultureChanged()
        {

        }

        public virtual void OnUserModeChanged()
        {

        }

        public virtual void OnTimerRefresh()
        {

        }
    }
}
