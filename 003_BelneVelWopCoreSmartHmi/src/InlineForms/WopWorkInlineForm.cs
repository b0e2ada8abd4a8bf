/*
 * Presents an inline form where the user picks a work and a state, each as an enumeration item
 * plus a number, and can optionally wrap them in a trigger with a distance and a delay. On accept,
 * it writes a KRL fold containing a parameter fold and either an assignment to X_CurrentWork_Robot
 * or a trigger around that assignment. The enumeration choices come from a KRL data file that is
 * parsed once and reparsed only when its write time changes; the parsed results are cached in
 * static dictionaries. OnDisplayInlineForm creates the fields and then fills them from the
 * parameters of the fold being edited. OnCloseInlineForm builds the statements, places them
 * according to how the form was opened, and clears the enumeration caches. MessParamClass holds
 * the text, number, type, three parameter values and seven softkey values of a message for a
 * WopMessageInlineForm.
 */
using BelneVel.KrcFileLib;
using BelneVel.KrcFileLib.Implementation;
using BelneVel.Common.Technology;
using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.Common.Technology.Krl;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Common.Technology.TechHandler2.FileWork;
using BelneVel.Krl;
using BelneVel.Krl.Messenger;
using BelneVel.Krl.Parsing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Controls;

namespace BelneVel.WopCore.SmartHmi.InlineForms
{
    /// <summary>
    /// Form provider whose field references stay null until OnDisplayInlineForm runs; every
    /// generator method reads those fields' values, so none of them may run before the form is
    /// displayed.
    /// </summary>
    public class WopWorkInlineForm : InlineFormProviderBase
    {
        InlineFormListField FieldEnumWork;
        InlineFormIntField FieldIntWork;
        InlineFormListField FieldEnumState;
        InlineFormIntField FieldIntState;
        InlineFormBoolField FieldOnTrigger;
        InlineFormListField FieldTriggerDistance;
        InlineFormIntField FieldTriggerDelay;

        /// <summary>
        /// Keys that identify each field to InlineFormGenerator. They are separate from the
        /// parameter keys below.
        /// </summary>
        private const string FieldEnumWorkKey = "FieldEnumWorkTypeKey";
        private const string FieldIntWorkKey = "FieldMessageNumKey";
        private const string FieldEnumStateKey = "FieldEnumStateKey";
        private const string FieldIntStateKey = "FieldIntStateKey";
        private const string FieldOnTriggerKey = "FieldOnTriggerKey";
        private const string FieldTriggerDistanceKey = "FieldTriggerDistanceKey";
        private const string FieldTriggerDelayKey = "FieldTriggerDelayKey";

        /// <summary>
        /// Keys under which GenerateParamFold stores the values and InitFieldsFromParameters reads
        /// them back. The two methods must use the same keys, or an edited fold reopens with
        /// defaults.
        /// </summary>
        private const string EnumWorkKey = "EnumWork";
        private const string IntWorkKey = "IntWork";
        private const string EnumStateKey = "EnumState";
        private const string IntStateKey = "IntState";
        private const string OnTriggerKey = "OnTrigger";
        private const string TriggerDistanceKey = "TriggerDistance";
        private const string TriggerDelayKey = "TriggerDelay";

        /// <summary>
        /// Static caches shared by every instance and filled lazily by ListEnumWorkField and
        /// ListEnumStateField. OnCloseInlineForm sets them to null, so the next opening rereads the
        /// enumerations.
        /// </summary>
        static Dictionary<string, string> listEnumWorkField;
        static Dictionary<string, string> listEnumStateField;       

        protected override Control OnDisplayInlineForm(InlineFormParameters parameters, object[] transferParameters)
        {
            base.SoftKeyBars["Default"].Show();

            // The checkbox is wired to OnOnTriggerChanged, so toggling it updates OnTrigger and
            // shows or hides both trigger fields.
            this.FieldOnTrigger = InlineFormGenerator.AddBoolField(FieldOnTriggerKey, false, OnOnTriggerChanged);
            this.FieldOnTrigger.Label = "IlfOnTriggerLabel";
            this.FieldEnumWork = InlineFormGenerator.AddListField(FieldEnumWorkKey, ListEnumWorkField, null);
            this.FieldEnumWork.Label = "EnumWorkLabel";
            // The work and state numbers accept 0 to 5000 with 0 as the start value. The trigger
            // delay further down accepts -5000 to 5000.
            this.FieldIntWork = InlineFormGenerator.AddIntField(FieldIntWorkKey, 0, 5000, 0, null);
            this.FieldIntWork.Label = "IntWorkLabel";
            this.FieldEnumState = InlineFormGenerator.AddListField(FieldEnumStateKey, ListEnumStateField, null);
            this.FieldEnumState.Label = "EnumStateLabel";
            this.FieldIntState = InlineFormGenerator.AddIntField(FieldIntStateKey, 0, 5000, 0, null);
            this.FieldIntState.Label = "IntStateLabel";
            // The stored values are the dictionary keys "0" and "1", while the resource-style
            // texts are what the list shows. Both translation flags are set on this field only.
            this.FieldTriggerDistance = InlineFormGenerator.AddListField(FieldTriggerDistanceKey, this.ListTriggerDistance, null);
            this.FieldTriggerDistance.Label = "IlfTriggerDistanceLabel";
            this.FieldTriggerDistance.TranslateValues = true;
            this.FieldTriggerDistance.Translate = true;
            this.FieldTriggerDelay = InlineFormGenerator.AddIntField(FieldTriggerDelayKey, -5000, 5000, 0, null);
            this.FieldTriggerDelay.Label = "IlfTriggerDelayLabel";

            // Must come after every field is created, because it writes their values and the
            // visibility of the trigger fields.
            InitFieldsFromParameters(parameters);

            return InlineFormGenerator.GenerateControl("Job Robot");

        }

        /// <summary>
        /// Keeps OnTrigger in step with the checkbox. The generator methods branch on OnTrigger,
        /// not on the field itself.
        /// </summary>
        private void OnOnTriggerChanged(ChildBase field, bool oldValue, bool newValue)
        {
            this.OnTrigger = newValue;
            FieldTriggerDelay.IsVisible = this.OnTrigger;
            FieldTriggerDistance.IsVisible = this.OnTrigger;
        }


        protected override void OnCloseInlineForm(bool accept)
        {
            if (accept)
            {
                // Builds one top-level fold in this order: an opening fold carrying the summary
                // comment, the parameter fold, the body, and the closing FoldEnd.
                StatementList stmtlist = new StatementList();
                stmtlist.Add(new Fold { Value = GenerateFoldComment() });
                stmtlist.AddRange(GenerateParamFold());
                stmtlist.AddRange(GenerateBody());
                stmtlist.Add(new FoldEnd());

                string str = stmtlist.ToKrl();

                base.OnCloseInlineForm(accept);

                // Modify replaces the enclosing top-level fold. ModifyByShortcut deletes the fold
                // found at the opening cursor line and reinserts the text. Any other action
                // inserts new lines.
                if (OpenReason.OpenAction == OpenActions.Modify)
                {
                    Module.ReplaceCurrentTopLevelFold(str);
                }
                else if (OpenReason.OpenAction == OpenActions.ModifyByShortcut)
                {
                    FoldModelFold currentFold = Module.FoldModel.GetFoldByLineNumber(Module.LineCursorWasOnOpening);

                    // The delete count is the line count of the fold that starts at the cursor
                    // line, so the whole old fold is removed before the new text goes in. The
                    // insertion index used next is one below the deletion start.
                    Module.DeleteLines(Module.LineCursorWasOnOpening, currentFold.Lines.Count());
                    Module.InsertLines(Module.LineCursorWasOnOpening - 1, str);
                }
                else
                {
                    if (Module.CursorWasOnClosedFoldOnOpening)
                    {
                        int endLine = Module.InsertLinesAfterCurrentFold(str);
                        // The cursor goes to the line after the index that
                        // InsertLinesAfterCurrentFold returns.
                        Module.LineCursorIsOn = endLine + 1;
                    }
                    else
                    {
                        // New text goes at the opening cursor line, and the cursor then moves one
                        // line past it.
                        Module.InsertLines(Module.LineCursorWasOnOpening, str);
                        Module.LineCursorIsOn = Module.LineCursorWasOnOpening + 1;
                    }

                }
            }
            // Runs on both accept and cancel, so a later opening reparses the enumerations.
            listEnumWorkField = null;
            listEnumStateField = null;
        }

        /// <summary>
        /// For each value, it uses the stored parameter if it is present and valid, and a default
        /// otherwise. An enum value missing from its list falls back to the first list value; for
        /// example, a stored EnumWork absent from the enumeration becomes the first item. An
        /// unparsable number such as "abc" leaves the field at the 0 it was created with. The
        /// enumeration lists must not be empty, because First throws on an empty sequence.
        /// </summary>
        void InitFieldsFromParameters(InlineFormParameters initialParameters)
        {
            if (initialParameters.ContainsKey(EnumWorkKey))
            {
                if (ListEnumWorkField.ContainsKey(initialParameters[EnumWorkKey]))
                {
                    FieldEnumWork.Value = initialParameters[EnumWorkKey];
                }
                else
                {
                    FieldEnumWork.Value = ListEnumWorkField.Values.First();
                }
            }
            else
            {
                FieldEnumWork.Value = ListEnumWorkField.Values.First();
            }
            if (initialParameters.ContainsKey(IntWorkKey))
            {
                int num = 0;
                if (Int32.TryParse(initialParameters[IntWorkKey], out num))
                {
                    FieldIntWork.Value = num;
                }
            }
            else
            {
                FieldIntWork.Value = 0;
            }

            if (initialParameters.ContainsKey(EnumStateKey))
            {
                if (ListEnumStateField.ContainsKey(initialParameters[EnumStateKey]))
                {
                    FieldEnumState.Value = initialParameters[EnumStateKey];
                }
                else
                {
                    FieldEnumState.Value = ListEnumStateField.Values.First();
                }
            }
            else
            {
                FieldEnumState.Value = ListEnumStateField.Values.First();
            }
            if (initialParameters.ContainsKey(IntStateKey))
            {
                int num = 0;
                if (Int32.TryParse(initialParameters[IntStateKey], out num))
                {
                    FieldIntState.Value = num;
                }
            }
            else
            {
                FieldIntState.Value = 0;
            }
            if (initialParameters.ContainsKey(OnTriggerKey))
            {
                // bool.Parse accepts "True" and "False" regardless of case, which matches the
                // bool.ToString text that GenerateParamFold writes. Any other text throws
                // FormatException.
                FieldOnTrigger.Value = bool.Parse(initialParameters[OnTriggerKey]);
            }
            else
            {
                FieldOnTrigger.Value = false;
            }

            // Copied from the field because the visibility decisions below depend on it.
            this.OnTrigger = FieldOnTrigger.Value;
                      
            // Trigger values are restored only when they were stored and the trigger is on.
            // Otherwise the distance resets to the first key of ListTriggerDistance and the field
            // is hidden.
            if (initialParameters.ContainsKey(TriggerDistanceKey) && this.OnTrigger)
            {
                FieldTriggerDistance.Value = initialParameters[TriggerDistanceKey];
                FieldTriggerDistance.IsVisible = true;
            }
            else
            {
                FieldTriggerDistance.Value = ListTriggerDistance.Keys.First();
                FieldTriggerDistance.IsVisible = false;
            }
            if (initialParameters.ContainsKey(TriggerDelayKey) && this.OnTrigger)
            {
                // Unlike the number fields above, which use TryParse, non-numeric delay text makes
                // int.Parse throw FormatException.
                FieldTriggerDelay.Value = int.Parse(initialParameters[TriggerDelayKey]);
                FieldTriggerDelay.IsVisible = true;
            }
            else
            {
                FieldTriggerDelay.Value = 0;
                FieldTriggerDelay.IsVisible = false;
            }

        }

        /// <summary>
        /// Maps each item name to itself, so the stored value and the shown text are identical. If
        /// the enumeration had duplicate names, Add would throw ArgumentException.
        /// </summary>
        static Dictionary<string, string> ListEnumWorkField
        {
            get
            {
                if (listEnumWorkField == null)
                {
                    listEnumWorkField = new Dictionary<string, string>();
                    foreach (string item in GetKrlEnumItems("EnumWorkRobot"))
                    {
                        listEnumWorkField.Add(item, item);
                    }
                }
                return listEnumWorkField;
            }
        }

        static Dictionary<string, string> ListEnumStateField
        {
            get
            {
                if (listEnumStateField == null)
                {
                    listEnumStateField = new Dictionary<string, string>();
                    foreach (string item in GetKrlEnumItems("EnumStateRobot"))
                    {
                        listEnumStateField.Add(item, item);
                    }
                }
                return listEnumStateField;
            }
        }             

        /// <summary>
        /// On the first call, it parses the data file at a fixed KRC path into a new KrlModel and
        /// keeps the first module. Later calls build a fresh KRCFileInfo to read the current
        /// LastWriteTime and reparse through ReplaceModulePart only when that time differs from the
        /// stored one.
        /// </summary>
        public static BelneVel.Krl.Module UserWopModule
        {
            get
            {
                KRCFileInfo fileinfo = new KRCFileInfo("KRC:\\R1\\TP\\WopCore\\User\\WopUserDat.dat");
                if (userWopModule == null)
                {
                    MessageHandler handler = new MessageHandler();
                    krlModel = new KrlModel(handler);

                    krlModel.AddModulePart(SystemInfo.ExpandToAbsoluteKRCPath(fileinfo.FullName, true));
                    userWopModule = krlModel.Modules.First();
                }
                else
                {
                    if (userWopModuleLastModify != fileinfo.LastWriteTime)
                    {
                        string moduleText = File.ReadAllText(SystemInfo.ExpandToAbsoluteKRCPath(fileinfo.FullName, true));
                        krlModel.ReplaceModulePart(moduleText, SystemInfo.ExpandToAbsoluteKRCPath(fileinfo.FullName, true));
                        userWopModule = krlModel.Modules.First();
                    }
                }

                // Stored after either branch, so the next call compares against the version just
                // loaded.
                userWopModuleLastModify = fileinfo.LastWriteTime;
                return userWopModule;
            }
        }

        /// <summary>
        /// Static and shared by all instances. krlModel is kept so that ReplaceModulePart can
        /// update the same model.
        /// </summary>
        static BelneVel.Krl.Module userWopModule;
        static DateTime userWopModuleLastModify;
        static BelneVel.Krl.Parsing.KrlModel krlModel;

        public bool OnTrigger { get; set; }

        /// <summary>
        /// Per instance. Its keys "0" and "1" are the distance values that GenerateBodyTrigger
        /// parses as doubles.
        /// </summary>
        Dictionary<string, string> listTriggerDistance;

        Dictionary<string, string> ListTriggerDistance
        {
            get
            {
                if (listTriggerDistance == null)
                {
                    listTriggerDistance = new Dictionary<string, string>();
                    listTriggerDistance.Add("0", "TriggerDistanceStart");
                    listTriggerDistance.Add("1", "TriggerDistanceEnd");
                }
                return listTriggerDistance;
            }
        }

        /// <summary>
        /// Same keys as ListTriggerDistance but with plain words, used only in the fold comment. A
        /// stored distance other than "0" or "1" makes the lookup throw KeyNotFoundException.
        /// </summary>
        Dictionary<string, string> textTriggerDistances;
        Dictionary<string, string> TextTriggerDistances
        {
            get
            {
                if (this.textTriggerDistances == null)
                {
                    this.textTriggerDistances = new Dictionary<string, string>();
                    this.textTriggerDistances.Add("0", "Start");
                    this.textTriggerDistances.Add("1", "End");
                }
                return this.textTriggerDistances;
            }
        }

        /// <summary>
        /// Returns the item names of the named enumeration in UserWopModule, in their item order.
        /// It returns an empty list when the module is null or the enumeration is not found.
        /// </summary>
        static IList<string> GetKrlEnumItems(string enumType)
        {
            List<string> retval = new List<string>();

            if (UserWopModule != null)
            {
                Enumeration enu = UserWopModule.GetEnumeration(enumType);
                if (enu != null)
                {
                    foreach (EnumerationItem item in enu.Items)
                    {
                        retval.Add(item.Name);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Records the provider name and every value as text. The trigger entries are added only
        /// when OnTrigger is true, which matches InitFieldsFromParameters ignoring them when the
        /// trigger is off. The saved block is delimited by "MessParamStart" and "MessParamEnd".
        /// </summary>
        private StatementList GenerateParamFold()
        {
            StatementList list = new StatementList();
            InlineFormParameters paramFold = new InlineFormParameters();
            paramFold.Add("IlfProvider", base.ProviderName);
            paramFold.Add(EnumWorkKey, FieldEnumWork.Value);
            paramFold.Add(IntWorkKey, FieldIntWork.Value.ToString());
            paramFold.Add(EnumStateKey, FieldEnumState.Value);
            paramFold.Add(IntStateKey, FieldIntState.Value.ToString());
            paramFold.Add(OnTriggerKey, this.OnTrigger.ToString());
            if (this.OnTrigger == true)
            {
                paramFold.Add(TriggerDistanceKey, FieldTriggerDistance.Value);
                paramFold.Add(TriggerDelayKey, FieldTriggerDelay.Value.ToString());
            }

            list.Add(paramFold, "MessParamStart", "MessParamEnd");
            return list;
        }

        /// <summary>
        /// Example: work 12 with item Idle, state 3 with item Busy, trigger on, distance "1", delay
        /// 200 gives "Job Robot Work:'12 - Idle'    State:'3 - Busy' Trigger:End Delay:200".
        /// </summary>
        private string GenerateFoldComment()
        {
            string retval = "";
            StringBuilder builder = new StringBuilder();
            builder.Append(string.Format("Job Robot Work:'{0} - {1}'    State:'{2} - {3}'",
                FieldIntWork.Value, FieldEnumWork.Value,
                FieldIntState.Value, FieldEnumState.Value));
            if (this.OnTrigger)
            {
                var item = TextTriggerDistances[FieldTriggerDistance.Value];
                builder.AppendFormat(" Trigger:{0} Delay:{1}", item, FieldTriggerDelay.Value);
            }
            retval = builder.ToString();

            return retval;
        }

        /// <summary>
        /// Produces either the bare assignment or a trigger that wraps the same assignment,
        /// depending on OnTrigger.
        /// </summary>
        private StatementList GenerateBody()
        {
            StatementList list = new StatementList();

            if (this.OnTrigger)
            {
                list.AddRange(GenerateBodyTrigger());
            }
            else
            {
                list.Add(GenerateBodySimple(false));
            }
            return list;
        }

        /// <summary>
        /// Braces are doubled to escape them in string.Format, and the # prefix writes the KRL enum
        /// literal. Example: 12, Idle, 3, Busy becomes {WorkInteger 12,WorkEnum #Idle,StateInteger
        /// 3,StateEnum #Busy}.
        /// </summary>
        private Assignment GenerateBodySimple(bool triggered = false)
        {
            string varname = "X_CurrentWork_Robot";
            string value = string.Format("{{WorkInteger {0},WorkEnum #{1},StateInteger {2},StateEnum #{3}}}",
                               FieldIntWork.Value, FieldEnumWork.Value,
                               FieldIntState.Value, FieldEnumState.Value);

            Assignment simple = new Assignment(varname, value);
            return simple;
        }

        private StatementList GenerateBodyTrigger()
        {
            StatementList list = new StatementList();
            Assignment simple = GenerateBodySimple(true);

            // The distance key "0" or "1" is parsed to a double. The delay is passed unchanged,
            // and the assignment becomes the trigger's action.
            Trigger trigger = new Trigger(true, double.Parse(FieldTriggerDistance.Value), FieldTriggerDelay.Value, simple);
            list.Add(trigger);
            return list;
        }

    }

    /// <summary>
    /// Holds the state of a message form: its text, number and type, three parameter values, and
    /// seven softkey values.
    /// </summary>
    public class MessParamClass
    {
        private readonly WopMessageInlineForm provider;
        public const string MessageTextKey = "MsgText";
        public const string MessageNumberKey = "MsgNumber";
        public const string MessageTypeKey = "MsgType";
        public const string SkValuePrefixKey = "MsgDlgSk";
        public const string ParamsValuePrefixKey = "MsgParam";
        private int messageNumber;
        /// <summary>
        /// Cache for SksKey, reset to null whenever MessageNumber is set.
        /// </summary>
        private string[] sksKey = null;

        public MessParamClass(WopMessageInlineForm provider)
        {
            this.provider = provider;
            // The arrays are created once with fixed lengths of 3 and 7. Their properties are
            // get-only, so callers fill the elements in place.
            this.ParamsValue = new string[3];
            this.SksValue = new string[7];
        }

        public string MessageText { get; set; }
        public int MessageNumber
        {
            get
            {
                return this.messageNumber;
            }
            set
            {
                this.messageNumber = value;
                this.sksKey = null;
            }
        }

        public FormType MessageType { get; set; }

        public string[] SksValue { get; }

        /// <summary>
        /// Built lazily from the current MessageNumber. For example, number 4 gives "Dial4Btn1"
        /// through "Dial4Btn7", rebuilt after the next MessageNumber change.
        /// </summary>
        public string[] SksKey
        {
            get
            {
                if (this.sksKey == null)
                {
                    this.sksKey = new string[7];
                    for (int i = 1; i <= 7; i++)
                    {
                        sksKey[i - 1] = string.Format("Dial{0}Btn{1}", this.MessageNumber, i);
                    }
                }

                return this.sksKey;
            }
        }

        public string[] ParamsValue { get; }

        /// <summary>
        /// Recomputed on every get, classifying each of the three parameter values and discarding
        /// the out value.
        /// </summary>
        public BelneVel.WopCore.SmartHmi.Utils.ExpressionBaseTypeFlags[] ParamsType
        {
            get
            {
                Utils.ExpressionBaseTypeFlags[] retval = new Utils.ExpressionBaseTypeFlags[3];

                for (int i = 0; i < 3; i++)
                {
                    object dummy;
                    retval[i] = Utils.KrcHelper.GetExpressionBaseTypeFlags(this.ParamsValue[i], out dummy);
                }
                return retval;
            }
        }

        /// <summary>
        /// True when some parameter is non-empty and its type flags are non-zero. Because
        /// &amp;&amp; binds tighter than ||, an empty value skips the ParamsType lookup, and once
        /// any is true the remaining checks are skipped. Each lookup that does run reclassifies all
        /// three values.
        /// </summary>
        public bool HasParams
        {
            get
            {
                bool any = false;

                for (int i = 0; i < 3; i++)
                {
                    any = any || (!string.IsNullOrEmpty(this.ParamsValue[i])) && (int)this.ParamsType[i] != 0;
                }

                return any;
            }
        }
    }
}
