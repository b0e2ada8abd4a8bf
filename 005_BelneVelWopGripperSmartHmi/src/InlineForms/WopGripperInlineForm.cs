/*
 * Builds the HMI inline form that inserts or edits a gripper step in a KRL program, in one of two
 * modes: a command that drives a gripper or a check of its state. On opening, the mode comes from
 * the provider command and is overridden by a stored Type parameter. Fields are then created and
 * filled from the stored parameters, with list contents read from controller variables: the
 * configured gripper count, each gripper's name and its action names. Changing the gripper number
 * rebuilds the action and control lists, and toggling the trigger shows or hides the trigger
 * fields. On accept, one fold is assembled from a comment line, a parameter fold that lets the
 * form be reopened, and a body calling GripperSteering or GripperControl, optionally inside a
 * trigger, and written into the module according to how the form was opened.
 */
namespace BelneVel.WopGripper.SmartHmi.InlineForms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Controls;
    using BelneVel.Krl;
    using BelneVel.Common.Technology.Krl;
    using BelneVel.Common.Technology.InlineFormGeneration;
    using BelneVel.Common.Technology.TechHandler2;
    using BelneVel.Common.Technology.TechHandler2.FileWork;
    using BelneVel.WopGripper.SmartHmi;

    /// <summary>
    /// Selects the form's mode: Command drives a gripper through GripperSteering and Check tests
    /// its state through GripperControl; the name is parsed case-insensitively from the provider
    /// command and from the stored Type parameter, and prefixes the generated control name and fold
    /// comment.
    /// </summary>
    public enum FormType
    {
        Command,
        Check
    }

    /// <summary>
    /// Inline form to create a gripper step in a grip wop program
    /// </summary>
    public class WopGripperInlineForm : InlineFormProviderBase
    {
        #region Private Fields

        /// <summary>
        /// Holds the gripper number as a string key "1" to "n", as built by ListGripper; several
        /// lists and controller lookups read this value directly.
        /// </summary>
        private InlineFormListField FieldSelectNumber;
        /// <summary>
        /// Created in both modes; in Command mode it holds the command to send, in Check mode the
        /// state to test, and in both it holds keys such as "Action1".
        /// </summary>
        private InlineFormListField FieldTypeAction;
        private InlineFormListField FieldTypeControl;
        private InlineFormBoolField FieldOnTrigger;
        /// <summary>
        /// Holds "0" or "1"; the key is parsed as a double and passed as the trigger distance.
        /// </summary>
        private InlineFormListField FieldTriggerDistance;
        /// <summary>
        /// Trigger delay, limited by the generator to MIN_TRIGGER_VALUE..MAX_TRIGGER_VALUE with a
        /// default of 0.
        /// </summary>
        private InlineFormIntField FieldTriggerDelay;

        // Keys ---------------------------------------------------------------
        private const string FieldSelectNumberKey  = "FieldSelectKey";
        /// <summary>
        /// Keys that identify each field inside the inline form generator.
        /// </summary>
        private const string FieldTypeActionKey  = "FieldTypeActionKey";
        private const string FieldTypeControlKey   = "FieldTypeControlKey";
        private const string FieldOnTriggerKey     = "FieldOnTriggerKey";
        private const string FieldTriggerDistanceKey = "FieldTriggerDistanceKey";
        private const string FieldTriggerDelayKey  = "FieldTriggerDelayKey";
        // Parameters Keys ----------------------------------------------------
        private const string TypeKey    = "Type";
        /// <summary>
        /// Parameter names written by GenerateParamFold and read back by InitFieldsFromParameters;
        /// a fold stored under other names falls back to the defaults when reopened.
        /// </summary>
        private const string NumberKey  = "Number";
        /// <summary>
        /// The action and control selections are stored under "Command" and "Check" in both modes;
        /// these names do not indicate the form type, which is stored separately under "Type".
        /// </summary>
        private const string ActionKey  = "Command";
        private const string ControlKey = "Check";
        private const string OnTriggerKey = "OnTrigger";
        private const string TriggerDistanceKey = "TriggerDistance";
        private const string TriggerDelayKey = "TriggerDelay";
        // ILF limits ---------------------------------------------------------
        private const int MIN_TRIGGER_VALUE = -5000;
        /// <summary>
        /// Range passed to AddIntField for the trigger delay field.
        /// </summary>
        private const int MAX_TRIGGER_VALUE = 5000;
        // Cache data ---------------------------------------------------------
        private Dictionary<string, string> listGripper = null;
        private Dictionary<string, string> listActionGripper = null;
        private Dictionary<string, string> listControlGripper = null;
        private Dictionary<string, string> listTriggerDistanceGripper = null;
        private Dictionary<string, string> textControlsGripper = null;
        private Dictionary<string, string> textTriggerDistancesGripper = null;
        #endregion

        #region Properties
        /// <summary>
        /// Decides the order of the fields, the content of the control list, the fold comment
        /// format and which subprogram the body calls.
        /// </summary>
        public FormType GripperIlf { get; set; }
        /// <summary>
        /// Mirrors FieldOnTrigger; it decides whether the trigger parameters are stored, whether
        /// the comment gets a trigger suffix and whether the call is wrapped in a Trigger.
        /// </summary>
        public bool GripperOnTrigger { get; set; }
        #endregion

        #region Properties (calculated)
        /// <summary>
        /// Keys run from "1" to the configured count and values read "n - name"; for example a
        /// count of 2 gives keys "1" and "2" with texts "1 - " plus each gripper's FullName. A
        /// count of 0 or less leaves the list empty, which CanOpenInlineForm rejects.
        /// </summary>
        private Dictionary<string, string> ListGripper
        {
            get
            {
                if (listGripper == null)
                {
                    listGripper = new Dictionary<string, string>();
                    int nGripper = Variables.GetIntVariable("X_NberGripper_Config");
                    for (int i = 0; i < nGripper; i++)
                    {
                        listGripper.Add((i + 1).ToString(), (i + 1).ToString() + " - " + GetGripperName(i + 1));
                    }
                }
                return listGripper;
            }
        }

        /// <summary>
        /// Reads the action texts of the gripper selected in FieldSelectNumber and strips
        /// surrounding double quotes; Action3 is added only when that gripper enables it. Because
        /// it depends on the selected number, the cache must be cleared whenever the number
        /// changes, as OnNumberFieldChanged does.
        /// </summary>
        private Dictionary<string, string> ListActionGripper
        {
            get
            {
                if (listActionGripper == null)
                {
                    listActionGripper = new Dictionary<string, string>();
                    string gripperNumber = FieldSelectNumber.Value;
                    listActionGripper.Add("Action1", Variables.GetVariable<string>("X_Gripper_Name[" + gripperNumber + "].Action1[]").Trim(new char[] { '"' }));
                    listActionGripper.Add("Action2", Variables.GetVariable<string>("X_Gripper_Name[" + gripperNumber + "].Action2[]").Trim(new char[] { '"' }));
                    if (Action3Enable)
                        listActionGripper.Add("Action3", Variables.GetVariable<string>("X_Gripper_Name[" + gripperNumber + "].Action3[]").Trim(new char[] { '"' }));
                }
                return listActionGripper;
            }
        }

        /// <summary>
        /// Values are translation keys, since the control field translates its values. Check mode
        /// offers only the static and dynamic controls, and Command mode adds uncontrolled and
        /// simulation; the mode at the moment of building is the one that counts.
        /// </summary>
        private Dictionary<string, string> ListControlGripper
        {
            get
            {
                if (listControlGripper == null)
                {
                    listControlGripper = new Dictionary<string, string>();
                    listControlGripper.Add("#ControlStatic", "ControlControlStatic");
                    listControlGripper.Add("#ControlDynamic", "ControlControlDynamic");
                    if (GripperIlf == FormType.Command)
                    {
                        listControlGripper.Add("#UnControlled", "ControlUnControlled");
                        listControlGripper.Add("#Simulation", "ControlSimulation");
                    }
                }
                return listControlGripper;
            }
        }

        /// <summary>
        /// Keys "0" and "1" become the numeric trigger distance; values are translation keys for
        /// the field.
        /// </summary>
        private Dictionary<string, string> ListTriggerDistanceGripper
        {
            get
            {
                if (listTriggerDistanceGripper == null)
                {
                    listTriggerDistanceGripper = new Dictionary<string, string>();
                    listTriggerDistanceGripper.Add("0", "TriggerDistanceStart");
                    listTriggerDistanceGripper.Add("1", "TriggerDistanceEnd");
                }
                return listTriggerDistanceGripper;
            }
        }

        /// <summary>
        /// Plain texts for the fold comment, keyed like ListControlGripper; all four entries are
        /// present, so the lookup works in both modes.
        /// </summary>
        private Dictionary<string, string> TextControlsGripper
        {
            get
            {
                if (textControlsGripper == null)
                {
                    textControlsGripper = new Dictionary<string, string>();
                    textControlsGripper.Add("#ControlStatic", "Static");
                    textControlsGripper.Add("#ControlDynamic", "Static Dynamic");
                    textControlsGripper.Add("#UnControlled", "UnControlled");
                    textControlsGripper.Add("#Simulation", "Simulated");
                }
                return textControlsGripper;
            }
        }

        /// <summary>
        /// Plain texts for the trigger part of the fold comment, keyed like
        /// ListTriggerDistanceGripper.
        /// </summary>
        private Dictionary<string, string> TextTriggerDistancesGripper
        {
            get
            {
                if (textTriggerDistancesGripper == null)
                {
                    textTriggerDistancesGripper = new Dictionary<string, string>();
                    textTriggerDistancesGripper.Add("0", "Previous point");
                    textTriggerDistancesGripper.Add("1", "Next point");
                }
                return textTriggerDistancesGripper;
            }
        }
        #endregion

        #region Methods (private)
        /// <summary>
        /// Adds the fields to the generator in display order: Check mode shows the control before
        /// the state and Command mode shows the command before the control. Both lists start empty
        /// and are filled by InitFieldsFromParameters, which therefore must run after this method.
        /// </summary>
        private void CreateFields()
        {
            this.FieldSelectNumber = this.InlineFormGenerator.AddListField(FieldSelectNumberKey, this.ListGripper, this.OnNumberFieldChanged);
            this.FieldSelectNumber.Label = "IlfNumberLabel";

            this.FieldOnTrigger = this.InlineFormGenerator.AddBoolField(FieldOnTriggerKey, false, this.OnOnTriggerChanged);
            this.FieldOnTrigger.Label = "IlfOnTriggerLabel";

            if (this.GripperIlf == FormType.Check)
            {
                this.FieldTypeControl = this.InlineFormGenerator.AddListField(FieldTypeControlKey, new Dictionary<string, string>(), this.OnControlFieldChanged);
                this.FieldTypeControl.Label = "IlfControlLabel";
                this.FieldTypeControl.TranslateValues = true;
                this.FieldTypeControl.Translate = true;

                this.FieldTypeAction = this.InlineFormGenerator.AddListField(FieldTypeActionKey, new Dictionary<string, string>(), this.OnActionFieldChanged);
                this.FieldTypeAction.Label = "IlfStateLabel";
                // Action values are texts read from the controller, so they are shown as they are
                // rather than translated.
                this.FieldTypeAction.TranslateValues = false;
                this.FieldTypeAction.Translate = true;
            }

            if (this.GripperIlf == FormType.Command)
            {
                this.FieldTypeAction = this.InlineFormGenerator.AddListField(FieldTypeActionKey, new Dictionary<string, string>(), this.OnActionFieldChanged);
                this.FieldTypeAction.Label = "IlfCommandLabel";
                this.FieldTypeAction.TranslateValues = false;
                this.FieldTypeAction.Translate = true;

                this.FieldTypeControl = this.InlineFormGenerator.AddListField(FieldTypeControlKey, new Dictionary<string, string>(), this.OnControlFieldChanged);
                this.FieldTypeControl.Label = "IlfControlLabel";
                this.FieldTypeControl.TranslateValues = true;
                this.FieldTypeControl.Translate = true;
            }

            this.FieldTriggerDistance = this.InlineFormGenerator.AddListField(FieldTriggerDistanceKey, this.ListTriggerDistanceGripper, this.OnTriggerDistanceFieldChanged);
            this.FieldTriggerDistance.Label = "IlfTriggerDistanceLabel";
            this.FieldTriggerDistance.TranslateValues = true;
            this.FieldTriggerDistance.Translate = true;

            // Trigger delay field with its range and a start value of 0.
            this.FieldTriggerDelay = this.InlineFormGenerator.AddIntField(FieldTriggerDelayKey, MIN_TRIGGER_VALUE, MAX_TRIGGER_VALUE, 0, this.OnTriggerDelayFieldChanged);
            this.FieldTriggerDelay.Label = "IlfTriggerDelayLabel";
            this.FieldTriggerDelay.Unit = "IlfTriggerDelayUnit";
        }
                        
        private void InitializeSoftKeyBar()
        {
            // Shows the soft key bar registered under "Default".
            this.SoftKeyBars["Default"].Show();
        }

        /// <summary>
        /// Initialize the fields from the stored parameters
        /// </summary>
        /// <param name="parameters"></param>
        private void InitFieldsFromParameters(InlineFormParameters parameters)
        {
            // A stored Type that parses replaces the mode; one that does not parse is ignored.
            if (parameters.ContainsKey(TypeKey))
            {
                try 
                {
                    this.GripperIlf = (FormType)Enum.Parse(typeof(FormType), parameters[TypeKey], true);
                }
                catch (Exception)
                {
                }
            }

            // FieldSelectNumber -----------------------------------
            FieldSelectNumber.UpdateItems(this.ListGripper);
            // Each list is filled and refreshed before its value is set. The number comes first
            // because ListActionGripper and Action3Enable read FieldSelectNumber.Value.
            InlineFormGenerator.RefreshInlineForm();
            if (parameters.ContainsKey(NumberKey))
            {
                FieldSelectNumber.Value = parameters[NumberKey];
            }
            else
            {
                // Defaults to the first gripper, "1"; this relies on the list not being empty,
                // which CanOpenInlineForm checks before the form opens.
                FieldSelectNumber.Value = ListGripper.Keys.First();
            }

            // FieldTypeAction -------------------------------------
            FieldTypeAction.UpdateItems(this.ListActionGripper);
            InlineFormGenerator.RefreshInlineForm();
            if (parameters.ContainsKey(ActionKey))
            {
                FieldTypeAction.Value = parameters[ActionKey];
            }
            else
            {
                // Defaults to the first action, "Action1".
                FieldTypeAction.Value = ListActionGripper.Keys.First();
            }

            // FieldTypeControl ------------------------------------
            FieldTypeControl.UpdateItems(this.ListControlGripper);
            InlineFormGenerator.RefreshInlineForm();
            if (parameters.ContainsKey(ControlKey))
            {
                FieldTypeControl.Value = parameters[ControlKey];
            }
            else
            {
                // Defaults to the first control, "#ControlStatic", which exists in both modes.
                FieldTypeControl.Value = ListControlGripper.Keys.First();
            }

            // OnTrigger -------------------------------------------
            if (parameters.ContainsKey(OnTriggerKey))
            {
                // bool.Parse accepts "True" or "False" in any case, matching what bool.ToString
                // writes in GenerateParamFold.
                FieldOnTrigger.Value = bool.Parse(parameters[OnTriggerKey]);              
            }
            else
            {
                FieldOnTrigger.Value = false;
            }

            // Depending on the Field OnTrigger, the types are different
            GripperOnTrigger = FieldOnTrigger.Value;

            // TriggerDistance
            if (parameters.ContainsKey(TriggerDistanceKey) && this.GripperOnTrigger)
            {
                // Distance and delay are restored only when the trigger is on; otherwise they are
                // reset to "0" and 0 and hidden. This matches GenerateParamFold, which stores them
                // only when the trigger is on.
                FieldTriggerDistance.Value = parameters[TriggerDistanceKey];
                FieldTriggerDistance.IsVisible = true;
            }
            else
            {
                FieldTriggerDistance.Value = ListTriggerDistanceGripper.Keys.First();
                FieldTriggerDistance.IsVisible = false;
            }

            // TriggerDelay
            if (parameters.ContainsKey(TriggerDelayKey) && this.GripperOnTrigger)
            {
                // int.Parse reads back the delay that GenerateParamFold wrote with int.ToString.
                FieldTriggerDelay.Value = int.Parse(parameters[TriggerDelayKey]);
                FieldTriggerDelay.IsVisible = true;
            }
            else
            {
                FieldTriggerDelay.Value = 0;
                FieldTriggerDelay.IsVisible = false;
            }
        }

        #region ILF Content Changed Events
        /// <summary>
        /// Rebuilds the action list for the newly selected gripper and keeps the current action if
        /// the new gripper also has it; for example, switching from a gripper with Action3 to one
        /// without turns "Action3" into "Action1".
        /// </summary>
        private void OnNumberFieldChanged(ChildBase field, string oldValue, string newValue)
        // Call when Gripper Number is changed
        // 1 - Changement des types actions 
        // 2 - Changement du control (au cas où les noms changent
        {
            Dictionary<string, string> list = null;

            // -----------------------------------------
            this.listActionGripper = null;
            // Clearing the cache first makes the getter read the action names of the new gripper
            // number.
            list = this.ListActionGripper;
            string actionValue = FieldTypeAction.Value;
            if (!list.ContainsKey(actionValue))
            {
                actionValue = list.First().Key;
            }
            FieldTypeAction.UpdateItems(list);
            FieldTypeAction.Value = actionValue;
            InlineFormGenerator.RefreshInlineForm();

            // -----------------------------------------
            this.listControlGripper = null;
            // The control list is rebuilt the same way, and the current control is kept when still
            // present; its content depends only on the mode.
            list = this.ListControlGripper;
            string controlValue = FieldTypeControl.Value;
            if (!list.ContainsKey(controlValue))
            {
                controlValue = list.First().Key;
            }
            FieldTypeControl.UpdateItems(list);
            FieldTypeControl.Value = controlValue;
            InlineFormGenerator.RefreshInlineForm();
        }

        /// <summary>
        /// Passed as change callbacks in CreateFields; they do nothing, because the values are read
        /// from the fields when the fold is generated.
        /// </summary>
        private void OnActionFieldChanged(ChildBase field, string oldValue, string newValue) { }

        private void OnControlFieldChanged(ChildBase field, string oldValue, string newValue) { }

        /// <summary>
        /// Keeps GripperOnTrigger in step with the checkbox and shows the distance and delay fields
        /// only while it is set; hidden fields keep their values, but those values are not stored
        /// or used unless the trigger is on.
        /// </summary>
        private void OnOnTriggerChanged(ChildBase field, bool oldValue, bool newValue) 
        {
            this.GripperOnTrigger = newValue;
            this.FieldTriggerDelay.IsVisible = this.GripperOnTrigger;
            this.FieldTriggerDistance.IsVisible = this.GripperOnTrigger;
        }

        private void OnTriggerDistanceFieldChanged(ChildBase field, string oldValue, string newValue) { }

        private void OnTriggerDelayFieldChanged(ChildBase field, int oldValue, int newValue) { }
        #endregion

        /// <summary>
        /// Create a param fold with all info for InlineForm generation 
        /// </summary>
        private StatementList GenerateParamFold()
        {
            // The parameters carry the provider name, mode, trigger flag, number, action and
            // control, plus distance and delay only when the trigger is on; they sit between the
            // GripperStart and GripperEnd markers that InitFieldsFromParameters reads back on
            // reopening.
            StatementList list = new StatementList();
            var parameters = new InlineFormParameters();
            parameters.Add("IlfProvider", this.ProviderName);
            parameters.Add(TypeKey, this.GripperIlf.ToString());
            parameters.Add(OnTriggerKey, this.GripperOnTrigger.ToString());
            parameters.Add(NumberKey, FieldSelectNumber.Value);
            parameters.Add(ActionKey, FieldTypeAction.Value);
            parameters.Add(ControlKey, FieldTypeControl.Value);

            if (GripperOnTrigger)
            {
                parameters.Add(TriggerDistanceKey, FieldTriggerDistance.Value);
                parameters.Add(TriggerDelayKey, FieldTriggerDelay.Value.ToString());
            }
            list.Add(parameters, "GripperStart", "GripperEnd");
            return list;
        }
        
        /// <summary>
        /// Generate the fold comment
        /// </summary>
        /// <returns>String of the fold comment</returns>
        private string GenerateFoldComment()
        {
            // Example: in Command mode with gripper 2 named G2, action text Open and
            // "#ControlStatic", the result is "GripperCommand Name:'G2' Command:'Open'
            // Control:'Static'"; with the trigger on, distance "1" and delay 200 it ends with "
            // Trigger:Next point Delay:200". Placeholder {1}, the number, is not used by either
            // format.
            string result = "";
            string ILFName = "Gripper" + this.GripperIlf.ToString();

            // The name is read again from the controller, and reads "Error" if that read fails.
            string nameNumberGripper = GetGripperName(FieldSelectNumber.Value);
            // Both lookups need the selected keys to exist in the lists, which the list fields and
            // OnNumberFieldChanged keep true.
            string nameActionGripper = this.ListActionGripper[FieldTypeAction.Value];
            string nameControlGripper = this.TextControlsGripper[FieldTypeControl.Value];

            StringBuilder sb = new StringBuilder();
            if (this.GripperIlf == FormType.Command)
            {
                sb.AppendFormat("{0} Name:'{2}' Command:'{3}' Control:'{4}'", ILFName, FieldSelectNumber.Value, nameNumberGripper, nameActionGripper, nameControlGripper);
            }

            if (this.GripperIlf == FormType.Check)
            {
                sb.AppendFormat("{0} Name:'{2}' Control:'{4}' State:'{3}'", ILFName, FieldSelectNumber.Value, nameNumberGripper, nameActionGripper, nameControlGripper);
            }

            if (this.GripperOnTrigger)
            {
                string nameTriggerDistance = this.TextTriggerDistancesGripper[FieldTriggerDistance.Value];
                sb.AppendFormat(" Trigger:{0} Delay:{1}",nameTriggerDistance, FieldTriggerDelay.Value);
            }
            
            result = sb.ToString();
            return result;
        }

        /// <summary>
        /// Generate the fold body
        /// </summary>
        /// <returns>Korl body</returns>
        private StatementList GenerateBody()
        {
            // Picks one of four bodies from the mode and the trigger flag: GripperControl or
            // GripperSteering, each either called directly or wrapped in a Trigger.
            StatementList bodyKrl = new StatementList();

            switch (this.GripperIlf)
            {
                case FormType.Check:
                    if (GripperOnTrigger)
                    {
                        bodyKrl.AddRange(GenerateBodyTriggerControl());
                    }
                    else
                    {
                        bodyKrl.Add(GenerateBodySimpleControl());
                    }
                    break;
                case FormType.Command:
                    if (GripperOnTrigger)
                    {
                        bodyKrl.AddRange(GenerateBodyTriggerSteering());
                    }
                    else
                    {
                        bodyKrl.Add(GenerateBodySimpleSteering());
                    }
                    break;
            }
            return bodyKrl;
        }

        #region BODY GENERATION SERIALIZED (ON AND OFF)

        /// <summary>
        /// Generate the body to execute the gripper order
        /// </summary>
        /// <param name="triggered">True only if the gripper order is triggered (layer2)</param>
        /// <returns>Call to GripperSteering</returns>
        private Call GenerateBodySimpleSteering(bool triggered = false)
        {
            // Arguments are the gripper number, the action key turned into an enum id and the
            // control id, plus the triggered flag. For example number "2", action "Action1" and
            // "#ControlStatic" give GripperSteering(2, #Action1Gripper, #ControlStatic,
            // triggered).
            Call result = new Call("GripperSteering",
                int.Parse(FieldSelectNumber.Value), 
                new Id("#" + FieldTypeAction.Value + "Gripper"), 
                new Id(FieldTypeControl.Value), 
                triggered);
            return result;
        }
        
        private StatementList GenerateBodyTriggerSteering()
        {
            StatementList result = new StatementList();

            Call callStatement = this.GenerateBodySimpleSteering(true);
            // The call inside is built with triggered set to true; the distance is the list key
            // "0" or "1" parsed as a double, and the delay is passed unchanged from the field.
            Trigger trigger = new Trigger(true, double.Parse(this.FieldTriggerDistance.Value), this.FieldTriggerDelay.Value, callStatement);
            result.Add(trigger);

            return result;
        }
        #endregion

        #region BODY GENERATION CONTROL (ON AND OFF)
        private Call GenerateBodySimpleControl(bool triggered = false)
        {
            // Takes the same arguments as GripperSteering but calls GripperControl; in Check mode
            // the action id names the state to test.
            Call result = new Call("GripperControl",
                int.Parse(FieldSelectNumber.Value),
                new Id("#" + FieldTypeAction.Value + "Gripper"),
                new Id(FieldTypeControl.Value),
                triggered);
            return result;
        }
        
        private StatementList GenerateBodyTriggerControl()
        {
            StatementList result = new StatementList();

            Call callStatement = this.GenerateBodySimpleControl(true);
            // Same wrapping as GenerateBodyTriggerSteering, around a GripperControl call.
            Trigger trigger = new Trigger(true, double.Parse(this.FieldTriggerDistance.Value), this.FieldTriggerDelay.Value, callStatement);
            result.Add(trigger);

            return result;
        }
        #endregion

        /// <summary>
        /// Indicate if inlineForm is authorized chosen
        /// </summary>
        /// <returns></returns>
        protected override bool CanOpenInlineForm() 
        {
            // Clearing the gripper cache makes every opening read the configured gripper count
            // from the controller again.
            this.listGripper = null;

            // Transfert the type of inlineForm
            this.GripperIlf = (FormType)Enum.Parse(typeof(FormType), this.ProviderCommand, true);
            
            // No gripper configured (X_NberGripper_Config below 1): the form is not opened.
            if (this.ListGripper.Count == 0)
            {
                Messages.ShowMessageBox("WopGripper", "FaultNoGripperConfigured", MessageBoxButtons.Ok, MessageBoxSymbols.Cancel);
                return false;
            }
            else
            {
                // With at least one gripper, the decision is left to the base provider.
                return base.CanOpenInlineForm();
            }
        }
        #endregion

        #region Methods (protected)
        /// <summary>
        /// Called the first time our provider is used.
        /// </summary>
        protected override void OnFirstUsing()
        {
            base.OnFirstUsing();
        }

        /// <summary>
        /// Show your inline form e.g. by creating/filling your input controls and creating your inline form content with them.<br/>
        /// Should return the control you create for the inline form so it can be shown by the caller.<br/>
        /// With that ilf can be showed.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="transferParameters"></param>
        protected override Control OnDisplayInlineForm(InlineFormParameters parameters, object[] transferParameters)
        {
            try
            {
                // The mode comes first from the provider command and falls back to Command when
                // that does not parse.
                this.GripperIlf = (FormType)Enum.Parse(typeof(FormType), this.ProviderCommand, true);
            }
            catch (Exception)
            {
                this.GripperIlf = FormType.Command;
            }

            // A stored Type takes precedence, so an existing fold reopens in the mode it was saved
            // with, whichever command opened it.
            if (parameters.ContainsKey(TypeKey))
            {
                try
                {
                    this.GripperIlf = (FormType)Enum.Parse(typeof(FormType), parameters[TypeKey], true);
                }
                catch (Exception)
                {
                    this.GripperIlf = FormType.Command;
                }
            }

            // The fields must exist before they are filled, and the mode must be final before
            // CreateFields, which lays them out per mode; the control is generated under
            // "GripperCommand" or "GripperCheck".
            this.InitializeSoftKeyBar();
            this.CreateFields();
            this.InitFieldsFromParameters(parameters);
            return InlineFormGenerator.GenerateControl("Gripper"+GripperIlf.ToString());
        }

        /// <summary>
        /// Call when inlineForm closes
        /// Generate and update the Krl code
        /// </summary>
        /// <param name="accept"></param>
        protected override void OnCloseInlineForm(bool accept) 
        {
            // Code is generated only on accept, and the base close handler is called only from
            // inside GenerateLinesToInsert. The value caches are cleared in both cases so the next
            // opening reads the controller configuration again.
            if (accept) 
            {
                this.GenerateLinesToInsert(accept);
            }
            listGripper = null;
            listActionGripper = null;
            listControlGripper = null;
            listTriggerDistanceGripper = null;
        }

        private void GenerateLinesToInsert(bool accept)
        {
            // The text is assembled in order: a fold opening with the comment, then the parameter
            // fold, the body and the fold end, and then converted to KRL.
            StatementList list = new StatementList();

            list.Add(new Fold() { Value = GenerateFoldComment()});

            list.AddRange(GenerateParamFold());

            list.AddRange(GenerateBody());

            list.Add(new FoldEnd());

            string insert = list.ToKrl();

            // The base close handler runs after the text is built and before the module is
            // changed.
            base.OnCloseInlineForm(accept);

            switch (OpenReason.OpenAction)
            {
                case OpenActions.Edit:
                    // Editing a top-level fold replaces it whole with the new text.
                    Module.ReplaceCurrentTopLevelFold(insert);
                    break;
                case OpenActions.EditNested:
                    // Editing a nested fold removes as many lines as the old fold has, starting at
                    // the line the cursor was on, and inserts the new text at the line before
                    // that.
                    FoldModelFold fold = Module.FoldModel.GetFoldByLineNumber(Module.LineCursorWasOnOpening);
                    Module.DeleteLines(Module.LineCursorWasOnOpening, fold.Lines.Count());
                    Module.InsertLines(Module.LineCursorWasOnOpening - 1, insert);
                    break;
                case OpenActions.Insert:
                default:
                    // When the cursor was on a closed fold, the new fold goes after it and the
                    // cursor moves to the line after the returned end line; otherwise the new fold
                    // is inserted at the cursor line and the cursor moves one line down.
                    if (Module.CursorWasOnClosedFoldOnOpening)
                    {
                        int endLine = Module.InsertLinesAfterCurrentFold(insert);
                        Module.LineCursorIsOn = endLine + 1;
                    }
                    else
                    {
                        Module.InsertLines(Module.LineCursorWasOnOpening, insert);
                        Module.LineCursorIsOn = Module.LineCursorWasOnOpening + 1;
                    }
                    break;
            }
        }
        #endregion

        #region Methods (IlfEngineFunctions)
        /// <summary>
        /// Get the name of the gripper given in the machine configuration file.
        /// </summary>
        /// <param name="numGripper">number of the gripper</param>
        /// <returns></returns>
        private string GetGripperName(int numGripper)
        {
            // Converts the number to its string form and uses the string overload.
            return GetGripperName(numGripper.ToString());
        }

        /// <summary>
        /// Get the name of the gripper given in the machine configuration file.
        /// </summary>
        /// <param name="numGripper">number of the gripper</param>
        /// <returns></returns>
        private string GetGripperName(string numGripper)
        {
            string nameGripper = "";
            try
            {
                // Reads the gripper's FullName and strips surrounding double quotes; any failure
                // yields "Error", so lists and comments still build when a name cannot be read.
                nameGripper = Variables.GetVariable<string>("", "X_Gripper_Name[" + numGripper + "].FullName[]").Trim(new Char[] { '"' });
            }
            catch (Exception)
            {
                nameGripper = "Error";
            }
            return nameGripper;
        }

        /// <summary>
        /// Enable the Action3. It means the gripper define by the gripper number should have :
        /// - 3 actions allowed
        /// - an entry for state.
        /// </summary>
        /// <returns></returns>
        private bool Action3Enable
        {
            get
            {
                // Reads the Action3 flag of the gripper selected in FieldSelectNumber, so that
                // field must already hold a number; any failure to read counts as false.
                bool result = false;
                try
                {
                    result = Variables.GetBoolVariable("X_Gripper_Type[" + this.FieldSelectNumber.Value + "].Action3Enable");
                }
                catch (Exception) { }
                return result;
            }
        }

        /// <summary>
        /// True when the Action1 or Action2 input of the selected gripper is not 1026, or when
        /// Action3 is enabled and its input is not 1026; any failure to read yields false.
        /// </summary>
        private bool SensorEnable
        {
            get
            {
                bool result = false;
                try
                {
                    result = ((this.Action3Enable && Variables.GetIntVariable("X_Gripper_Inputs[" + this.FieldSelectNumber.Value + "].Action3") != 1026) ||
                                Variables.GetIntVariable("X_Gripper_Inputs[" + this.FieldSelectNumber.Value + "].Action1") != 1026 ||
                                Variables.GetIntVariable("X_Gripper_Inputs[" + this.FieldSelectNumber.Value + "].Action2") != 1026);
                }
                catch (Exception) { }
                return result;
            }
        }
        
        #endregion
    }
}
