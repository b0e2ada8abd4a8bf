/*
 * Links KRL declarations (signal I/O ranges and enumeration item lists) to editable page
 * parameters, and writes edited declarations back into the module file on the controller.
 * DeclarationElement<T> looks up the declaration by the configured path in Initialize, exposes
 * typed OriginalValue and CurrentValue over the untyped base values, and asks the page to refresh
 * on each value change. The signal parameter holds a start/end index pair. It validates that pair
 * against configured or system limits, then rewrites the signal's lines. The enum parameter holds
 * one child view model per item plus a trailing add element. It recomputes its joined text when
 * items are added or removed, and rewrites the enumeration's lines on write.
 */
namespace BelneVel.Variables.SmartHmi.ViewModels.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using BelneVel.CoreUtil.Windows.Input;
    using BelneVel.Krl;
    using BelneVel.Variables.SmartHmi.Configuration;
    using BelneVel.Variables.SmartHmi.Data;
    using BelneVel.Variables.SmartHmi.Helper;
    using BelneVel.Variables.SmartHmi.Model;
    using BelneVel.KrcFileLib;

    /// <summary>
    /// Base for parameters backed by a parsed KRL declaration; T is the typed form of the value
    /// that ParameterModelBase stores as object.
    /// </summary>
    public abstract class DeclarationElement<T> : ParameterModelBase
    {
        public DeclarationElement(PageModel page)
            : base(page)
        {
        }

        /// <summary>
        /// Null when the environment finds nothing for the configured path; subclasses cast it with
        /// "as", so a declaration of the wrong kind also reads as null there.
        /// </summary>
        private Declaration krlDeclaration;

        public Declaration KrlDeclaration
        {
            get { return krlDeclaration; }
            internal set { this.krlDeclaration = value; }
        }

        public override void Initialize(GroupModel group, ParameterConfigData config)
        {
            base.Initialize(group, config);
            // Looked up once per Initialize, after the base has stored the configuration; the
            // subclasses' ReadValue and WriteValue then work from this parsed declaration.
            this.krlDeclaration = this.Environment.GetKrlDeclaration(config.Path);
        }

        public T OriginalValue
        {
            // Unboxing cast: a base value of another type throws InvalidCastException, and a null
            // base value throws when T is a value type.
            get { return (T)base.OriginalValue; }
            set { base.OriginalValue = value; }
        }

        public T CurrentValue
        {
            get
            {
                return (T)base.CurrentValue;
            }
            set
            {
                base.CurrentValue = value;
            }
        }

        /// <summary>
        /// Each change of the value sends a refresh request to the owning page.
        /// </summary>
        protected override void OnValueChanged()
        {
            Page.RefreshRequest();
        }
    }

    /// <summary>
    /// Edits the I/O index range of a KRL signal declaration; the value is a Data.Signal holding a
    /// start index and an optional end index.
    /// </summary>
    public class SignalDeclarationParameter : DeclarationElement<Data.Signal>
    {
        public SignalDeclarationParameter(PageModel page)
            : base(page)
        {
        }

        public override void Initialize(GroupModel group, ParameterConfigData config)
        {
            base.Initialize(group, config);
            // When the configuration gives no group limits, a range of 1 to 32 bits is assumed;
            // ValidValue checks against these limits.
            if (this.Configuration.IOGroupParams == null)
            {
                this.Configuration.IOGroupParams = new IOGroupConfigData()
                {
                    MinBitsLength = 1,
                    MaxBitsLength = 32,
                };
            }
        }

        /// <summary>
        /// Null when the declaration is missing or is not a signal.
        /// </summary>
        public Krl.Signal KrlSignal
        {
            get
            {
                return this.KrlDeclaration as Krl.Signal;
            }
        }

        public uint StartIndex
        {
            get
            {
                return CurrentValue.StartIndex;
            }
            set
            {
                // A new Signal is built from the new start and the current end rather than
                // changing the current object, so the base setter receives a new value; both index
                // properties are raised because both are read from that one object.
                if (CurrentValue.StartIndex != value)
                {
                    Data.Signal signal = Data.Signal.Create(value, CurrentValue.EndIndex);
                    this.CurrentValue = signal;
                    FirePropertyChanged("StartIndex");
                    FirePropertyChanged("EndIndex");
                }
            }
        }

        public uint? EndIndex
        {
            get
            {
                return CurrentValue.EndIndex;
            }
            set
            {
                // Same pattern as StartIndex: keep the current start, take the new end, and
                // replace the whole value.
                if (CurrentValue.EndIndex != value)
                {
                    Data.Signal signal = Data.Signal.Create(CurrentValue.StartIndex, value);
                    this.CurrentValue = signal;
                    FirePropertyChanged("EndIndex");
                    FirePropertyChanged("StartIndex");
                }
            }
        }

        /// <summary>
        /// False for a signal bound to a single I/O, true when it spans a range.
        /// </summary>
        public bool HasEndindex
        {
            get { return this.EndIndex.HasValue; }
        }

        /// <summary>
        /// Reads the indices from the parsed declaration, so the result reflects the file as last
        /// parsed; without a declaration the value is start 0 with no end.
        /// </summary>
        public override object ReadValue()
        {
            if (this.KrlSignal != null)
            {
                return new Data.Signal()
                {
                    StartIndex = this.KrlSignal.StartIo.Index,
                    EndIndex = this.KrlSignal.EndIo != null ? this.KrlSignal.EndIo.Index : new uint?(),
                };
            }
            return new Data.Signal()
            {
                StartIndex = 0,
                EndIndex = new uint?(),
            };
        }

        public override string ValidValue(string propertyName, object value)
        {
            if (value == null)
                return "NullValue";

            Data.Signal signal = (Data.Signal)value;

            // A NaN bound means "not configured": the minimum falls back to 1, and the maximum
            // falls back to the system's input or output count, chosen by whether the signal's
            // start I/O is an input.
            double min = double.IsNaN(this.Configuration.MinValue) ? 1 : this.Configuration.MinValue;
            double max = double.IsNaN(this.Configuration.MaxValue) ? (this.KrlSignal.StartIo.In ? this.Environment.SystemMaxInputs : this.Environment.SystemMaxOutputs) : this.Configuration.MaxValue;

            if (signal.StartIndex > max)
            {
                return "UpperOutOfRange";
            }
            else if (signal.StartIndex < min)
            {
                return "LowerOutOfRange";
            }

            // The end index, when present, must satisfy the same bounds as the start.
            if (signal.EndIndex.HasValue)
            {
                if (signal.EndIndex.Value > max)
                {
                    return "UpperOutOfRange";
                }
                else if (signal.EndIndex.Value < min)
                {
                    return "LowerOutOfRange";
                }
            }

            if (signal.EndIndex.HasValue)
            {
                // A reversed range is rejected; this also guarantees End >= Start for the unsigned
                // subtractions below.
                if (signal.EndIndex.Value < signal.StartIndex)
                {
                    return "StartSupToEndIndex";
                }
            }

            if (this.Configuration.IOGroupParams != null)
            {
                // The width is End minus Start. With MaxBitsLength 32, start 1 and end 32 give 31
                // and pass (32 bits), while end 33 gives 32 and is rejected.
                if (signal.EndIndex.HasValue && (signal.EndIndex.Value - signal.StartIndex) >= this.Configuration.IOGroupParams.MaxBitsLength)
                {
                    return string.Format(Resources.Strings["SignalBitsLength"], this.Configuration.IOGroupParams.MaxBitsLength);
                }

                // With MinBitsLength 8, start 1 and end 7 give 6, which is below 7, so the range
                // is rejected. With the default of 1, the bound is 0, and any range that passed
                // the order check passes here.
                if (signal.EndIndex.HasValue && (signal.EndIndex.Value - signal.StartIndex) < this.Configuration.IOGroupParams.MinBitsLength - 1)
                {
                    return string.Format(Resources.Strings["SignalBitsMinimum"], this.Configuration.IOGroupParams.MinBitsLength);
                }
            }


            // Null means valid. The other results are resource keys or formatted messages.
            return null;
        }

        public override void WriteValue()
        {
            try
            {
                // Refreshes the cached file contents before a working copy is opened, so line
                // positions are taken from current content.
                BelneVel.KrcFileLib.KRCFileContent.RefreshAll();
                var path = this.KrlSignal.Module.Path.GetKRCPath();
                // The check is case-insensitive through ToLower. A path already ending in .dat,
                // .src or .sub is logged and nothing is written; any other path gets .dat
                // appended.
                if (!path.ToLower().EndsWith(".dat")&& !path.ToLower().EndsWith(".src") && !path.ToLower().EndsWith(".sub"))
                {
                    path += ".dat";
                }
                else
                {
                    LuxuriousViewModel.trace.WriteLine("Can't Write Signal:{0} in {1}", this.KrlSignal.Id.Name, path);
                    return;
                }
                
                LuxuriousViewModel.trace.WriteLine("Write Signal:{0} in {1}", this.KrlSignal.Id.Name, path);
                KRCFileContent content = new KRCFileContent(path, OpenModes.opEdit_WorkingCopy2, EditModes.Normal);
                var lines = content.GetLines();
                var fromLine = this.KrlSignal.Module.DeclarationList.ParsedFromLine;
                var declarationFromLine = this.KrlSignal.ParsedFromLine;
                var count = this.KrlSignal.ParsedToLine - declarationFromLine + 1;
                // The in-memory declaration is updated before ToKrl so the generated text carries
                // the new indices. The end index is set only when the parsed signal already has an
                // end I/O and the edited value has an end index.
                this.KrlSignal.StartIo.Index = this.StartIndex;
                if (this.KrlSignal.EndIo != null && EndIndex.HasValue)
                {
                    this.KrlSignal.EndIo.Index = EndIndex.Value;
                }
                var newText = this.KrlSignal.ToKrl();
                content.ReplaceLines(declarationFromLine - fromLine, count, new[] { newText });
                LuxuriousViewModel.trace.WriteLine("Save Signal:{0} in {1}", this.KrlSignal.Id.Name, path);
                // Close(true) saves the edited working copy.
                content.Close(true);
                LuxuriousViewModel.trace.WriteLine("End Save Signal:{0} in {1}", this.KrlSignal.Id.Name, path);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller sees no error; indices changed
                // above remain changed in memory.
                LuxuriousViewModel.trace.WriteLine("Write Signal failed: {0}", ex.Message);
            }
        }
    }

    /// <summary>
    /// Edits the item list of a KRL enumeration; the value is the item names joined with ", ".
    /// </summary>
    public class EnumDeclarationParameter : DeclarationElement<string>
    {
        public EnumDeclarationParameter(PageModel page)
            : base(page)
        {
        }

        /// <summary>
        /// One view model per item, always followed by a single EnumItemAddElement as the last
        /// entry.
        /// </summary>
        ObservableCollection<EnumItemDeclarationElement> enumItems;

        public override void Initialize(GroupModel group, ParameterConfigData config)
        {
            base.Initialize(group, config);
            // A new collection is built on each Initialize, from the parsed items in declaration
            // order.
            enumItems = new ObservableCollection<EnumItemDeclarationElement>();
            if (this.KrlEnumeration != null)
            {
                foreach (EnumerationItem item in KrlEnumeration.Items)
                {
                    var viewmodel = new EnumItemDeclarationElement(this, item, false);
                    enumItems.Add(viewmodel);
                }
            }

            // The add element goes last, and the handler is attached only after the initial fill,
            // so building the list does not trigger RefreshRealValue.
            enumItems.Add(new EnumItemAddElement(this));
            enumItems.CollectionChanged += EnumItems_CollectionChanged;
        }

        public Enumeration KrlEnumeration
        {
            get
            {
                return this.KrlDeclaration as Enumeration;
            }
        }

        public override void OnConnected()
        {
            base.OnConnected();
            foreach (var item in EnumItems)
            {
                item.OnConnected();
            }
        }

        public ObservableCollection<EnumItemDeclarationElement> EnumItems
        {
            get { return enumItems; }
        }

        RelayCommand addCommand;

        public RelayCommand AddCommand
        {
            get
            {
                if (addCommand == null)
                {
                    addCommand = new RelayCommand(p => ExecuteAddCommand(p), p => CanExecuteAddCommand(p));
                }

                return addCommand;
            }
        }

        private bool CanExecuteAddCommand(object param)
        {
            return true;
        }

        private void ExecuteAddCommand(object param)
        {
            var newitem = new EnumItemDeclarationElement(this, null, true);
            // Inserting at Count - 1 keeps the add element last. With two items plus the add
            // element, Count is 3 and the new item goes to index 2.
            this.EnumItems.Insert(this.EnumItems.Count - 1, newitem);
            RefreshRealValue();
        }

        RelayCommand deleteCommand;

        public RelayCommand DeleteCommand
        {
            get
            {
                if (deleteCommand == null)
                {
                    deleteCommand = new RelayCommand(p => ExecuteDeleteCommand(p), p => CanExecuteDeleteCommand(p));
                }

                return deleteCommand;
            }
        }

        private bool CanExecuteDeleteCommand(object param)
        {
            return true;
        }

        private void ExecuteDeleteCommand(object param)
        {
            if (param != null && param is EnumItemDeclarationElement)
            {
                var vm = param as EnumItemDeclarationElement;
                this.Environment.Getnombre("#" + vm.CurrentValue);
                this.EnumItems.Remove((EnumItemDeclarationElement)param);
            }
        }

        private void EnumItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            // Only Add and Remove recompute the joined value; Replace, Move and Reset leave it
            // unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                    break;
                default:
                    return;
            }
            RefreshRealValue();
        }

        internal void RefreshRealValue()
        {
            // The add element is excluded, so only real item values form the joined string.
            this.CurrentValue = Convert(this.EnumItems.Where(e => !(e is EnumItemAddElement)).Select(e => e.CurrentValue));
        }

        public override void Save()
        {
            base.Save();
            foreach (var item in enumItems)
            {
                item.OnEnumSaved();
            }
        }

        private string Convert(IEnumerable<string> items)
        {
            // A, B and C give "A, B, C". Because an empty accumulator takes the current item as
            // is, leading empty names vanish: "" then B gives "B".
            string str = items.Aggregate("", (cum, current) => string.IsNullOrEmpty(cum) ? current : cum + ", " + current);
            return str;
        }

        public override object ReadValue()
        {
            if (this.KrlEnumeration != null)
            {
                if (this.KrlEnumeration.Items.Count > 0)
                {
                    // Uses the same join as RefreshRealValue, so unedited items produce an
                    // identical string.
                    string str = Convert(this.KrlEnumeration.Items.Select(enumItem => enumItem.Name));
                    return str;
                }
            }
            // Without a declaration or with no items the value is "", which ValidValue reports as
            // NullEnumeration.
            return "";
        }

        public override object ConvertValue(object data)
        {
            return data as string;
        }

        public override string ValidValue(string propertyName, object value)
        {
            if (value == null)
                return "NullEnumeration";

            string val = (string)value;
            if (string.IsNullOrEmpty(val))
                return "NullEnumeration";

            // Each entry, including the add element, is checked through its own ValidValue. The
            // first non-empty message is returned, computed a second time for the return.
            var itemError = EnumItems.FirstOrDefault(enumitem => !string.IsNullOrEmpty(enumitem.ValidValue(enumitem.CurrentValue)));
            if (itemError != null)
            {
                return itemError.ValidValue(itemError.CurrentValue);
            }

            return null;
        }

        public override void WriteValue()
        {
            // The declaration's items are replaced in memory before the file write. If the write
            // fails, the error is logged and memory and file disagree.
            if (!HasError)
            {
                // Items are rebuilt from the view models in display order, skipping the add
                // element, so ToKrl emits the edited list.
                this.KrlEnumeration.Items.Clear();
                foreach (var item in EnumItems)
                {
                    if (!(item is EnumItemAddElement))
                    {
                        this.KrlEnumeration.Items.Add(new EnumerationItem(item.CurrentValue));
                    }
                }
                try
                {
                    BelneVel.KrcFileLib.KRCFileContent.RefreshAll();
                    // Unlike the signal path, .dat is always appended here, with no extension
                    // check.
                    string path = this.KrlEnumeration.Module.Path.GetKRCPath() + ".dat";
                    LuxuriousViewModel.trace.WriteLine("Write Enum:'{0}' in {1}", this.KrlEnumeration.Name, path);

                    var fromLine = this.KrlEnumeration.Module.DeclarationList.ParsedFromLine;
                    var declarationFromLine = this.KrlEnumeration.ParsedFromLine;
                    var count = this.KrlEnumeration.ParsedToLine - declarationFromLine + 1;
                    KRCFileContent content = new KRCFileContent(path, OpenModes.opEdit_WorkingCopy2, EditModes.Normal);
                    var lines = content.GetLines();
                    // Same relative addressing as for signals: the offset from the declaration
                    // list's first line, and an inclusive line count.
                    content.ReplaceLines(declarationFromLine - fromLine, count, new[] { this.KrlEnumeration.ToKrl() });
                    LuxuriousViewModel.trace.WriteLine("Save Enum:'{0}' in {1}", this.KrlEnumeration.Name, path);
                    content.Close(true);
                    LuxuriousViewModel.trace.WriteLine("End Save Enum:'{0}' in {1}", this.KrlEnumeration.Name, path);
                }
                catch (Exception ex)
                {
                    // Logged and swallowed; the caller is not told the write failed.
                    LuxuriousViewModel.trace.WriteLine("Write Enum failed: {0}", ex.Message);
                }
            }
        }
    }
}
