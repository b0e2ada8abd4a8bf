using BelneVel.Common.Technology;
using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.Common.Technology.Krl;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Common.Technology.TechHandler2.FileWork;
using BelneVel.SeldeTra.SmartHmi.Common;
using BelneVel.Krl;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace BelneVel.SeldeTra.SmartHmi.InlineForms
{
    /// <summary>
    /// Ilf Control for Wop FastProgramming :
    /// Search and Stop 
    /// Search and Stop is the status to set as soon as a signal is detected for the sensor being queried. 
    /// The function searches either just along the track of the tool coordinate system (only for ports without LIN-tracking) or also during a position change along the track. 
    /// In the units, the condition sensor can be configured together with its interrupt number.
    /// 
    /// 
    /// <version>1.0</version>
    /// </summary>

    public class SearchAndStop : WopInlineFormBase
    {
        //Field variables
        private InlineFormListField FieldAlongFrame = null;
        private InlineFormListField FieldDirection = null;
        private InlineFormListField FieldBase = null;
        private InlineFormListField FieldTool = null;
        /// <summary>
        /// These are the second-row twins of FieldBase and FieldTool. They are shown for the frame
        /// that the first row does not cover.
        /// </summary>
        private InlineFormListField FieldBase2 = null;
        private InlineFormListField FieldTool2 = null;
        private InlineFormTextField FieldVelocity = null;
        private InlineFormTextField FieldSearchDist = null;
        private InlineFormParameterListButton FieldOption = null;

        //Constant
        private const string optionsDefaultVarName = "Options";

        // IlfField Key
        private const string FieldAlongFrameKey = "FieldAlongFrameKey";
        private const string FieldDirectionKey = "FieldDirectionKey";
        private const string FieldBaseKey = "FieldBaseKey";
        private const string FieldToolKey = "FieldToolKey";
        private const string FieldBaseKey2 = "FieldBaseKey2";
        private const string FieldToolKey2 = "FieldToolKey2";
        private const string FieldVelocityKey = "FieldVelocityKey";
        private const string FieldSearchDistKey = "FieldSearchDistKey";
        private const string FieldOptionKey = "FieldOption";

        // Parameter Key
        private const string AlongFrameKey = "AlongFrame";
        private const string DirectionKey = "Direction";
        private const string BaseKey = "Base";
        private const string ToolKey = "Tool";
        private const string VelocityKey = "Velocity";
        private const string SearchDistKey = "SearchDist";

        private const string SensorDataKey = "SensorData";
        private const string InterruptNumKey = "InterruptNum";
        private const string SensorNumKey = "SensorNum";
        private const string SensorTypeKey = "SensorType";

        // A instance of the structueur Sensor used
        private const string DefaultOptionStructureName = "SensorData1";
        /// <summary>
        /// This holds the interrupt, sensor number and sensor type. It is saved into the fold
        /// parameters and passed as the last three call arguments.
        /// </summary>
        private SensorOption OptionsSensor = null;

        //list of available data
        private Dictionary<string, string> ListAlongFrame = null;
        private Dictionary<string, string> ListDirection = null;
        private Dictionary<string, string> listBaseData = null;
        private Dictionary<string, string> listToolData = null;

        protected override void OnFirstUsing()
        {
            base.OnFirstUsing();
        }

        protected override bool CanCloseInlineForm()
        {
            // Text still being typed is committed first, so the checks below see the latest field
            // values.
            InlineFormGenerator.UpdatePendingInputs();

            if (string.IsNullOrEmpty(FieldVelocity.Value))
            {
                MessageBoxButtons answer = Messages.ShowMessageBox("SeldeTraName", "MessageSpeedValueEmpty", MessageBoxButtons.OK, MessageBoxSymbols.Warning);
                return false;
            }
            if (string.IsNullOrEmpty(FieldSearchDist.Value))
            {
                MessageBoxButtons answer = Messages.ShowMessageBox("SeldeTraName", "MessageSearchDistEmpty", MessageBoxButtons.OK, MessageBoxSymbols.Warning);
                return false;
            }
            // The sensor number must be within 1..4096 and the interrupt number within 1..128.
            // Both limits are inclusive.
            if (Convert.ToSingle(OptionsSensor.SensorNum) < 1 || Convert.ToSingle(OptionsSensor.SensorNum) > 4096)
            {
                MessageBoxButtons answer = Messages.ShowMessageBox("SeldeTraName", "MessageSensorNumValueFalse", MessageBoxButtons.OK, MessageBoxSymbols.Warning);
                return false;
            }
            if (Convert.ToSingle(OptionsSensor.InterruptNum) < 1 || Convert.ToSingle(OptionsSensor.InterruptNum) > 128)
            {
                MessageBoxButtons answer = Messages.ShowMessageBox("SeldeTraName", "MessageInterruptNumValueFalse", MessageBoxButtons.OK, MessageBoxSymbols.Warning);
                return false;
            }
            // A numeric velocity is a percentage and must be within (0, 100]. For example, 0 is
            // rejected and 100 is accepted. A non-numeric entry skips the range check.
            if (IsFloatVelocity())
            {
                //if float check inrange
                if (Convert.ToSingle(FieldVelocity.Value, CultureInfo.InvariantCulture) <= 0 || Convert.ToSingle(FieldVelocity.Value, CultureInfo.InvariantCulture) > 100)
                {
                    MessageBoxButtons answer = Messages.ShowMessageBox("SeldeTraName", "MessageSpeedValueFalse", MessageBoxButtons.OK, MessageBoxSymbols.Warning);
                    return false;
                }
            }

            //check that the value can be read as a variable
            try
            {
                Variables.GetVariable<string>(FieldVelocity.Value);
            }
            catch
            {
                MessageBoxButtons answer = Messages.ShowMessageBox("SeldeTraName", "MessageSpeedValueFalse", MessageBoxButtons.OK, MessageBoxSymbols.Warning);
                return false;
            }

            // A numeric search distance is accepted with no range check. Anything else must
            // resolve as a variable.
            if (IsFloatSearchDist())
            {
            }
            else
            {
                //if not float, check if it is a float variable					
                try
                {
                    Variables.GetVariable<string>(FieldSearchDist.Value);
                }
                catch
                {
                    MessageBoxButtons answer = Messages.ShowMessageBox("SeldeTraName", "MessageSearchDistVariable", MessageBoxButtons.OK, MessageBoxSymbols.Warning);
                    return false;
                }
            }

            // The base checks run only after all of this form's own checks have passed.
            return base.CanCloseInlineForm();
        }


        protected override void OnCloseInlineForm(bool accept)
        {
            if (accept)
            {

                StatementList statement = new StatementList();
                statement.Add(
                     new Fold {
                         Value = GenerateFoldComment()
                     });
                statement.Add(GenerateParamFold(), "SearchAndStopStart", "SearchAndStopEnd");
                statement.AddRange(GenerateBody());
                statement.Add(
                     new FoldEnd());

                string krlcode = statement.ToKrl();
                // The KRL text is built before the base close runs and before the module is
                // edited. The fields are read only for building the text.
                CloseWithoutBaseFold(accept);

                // Where the code goes depends on why the form was opened. A new instruction
                // replaces the current top-level fold. A change overwrites the fold under the
                // cursor. Any other open inserts the code.
                if (OpenReason.OpenAction == OpenActions.Create)
                {
                    Module.ReplaceCurrentTopLevelFold(krlcode);
                }
                else if (OpenReason.OpenAction == OpenActions.Change)
                {
                    // get instruction to change
                    FoldModelFold foldToChange = Module.FoldModel.GetFoldByLineNumber(Module.LineCursorWasOnOpening);
                    // The old fold is deleted first, using its own line count, and the new code is
                    // then inserted one line above the cursor line. This way the new code takes
                    // the same place even if it has more or fewer lines than before.
                    Module.DeleteLines(Module.LineCursorWasOnOpening, foldToChange.Lines.Count());
                    Module.InsertLines(Module.LineCursorWasOnOpening - 1, krlcode);
                }
                else if (Module.CursorWasOnClosedFoldOnOpening)
                {
                    // With the cursor on a closed fold, inserting at the cursor would split that
                    // fold, so the code goes after it. The cursor moves to the line after the
                    // insertion point.
                    int insertedAt = Module.InsertLinesAfterCurrentFold(krlcode);
                    Module.LineCursorIsOn = (insertedAt + 1);
                }
                else
                {
                    // In the remaining case the code is inserted at the cursor line and the cursor
                    // is moved one line below it.
                    Module.InsertLines(Module.LineCursorWasOnOpening, krlcode);
                    Module.LineCursorIsOn = Module.LineCursorWasOnOpening + 1;
                }

                // Ajoute la déclaration du tableau si besoin
                Module.Redeclare(OptionsSensor);
            }

            //reset list
            ListAlongFrame = null;
            ListDirection = null;
            listBaseData = null;
            listToolData = null;

        }

        /// <summary>
        /// Check that the velocity edit box content is a float
        /// if NOT return false
        /// </summary>
        /// <returns>bool</returns>
        protected bool IsFloatVelocity()
        {
            // The invariant culture is used, so the decimal separator is '.' whatever the pendant
            // language. An empty string throws here and counts as not numeric.
            try
            {
                System.Convert.ToSingle(FieldVelocity.Value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check that the SearchDist edit box content is a float
        /// if NOT return false
        /// </summary>
        /// <returns>bool</returns>
        protected bool IsFloatSearchDist()
        {
            // The parsing rules are the same as in IsFloatVelocity, using the invariant culture.
            try
            {
                System.Convert.ToSingle(FieldSearchDist.Value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return false;
            }
            return true;
        }

        #region Ilf Methods

        #region InitializeInlineForm()

        //
        // Initialize all inline form parameters in the class member Parameters.
        // It fills up all unset parameters that has a default value to the default value.
        //
        protected override void InitializeAllParameters(InlineFormParameters parameters)
        {
            //set default value
            Parameters.AddOrChange(DirectionKey, "#X");
            // The defaults are set first, then overwritten by any value found in the fold being
            // changed. A new instruction therefore starts with #X, #BASE, base 1, tool 1, 100 mm
            // and 100 %.
            Parameters.AddOrChange(AlongFrameKey, "#BASE");
            Parameters.AddOrChange(BaseKey, 1);
            Parameters.AddOrChange(ToolKey, 1);
            Parameters.AddOrChange(SearchDistKey, "100");
            Parameters.AddOrChange(VelocityKey, "100");
            Parameters.AddOrChange(BaseKey, 1);
            Parameters.AddOrChange(ToolKey, 1);

            //init parameters from module
            if (parameters.ContainsKey(DirectionKey)) { Parameters.AddOrChange(DirectionKey, parameters[DirectionKey].ToString()); }
            if (parameters.ContainsKey(AlongFrameKey)) { Parameters.AddOrChange(AlongFrameKey, parameters[AlongFrameKey].ToString()); }
            if (parameters.ContainsKey(BaseKey)) { Parameters.AddOrChange(BaseKey, parameters[BaseKey].ToString()); }
            if (parameters.ContainsKey(ToolKey)) { Parameters.AddOrChange(ToolKey, parameters[ToolKey].ToString()); }
            if (parameters.ContainsKey(SearchDistKey)) { Parameters.AddOrChange(SearchDistKey, parameters[SearchDistKey].ToString()); }
            if (parameters.ContainsKey(VelocityKey)) { Parameters.AddOrChange(VelocityKey, parameters[VelocityKey].ToString()); }
            if (parameters.ContainsKey(BaseKey)) { Parameters.AddOrChange(BaseKey, parameters[BaseKey].ToString()); }
            if (parameters.ContainsKey(ToolKey)) { Parameters.AddOrChange(ToolKey, parameters[ToolKey].ToString()); }

            // The sensor options are built after the parameters. EnsureInitialize fills whatever
            // the fold did not provide.
            OptionsSensor = new SensorOption(this);
            OptionsSensor.InitFromParameters(parameters);
            OptionsSensor.EnsureInitialize();
        }

        protected override void InitializeSoftKeyBar()
        {
            SoftKeyBars["Default"].Show();
        }

        #endregion

        #region InitializeInlineFormFields() 

        //
        // Create the inline form fields. Every inline form field must be
        // created here. 
        //
        protected override void InitializeCreateFields()
        {
            // The field creation order fixes the display order: direction, frame, first base/tool
            // row, distance, velocity, second tool/base row, sensor options.
            FieldDirection = InlineFormGenerator.AddListField(FieldDirectionKey, ListDirectionData, OnDirectionFieldChanged);
            FieldDirection.Label = "IlfDirectionLabel";
            FieldDirection.TranslateValues = true;
            FieldDirection.Translate = true;

            FieldAlongFrame = InlineFormGenerator.AddListField(FieldAlongFrameKey, ListAlongFrameData, OnFieldAlongFrameChanged);
            FieldAlongFrame.Label = "IlfAlongFrameLabel";
            FieldAlongFrame.TranslateValues = true;
            FieldAlongFrame.Translate = true;

            FieldBase = InlineFormGenerator.AddListField(FieldBaseKey, ListBaseData, OnBaseFieldChanged);
            // The first base and tool fields have empty labels. Only one of each pair is visible
            // at a time, see RefreshIlfFields.
            FieldBase.Label = "";
            FieldBase.TranslateValues = true;
            FieldBase.Translate = true;

            FieldTool = InlineFormGenerator.AddListField(FieldToolKey, ListToolData, OnToolFieldChanged);
            FieldTool.Label = "";
            FieldTool.TranslateValues = true;
            FieldTool.Translate = true;

            FieldSearchDist = InlineFormGenerator.AddTextField(FieldSearchDistKey, "", "IlfDistanceLabel", OnSearchDistFieldChanged);
            FieldSearchDist.MaxLength = 24;
            FieldSearchDist.Unit = "mm";

            FieldVelocity = InlineFormGenerator.AddTextField(FieldVelocityKey, "", "IlfVelSearchStopLabel", OnVelocityFieldChanged);
            FieldVelocity.MaxLength = 24;
            FieldVelocity.Unit = "%";

            // The second-row fields share the lists and change handlers of the first row, so both
            // rows edit the same parameter.
            FieldTool2 = InlineFormGenerator.AddListField(FieldToolKey2, ListToolData, OnToolFieldChanged);
            FieldTool2.Label = "IlfToolSearchStopLabel";
            FieldTool2.TranslateValues = true;
            FieldTool2.Translate = true;

            FieldBase2 = InlineFormGenerator.AddListField(FieldBaseKey2, ListBaseData, OnBaseFieldChanged);
            FieldBase2.Label = "IlfBaseSearchStopLabel";
            FieldBase2.TranslateValues = true;
            FieldBase2.Translate = true;

            FieldOption = InlineFormGenerator.AddParameterListButton(FieldOptionKey, OnParamsFieldChanged, OnOptionsClose, OptionsSensor);
            FieldOption.MaxLength = 24;
            FieldOption.Translate = true;

        }
        #endregion

        #region InitializeInlineFormFieldsWithParameters()
        //
        // The inline form instance is about to open and set the inline form
        // fields upon the reason for opening, that is, either change a code
        // in an existing module or creating a new code in a module.
        // The class member Parameters contains the inline form parameters
        // of an existent code or default values for a new inline form instance
        //
        protected override void InitFieldsFromParameters()
        {
            // Set initial values to user interface
            FieldAlongFrame.Value = Parameters.GetValue<string>(AlongFrameKey);
            FieldDirection.Value = Parameters.GetValue<string>(DirectionKey);
            FieldBase.Value = Parameters.GetValue<string>(BaseKey);
            FieldTool.Value = Parameters.GetValue<string>(ToolKey);
            FieldVelocity.Value = Parameters.GetValue<string>(VelocityKey);
            FieldSearchDist.Value = Parameters.GetValue<string>(SearchDistKey);
            // Both base fields start from BaseKey, and both tool fields from ToolKey.
            FieldBase2.Value = Parameters.GetValue<string>(BaseKey);
            FieldTool2.Value = Parameters.GetValue<string>(ToolKey);
            // The button shows the sensor structure's variable name, not its values.
            FieldOption.Value = OptionsSensor.VariableName;

            RefreshIlfFields();
        }

        #endregion

        #region FieldsTriggers
        private void OnDirectionFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            Parameters.AddOrChange(DirectionKey, newValue);
        }

        private void OnFieldAlongFrameChanged(ChildBase field, string oldValue, string newValue)
        {
            // A frame change swaps which base and tool fields are visible, so the form is redrawn
            // at once.
            Parameters.AddOrChange(AlongFrameKey, newValue);
            //update if to see an error value
            RefreshIlfFields();
        }
        private void OnBaseFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            Parameters.AddOrChange(BaseKey, newValue);
        }
        private void OnToolFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            Parameters.AddOrChange(ToolKey, newValue);
        }

        private void OnSearchDistFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            Parameters.AddOrChange(SearchDistKey, newValue);

        }

        private void OnVelocityFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            Parameters.AddOrChange(VelocityKey, newValue);
        }


        private void OnParamsFieldChanged(ChildBase field, string oldValue, string newValue)
        {

        }

        private void OnOptionsClose()
        {

        }
        #endregion

        private void RefreshIlfFields()
        {

            // The form shows the base and tool choices in two rows whose order depends on the
            // frame. For #BASE the base sits in the first row (FieldBase) and the tool in the
            // second (FieldTool2); for #TOOL it is the other way round. The hidden twin is hidden,
            // not cleared.
            if (FieldAlongFrame.Value == "#BASE")
            {
                //show the base field
                FieldBase.IsVisible = true;
                FieldBase2.IsVisible = false;
                //Show the Tool field
                FieldTool.IsVisible = false;
                FieldTool2.IsVisible = true;

                //put the same value between the differents lines
                FieldBase.Value = FieldBase2.Value;
                FieldTool2.Value = FieldTool.Value;

            }
            else
            {

                //show the base field
                FieldBase.IsVisible = false;
                FieldBase2.IsVisible = true;
                //Show the Tool field
                FieldTool.IsVisible = true;
                FieldTool2.IsVisible = false;

                //put the same value between the differents lines
                FieldBase2.Value = FieldBase.Value;
                FieldTool.Value = FieldTool2.Value;
            }
            // The visible parameter list is refreshed before the whole form, so the redraw uses
            // the new visibility.
            InlineFormGenerator.RefreshVisibleParameterList();
            InlineFormGenerator.RefreshInlineForm();
        }

        #endregion
        #region fields
        #region Fold
        #region GenerateFoldParameters()
        //
        // Generates the Fold for the Wop containing the parameters used for the Wop.
        // The code is generated in the InlineFormParameters instance
        // containing the WOP parameters of the most current setting of the ILF.
        //
        protected override InlineFormParameters GenerateParamFold()
        {

            InlineFormParameters Param = new InlineFormParameters();
            Param.Add("IlfProvider", ProviderName);

            Param.Add(AlongFrameKey, FieldAlongFrame.Value);
            Param.Add(DirectionKey, FieldDirection.Value);
            Param.Add(VelocityKey, FieldVelocity.Value);
            Param.Add(SearchDistKey, FieldSearchDist.Value);

            //save base and tool
            if (FieldAlongFrame.Value == "#BASE")
            {
                Param.Add(BaseKey, FieldBase.Value);
                Param.Add(ToolKey, FieldTool2.Value);

            }
            else
            {
                Param.Add(BaseKey, FieldBase2.Value);
                Param.Add(ToolKey, FieldTool.Value);
            }


            //  save the Sensor
            OptionsSensor.SaveToParameters(Param);
            return Param;
        }

        #endregion

        #region GenerateFoldComment()

        protected override string GenerateFoldComment()
        {
            StringBuilder sb = new StringBuilder();

            // Trim('#') drops the enum marker, so "#X" appears as X in the comment.
            sb.AppendFormat("{0} {1} {2} ",
                Resources.GetString("IlfcSearchAndStopLabel"), FieldDirection.Value.Trim('#'), Resources.GetString("IlfAlongFrameLabel"));

            // The fold comment names only the frame being moved along. The other frame's number is
            // kept in the parameters but not shown here.
            if (FieldAlongFrame.Value == "#BASE")
            {
                sb.AppendFormat("{0} {1} ",
                        Resources.GetString("IlfBaseRelatifLabel"),
                    GetBaseDataName(FieldBase.Value));
            }
            else
            {
                //#TOOL
                sb.AppendFormat("{0} {1} ",
                    Resources.GetString("IlfToolRelatifLabel"),
                    GetToolDataName(FieldTool.Value));

            }

            // With the defaults this ends as "... 100 mm ... 100 %". The values are written as
            // entered, so a variable name appears in place of a number.
            sb.AppendFormat("{0} {1} mm {2} {3} %",
                Resources.GetString("IlfcDistanceLabel"), FieldSearchDist.Value, Resources.GetString("IlfVelSearchStopLabel"), FieldVelocity.Value);

            return sb.ToString();
        }
        #endregion
        #endregion

        #region Body

        #region GenerateBody()

        protected override StatementList GenerateBody()
        {
            StatementList body = new StatementList();

            body.Add(GenerateSimpleBody());

            return body;
        }

        private BelneVel.Krl.Call GenerateSimpleBody()
        {
            // There are nine arguments, and the order is fixed by the called routine: direction,
            // frame, base, tool, distance, velocity, interrupt number, sensor number, sensor type.
            // Each is an Id, so the text is written as it stands; a numeric distance or velocity
            // is written in invariant notation. A velocity entered as a variable name appears
            // unquoted, as in SearchAndStop(#X,#BASE,1,1,100,100,...).
            object[] args = new object[9];
            args[0] = new Id(FieldDirection.Value);
            args[1] = new Id(FieldAlongFrame.Value);

            // This is the same visible-field mapping as in GenerateParamFold. The call and the
            // saved parameters must agree, or reopening the fold would show other numbers than the
            // code uses.
            if (FieldAlongFrame.Value == "#BASE")
            {
                args[2] = new Id(FieldBase.Value);
                args[3] = new Id(FieldTool2.Value);
            }
            else
            {
                //#TOOL
                args[2] = new Id(FieldBase2.Value);
                args[3] = new Id(FieldTool.Value);
            }

            args[4] = new Id(IsFloatSearchDist() ? Convert.ToSingle(FieldSearchDist.Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) : FieldSearchDist.Value);
            args[5] = new Id(IsFloatVelocity() ? Convert.ToSingle(FieldVelocity.Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) : FieldVelocity.Value);

            //Ajout Struc sensor dans la code
            args[6] = new Id(OptionsSensor.InterruptNum.ToString());
            args[7] = new Id(OptionsSensor.SensorNum.ToString());
            args[8] = new Id(OptionsSensor.SensorType.ToString());

            Call call = new Call("SearchAndStop", args);
            return call;
        }

        #endregion
        #endregion
        #endregion

        #region custom method

        /// <summary>
        /// create a list of available AlongFrame
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> ListAlongFrameData
        {
            get
            {
                if (ListAlongFrame == null)
                {
                    //first init
                    ListAlongFrame = new Dictionary<string, string>();

                    // The keys are the enum literals written into the call and saved in the fold.
                    // The values are resource keys, translated because TranslateValues is set.
                    ListAlongFrame.Add("#BASE", "IlfBaseRelatifLabel");
                    ListAlongFrame.Add("#TOOL", "IlfToolRelatifLabel");
                }
                return ListAlongFrame;
            }
        }

        /// <summary>
        /// create a list of available Direction
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> ListDirectionData
        {
            get
            {
                if (ListDirection == null)
                {
                    //first init
                    ListDirection = new Dictionary<string, string>();

                    // The six directions are the three linear axes and the three rotations. The
                    // key keeps the '#' enum prefix.
                    ListDirection.Add("#X", "X");
                    ListDirection.Add("#Y", "Y");
                    ListDirection.Add("#Z", "Z");
                    ListDirection.Add("#A", "A");
                    ListDirection.Add("#B", "B");
                    ListDirection.Add("#C", "C");
                }
                return ListDirection;
            }
        }

        private Dictionary<string, string> ListBaseData
        {
            get
            {
                if (listBaseData == null)
                {
                    //first init, get the value of basdata
                    listBaseData = new Dictionary<string, string>();

                    // Bases 1..32 are listed. The key is the number as text, matching what is
                    // stored in BaseKey, and the display is like "3 - name".
                    for (Int32 i = 1; i < 33; i++)
                    {
                        listBaseData.Add(i.ToString(), i.ToString() + " - " + GetBaseDataName(i));
                    }
                }
                return listBaseData;
            }
        }

        private Dictionary<string, string> ListToolData
        {
            get
            {
                if (listToolData == null)
                {
                    //first init, get the value of tooldata
                    listToolData = new Dictionary<string, string>();

                    // Tools 1..16 are listed, with keys built the same way as for the base list.
                    for (Int32 i = 1; i < 17; i++)
                    {
                        listToolData.Add(i.ToString(), i.ToString() + " - " + GetToolDataName(i));
                    }
                }
                return listToolData;
            }
        }

        /// <summary>
        /// return the name of the tool
        /// </summary>
        /// <returns></returns>
        private string GetToolDataName(Int32 numToolData)
        {
            return GetToolDataName(numToolData.ToString());
        }

        /// <summary>
        /// return the name of the tool
        /// </summary>
        /// <returns></returns>
        private string GetToolDataName(string numToolData)
        {
            string textTool = "";
            try
            {
                // The trailing comma in the index reads the whole name string. The quotes are
                // trimmed, and any read failure gives "Error" so the list still builds.
                textTool = Variables.GetVariable<string>("", "TOOL_NAME[" + numToolData + ",]").Trim('"');
            }
            catch (Exception)
            {
                textTool = "Error";
            }
            return textTool;
        }

        /// <summary>
        /// return the name of the base
        /// </summary>
        /// <returns></returns>
        private string GetBaseDataName(Int32 numBaseData)
        {
            return GetBaseDataName(numBaseData.ToString());
        }
        /// <summary>
        /// return the name of the base
        /// </summary>
        /// <returns></returns>
        private string GetBaseDataName(string numBaseData)
        {
            string textBase = "";
            try
            {
                // The same lookup is done for the base name array, with "Error" on failure.
                textBase = Variables.GetVariable<string>("", "Base_NAME[" + numBaseData + ",]").Trim('"');
            }
            catch (Exception)
            {
                textBase = "Error";
            }
            return textBase;
        }


        #endregion

    }
}
