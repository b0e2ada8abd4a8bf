/*
 * View model for one item of an enum declaration. It wraps an EnumerationItem and edits its name
 * through CurrentValue, tracking whether the name differs from the last saved value. Validation
 * runs through IDataErrorInfo and checks the name against the character rules, sibling items of
 * the parent, a length limit and the reserved keyword list. Each edit also asks the parent to
 * rebuild its value, and OnEnumSaved resets the saved baseline.
 */
using BelneVel.CoreUtil.Windows;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.Common.ComponentModel.Interfaces;
using BelneVel.Common.LockHandling;
using BelneVel.Krl;
using BelneVel.Variables.SmartHmi.Data;
using BelneVel.Variables.SmartHmi.Model;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BelneVel.Variables.SmartHmi.Utils;
using BelneVel.Common.ComponentModel;

namespace BelneVel.Variables.SmartHmi.ViewModels.Configuration
{
    public class EnumItemDeclarationElement : ModelBase, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Supplies the environment, the sibling list used for uniqueness, the Items used by
        /// AllowEdit, and the RefreshRealValue callback. Derived EnumItemAddElement also reads its
        /// AddCommand.
        /// </summary>
        protected EnumDeclarationParameter parent;

        /// <summary>
        /// The wrapped item. The constructor guarantees it is never null, so CurrentValue can read
        /// Name without a check.
        /// </summary>
        private EnumerationItem KrlEnumItem;

        private bool isNewItem;
        private bool isDirty;

        private ILockCondition allowEdit = null;
        /// <summary>
        /// The name at construction or at the last OnEnumSaved; CheckDiff compares against it.
        /// </summary>
        private string originalValue;

        public EnumItemDeclarationElement(EnumDeclarationParameter parent, EnumerationItem enumerationItem, bool isNew) : base(parent.Environment)
        {
            this.parent = parent;

            this.isNewItem = isNew;
            this.KrlEnumItem = enumerationItem;
            // A null item, as passed by the add row, is replaced with an empty-named item, so the
            // add row starts with an empty name.
            if (this.KrlEnumItem == null)
                this.KrlEnumItem = new EnumerationItem("");

            this.originalValue = KrlEnumItem.Name;
        }

        public bool IsNewItem
        {
            get { return isNewItem; }
        }

        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    this.FirePropertyChanged("IsDirty");
                }
            }
        }

        public ILockCondition AllowEdit
        {
            get
            {
                // Computed on first access and cached, using CurrentValue and parent.Items as they
                // are at that moment. Renaming the item later does not change the lock.
                if (allowEdit == null)
                {
                    bool allow = false;
                    if (parent.Items != null && parent.Items.Count > 0)
                    {
                        // Editing is allowed when every non-empty parent value differs from
                        // this item, ignoring case; with an empty or missing item list editing is
                        // always allowed.
                        allow = parent.Items.Select(elem => elem.Value as string).
                        Where(val => !string.IsNullOrEmpty(val)).
                        All(enumStr => !string.Equals(enumStr, CurrentValue, StringComparison.InvariantCultureIgnoreCase));
                    }
                    else
                        allow = true;

                    // The condition captures the computed bool, so it always answers the same way.
                    // "TextSystemEnumItem" is the resource key passed with it.
                    allowEdit = new SimpleLockCondition((p) => allow, Resources, "TextSystemEnumItem");
                }
                return allowEdit;
            }
        }

        public string CurrentValue
        {
            get
            {
                return KrlEnumItem.Name;
            }
            set
            {
                // Order matters: the name changes first, so CheckDiff and the parent refresh both
                // see the new value.
                if (KrlEnumItem.Name != value)
                {
                    this.KrlEnumItem.Name = value;
                    FirePropertyChanged("CurrentValue");
                    CheckDiff();
                    OnValueChanged();
                }
            }
        }

        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Only the CurrentValue column is validated. A returned error key is replaced by its
        /// localized text, and null means valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string errorValue = null;
                if (columnName == "CurrentValue")
                    errorValue = ValidValue(CurrentValue);

                if (!string.IsNullOrEmpty(errorValue))
                    return Environment.Resources.Strings[errorValue];
                return errorValue;
            }
        }

        /// <summary>
        /// Compares with ordinal, case-sensitive equality: original "Red" edited to "red" is dirty,
        /// even though the uniqueness check below ignores case. Exactly one side being null also
        /// counts as dirty.
        /// </summary>
        private void CheckDiff()
        {
            if (originalValue == null && CurrentValue == null)
            {
                IsDirty = false;
            }
            else if (originalValue == null ^ CurrentValue == null)
            {
                IsDirty = true;
            }
            else
            {
                IsDirty = !(originalValue.Equals(CurrentValue));
            }
        }

        /// <summary>
        /// Lets the parent rebuild its combined value after each name change.
        /// </summary>
        protected void OnValueChanged()
        {
            this.parent.RefreshRealValue();
        }

        /// <summary>
        /// Validates teh given value if it is a valid enum item
        /// </summary>
        /// <param name="value">Value should be string</param>
        /// <returns>Error text or null</returns>
        public virtual string ValidValue(object value)
        {
            // The checks run in order and the first failure wins, so an empty name reports
            // NullEnumItem and never reaches the regex.
            if (value == null)
                return "NullEnumItem";

            string locValue = (string)value;
            if (string.IsNullOrEmpty(locValue))
                return "NullEnumItem";

            if (!nameValidChar.IsMatch(locValue))
                return "NotCarValidEnumItem";

            // Compares against every sibling except this one, ignoring case. With a sibling named
            // "RED", the name "Red" gives NotUniqueEnumItem.
            bool isNotUnique = parent.EnumItems.Where(el => el != this).
                Select(e => e.CurrentValue).
                Any(item => item.ToLowerInvariant() == locValue.ToLowerInvariant());

            if (isNotUnique)
                return "NotUniqueEnumItem";

            // The limit is 24 characters: a 25-character name fails here, but only after the
            // character and uniqueness checks pass.
            if (locValue.Length > 24)
                return "UpperCharEnumItem";

            // Keywords allowed as variables are also allowed here.
            if (!Keywords.Instance.AllowedAsEnumItem(locValue))
                return "IsKeywordEnumItem";

            return null;
        }

        /// <summary>
        /// The name must start with an ASCII letter, followed by ASCII letters, digits or
        /// underscores: "a_1" passes, while "1a" and "_a" fail.
        /// </summary>
        private static Regex nameValidChar = new Regex("^([a-zA-Z]+)([a-zA-Z0-9_]*)$");

        /// <summary>
        /// After a save the current name becomes the baseline, so CheckDiff clears IsDirty and the
        /// item is no longer new.
        /// </summary>
        public void OnEnumSaved()
        {
            this.isNewItem = false;
            this.originalValue = CurrentValue;
            CheckDiff();
        }
    }
}
