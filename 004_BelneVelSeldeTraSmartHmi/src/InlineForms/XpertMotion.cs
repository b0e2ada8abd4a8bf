/*
 * Builds the inline form for a PTP, LIN or CIRC motion instruction. It collects end point, help
 * point, tool, base, velocity, acceleration, blending, orientation, external TCP, collision
 * detection and point options, and emits KRL as a call to XpertMotion_SetParams followed by a Ptp,
 * Lin or Circ statement whose target is an XpertMotion_AxisMotion or XpertMotion_CartMotion call.
 * InitializeAllParameters fills the shared Parameters table from the caller's parameters, the
 * point's declared variables, GlobalCache and defaults, and it also creates optionsStructure,
 * which the field and list methods read afterwards. The field event handlers write edits back into
 * Parameters. CanCloseInlineForm validates the values and checks, creates or touches up the
 * points; OnCloseInlineForm caches the accepted values and drops the lazily built lists.
 * GenerateParamFold writes the keys that InitializeAllParameters and ReadParamForTouchUp read back
 * when the instruction is reopened.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.Common.Technology.Krl;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Common.Tracing;
using BelneVel.Krl;
using BelneVel.SeldeTra.SmartHmi.Common;
using BelneVel.SeldeTra.SmartHmi.Helpers;

namespace BelneVel.SeldeTra.SmartHmi.InlineForms
{
    /// <summary>
    /// IKBase * reserved * EmbeddedToolsOrigin
    /// IKBase * reserved * WKO
    /// SKBase * reserved
    /// Name * XpertMotion
    /// Group * PTP_LIN_CIRC
    /// GroupNameLong * LblWopMotion
    /// GroupNameShort * Motion
    /// Path * FastMotionProgramming\FastPtpLinCirc
    /// Options * Plist, 
    /// LicenseId * EmbeddedTools
    /// </summary>
    public class XpertMotion : WopInlineFormBase
    {
        /// <summary>
        /// The trace source for this class
        /// </summary>
        private readonly PrettyTraceSource trace = TraceSourceFactory.GetSource("Wop.XpertMotion");
        
        /// <summary>
        /// Display name for the instruction
        /// </summary>
        public override string DisplayName
        {
            // A fixed name that does not change with the selected motion type.
            get { return "XpertMotion"; }
        }

        // --------------- Fields definition
        private InlineFormListField FieldMoveType;
        /// <summary>
        /// These form controls exist only after InitializeCreateFields has run; before that they
        /// are null, which is why RefreshMoveTypesList, GetSelectableMotionType and the other
        /// Refresh methods check them for null before updating items or values.
        /// </summary>
        private InlineFormTextField FieldPointName;
        private InlineFormTextField FieldHelpPointName;
        private InlineFormTextField FieldBase;
        private InlineFormTextField FieldTool;
        private InlineFormTextField FieldVel;
        private InlineFormTextField FieldAcc;
        private InlineFormBoolField FieldExternalTcp;
        private InlineFormBoolField FieldCont;
        private InlineFormTextField FieldApo;
        private InlineFormListField FieldApoMode;
        private InlineFormParameterListButton FieldPointWithOptions;
        private InlineFormListField FieldOriType;
        private InlineFormListField FieldCircOriType;
        private InlineFormListField FieldCollDetect;

        // -------------- Defaut values
        private const string optionsDefaultVarName = "Options";
        /// <summary>
        /// Fallback values for InitializeAllParameters, used when the caller passed no value and
        /// GlobalCache holds none: end point P1, help point PA1, base "0" and tool "1".
        /// </summary>
        private const string DefaultEndPointName = "P1";
        private const string DefaultHelpPointName = "PA1";
        private const string DefaultBaseIndex = "0";
        private const string DefaultToolIndex = "1";
        /// <summary>
        /// The "-1" collision detection value means keep the previous set; CDSetsValues lists it
        /// first as SameAsBefore, and GenerateFoldComment and GenerateParamFold leave the
        /// CollDetect entry out whenever this value is selected.
        /// </summary>
        private const string CollDetectStateSameAsPrevious = "-1";

        // -------------- GlobalCache keys to remember global variables that are used.
        /// <summary>
        /// The global cache key for end point.
        /// </summary>
        private const string GLOBALCACHE_ENDPOINTKEY = "Landalia.PointName";

        /// <summary>
        /// The global cache key for help point.
        /// </summary>
        private const string GLOBALCACHE_HELPPOINTKEY = "Landalia.HelpPointName";

        /// <summary>
        /// The global cache key for base number.
        /// </summary>
        private const string GLOBALCACHE_BASENUMKEY = "XpertMotion.BaseNum";

        /// <summary>
        /// The global cache key for tool number.
        /// </summary>
        private const string GLOBALCACHE_TOOLNUMKEY = "XpertMotion.ToolNum";

        /// <summary>
        /// The global cache key for external TCP.
        /// </summary>
        private const string GLOBALCACHE_EXTTCPKEY = "XpertMotion.ExtTcp";

        /// <summary>
        /// The object holding all data of "Options" element
        /// </summary>
        private OptionsStructure optionsStructure;

        /// <summary>
        /// The motion type list.
        /// </summary>
        private ListElement<string, string, string> listMoveType;

        /// <summary>
        /// The point type list.
        /// </summary>
        private ListElement<string, string, string> listPointType;

        /// <summary>
        /// The coordinated type list.
        /// </summary>
        private ListElement<string, string, string> listCoordinatedType;

        /// <summary>
        /// Lists the blending types.
        /// </summary>
        private ListElement<string, string, string> listBlendingTypes;

        /// <summary>
        /// Lists the ori types.
        /// </summary>
        private ListElement<string, string, string> listOriTypes;

        /// <summary>
        /// Lists the circ ori types.
        /// </summary>
        private ListElement<string, string, string> listCircOriTypes;

        /// <summary>
        /// The collision detection set type list.
        /// </summary>
        private Dictionary<string, string> cdSets;

        /// <summary>
        /// Set to true only for the duration of TryGetParamsOfPoint, so that any point name change
        /// event raised during that refresh is not processed again by OnPointNameFieldChanged.
        /// </summary>
        private bool pointNameRefreshing = false;

        #region Parameters

        /// <summary>
        /// Overrided by the user-implemented technology to initialize <see langword="this"/>.Parameters.
        /// </summary>
        protected override void InitializeAllParameters(InlineFormParameters parameters)
        {
            // Every key gets a default first so later GetValue calls always find it, and the
            // blocks below overwrite a key only when the caller supplied it. Vel, Acc and Blend
            // start from the integer variables DEF_VEL_PTP, DEF_ACC_PTP and DEF_APO_CPTP, stored
            // as text because the text fields and the generated call use strings.
            Parameters.AddOrChange("MoveType", MotionType.TYP_PTP);
            Parameters.AddOrChange("Vel", Variables.GetIntVariable("DEF_VEL_PTP").ToString());
            Parameters.AddOrChange("Acc", Variables.GetIntVariable("DEF_ACC_PTP").ToString());
            Parameters.AddOrChange("Cont", false);
            Parameters.AddOrChange("BlendMode", BlendingMode.CDIS);
            Parameters.AddOrChange("Blend", Variables.GetIntVariable("DEF_APO_CPTP").ToString());
            Parameters.AddOrChange("CoordsType", CoordinatesType.Cartesian);
            Parameters.AddOrChange("COri", CircType.Base);
            Parameters.AddOrChange("Ori", OriType.Var);
            Parameters.AddOrChange("WithExtAxis", true);
            Parameters.AddOrChange("WithStatusTurn", true);
            Parameters.AddOrChange("IsGlobal", false);
            // The options button shows the fixed name "Options"; the actual option values live in
            // optionsStructure.
            Parameters.AddOrChange("PointWithOptions", optionsDefaultVarName);

            if (parameters.ContainsKey("MoveType"))
            {
                // Caller parameters arrive as strings, so enum-valued keys such as MoveType are
                // converted before being stored; later code reads them back with
                // GetValue<MotionType>.
                Parameters.AddOrChange("MoveType", Declare.ToMotionType(parameters["MoveType"]));
            }

            // The model is assigned on both branches because the external TCP, base and tool
            // lookups below all read its element names.
            PointModel endPointModel;
            if (parameters.ContainsKey("EndPoint"))
            {
                // The stored EndPoint is the model's name, not the raw parameter text.
                endPointModel = new PointModel(parameters["EndPoint"]);
                Parameters.AddOrChange("EndPoint", endPointModel.name);
            }
            else
            {
                // No endpoint passed to ILF, look up global cache for last used endpoint
                string lastUsedEndPoint = GlobalCache.ContainsKey(GLOBALCACHE_ENDPOINTKEY)
                                              ? GlobalCache.GetValue<string>(GLOBALCACHE_ENDPOINTKEY)
                                              : DefaultEndPointName;

                // For a new instruction, the last accepted end point (or P1) is the starting
                // point, and Helper.GetInitialDisplayName derives the name actually shown from it
                // and the declared variables.
                string endPointName = Helper.GetInitialDisplayName(Variables, new PointModel(lastUsedEndPoint));
                endPointModel = new PointModel(endPointName);
                Parameters.AddOrChange("EndPoint", endPointName);
            }

            // External TCP state for existing point
            if (!string.IsNullOrEmpty(endPointModel.name) && Variables.IsVariableDeclared(endPointModel.ipoModeEltName))
            {
                // The point's interpolation mode element decides external TCP: "#TCP" in any
                // letter case gives true, and any other value gives false.
                string ipoModeValue = Variables.GetVariable<string>(endPointModel.ipoModeEltName);
                bool isExternalTcp = string.Equals(ipoModeValue, "#TCP", StringComparison.InvariantCultureIgnoreCase);
                Parameters.AddOrChange("ExternalTcp", isExternalTcp);
            }
            else
            {
                // For unknown point, look up in global cache
                bool isExternalTcp = GlobalCache.ContainsKey(GLOBALCACHE_EXTTCPKEY)
                                         ? GlobalCache.GetValue<bool>(GLOBALCACHE_EXTTCPKEY)
                                         : false;

                Parameters.AddOrChange("ExternalTcp", isExternalTcp);
            }

            // Initialize help point if needed
            if (parameters.ContainsKey("HelpPoint"))
            {
                // The help point text is kept as passed, without going through PointModel as the
                // end point does.
                Parameters.AddOrChange("HelpPoint", parameters["HelpPoint"]);
            }
            else
            {
                // No help point passed as ILF parameter, look up global cache
                string lastUsedHelpPoint = GlobalCache.ContainsKey(GLOBALCACHE_HELPPOINTKEY)
                                                ? GlobalCache.GetValue<string>(GLOBALCACHE_HELPPOINTKEY)
                                                : DefaultHelpPointName;

                // The model is built with PointTargetType.HelpPoint so that the helper derives a
                // help-point name rather than an end-point name.
                string helpPointName = Helper.GetInitialDisplayName(Variables, new PointModel(lastUsedHelpPoint, PointTargetType.HelpPoint));
                Parameters.AddOrChange("HelpPoint", helpPointName);
            }

            // Initialize Base number if needed
            if (parameters.ContainsKey("Base"))
            {
                Parameters.AddOrChange("Base", parameters["Base"]);
            }
            else
            {
                // Base is chosen by priority: caller parameter, then the base element declared for
                // the end point, then GlobalCache, then "0". For example, an existing point whose
                // base element holds "2" gives Base "2" even when the cache holds "3".
                string baseIndex = DefaultBaseIndex;

                // Either retrieve point's base number...
                if (!string.IsNullOrEmpty(endPointModel.name) && Variables.IsVariableDeclared(endPointModel.baseEltName))
                {
                    // Read as a string because the stored base may be a number or a variable name;
                    // InitializeOnDisplay later replaces a non-variable value with the point's
                    // integer.
                    baseIndex = Variables.GetVariable<string>(endPointModel.baseEltName);
                }
                else
                {
                    // ... or look up cache
                    if (GlobalCache.ContainsKey(GLOBALCACHE_BASENUMKEY))
                    {
                        baseIndex = GlobalCache.GetValue<string>(GLOBALCACHE_BASENUMKEY);
                    }
                }

                Parameters.AddOrChange("Base", baseIndex);
            }

            // Initialize Tool number if needed
            if (parameters.ContainsKey("Tool"))
            {
                Parameters.AddOrChange("Tool", parameters["Tool"]);
            }
            else
            {
                // Tool follows the same priority as Base (caller, point's tool element, cache),
                // with "1" as the final default.
                string toolIndex = DefaultToolIndex;

                // Either retrieve point's tool number...
                if (!string.IsNullOrEmpty(endPointModel.name) && Variables.IsVariableDeclared(endPointModel.toolEltName))
                {
                    toolIndex = Variables.GetVariable<string>(endPointModel.toolEltName);
                }
                else
                {
                    // ... or look up cache
                    if (GlobalCache.ContainsKey(GLOBALCACHE_TOOLNUMKEY))
                    {
                        toolIndex = GlobalCache.GetValue<string>(GLOBALCACHE_TOOLNUMKEY);
                    }
                }

                Parameters.AddOrChange("Tool", toolIndex);
            }

            // Velocity and acceleration from the caller are taken as text, unvalidated; their type
            // is checked only in CanCloseInlineForm.
            if (parameters.ContainsKey("Vel"))
            {
                Parameters.AddOrChange("Vel", parameters["Vel"]);
            }

            if (parameters.ContainsKey("Acc"))
            {
                Parameters.AddOrChange("Acc", parameters["Acc"]);
            }

            if (parameters.ContainsKey("Cont"))
            {
                // bool.Parse accepts only "True" or "False" in any letter case; other text throws
                // FormatException, which this method does not catch.
                Parameters.AddOrChange("Cont", bool.Parse(parameters["Cont"]));
            }

            if (parameters.ContainsKey("BlendMode"))
            {
                // Conversion to the enum happens here so the blending, orientation and circle
                // orientation values are stored typed, matching what GeneratePointDataStruc and
                // GenerateMotion read.
                Parameters.AddOrChange("BlendMode", Declare.ToBlendingMode(parameters["BlendMode"]));
            }

            if (parameters.ContainsKey("Blend"))
            {
                Parameters.AddOrChange("Blend", parameters["Blend"]);
            }

            if (parameters.ContainsKey("Ori"))
            {
                Parameters.AddOrChange("Ori", Declare.ToOriType(parameters["Ori"]));
            }

            if (parameters.ContainsKey("COri"))
            {
                Parameters.AddOrChange("COri", Declare.ToCircType(parameters["COri"]));
            }

            // optionsStructure is created here, so this method must run before
            // InitializeCreateFields and the Refresh methods, which all read it. The options below
            // are written both into Parameters and into optionsStructure to keep the two copies in
            // step.
            optionsStructure = new OptionsStructure(this, optionsDefaultVarName);
            if (parameters.ContainsKey("WithExtAxis"))
            {
                Parameters.AddOrChange("WithExtAxis", bool.Parse(parameters["WithExtAxis"]));
                // The text is parsed twice, once for each copy; OnOptionfieldClose copies the
                // options back into Parameters after the user edits them.
                optionsStructure.WithExtAxis = bool.Parse(parameters["WithExtAxis"]);
            }

            if (parameters.ContainsKey("WithStatusTurn"))
            {
                Parameters.AddOrChange("WithStatusTurn", bool.Parse(parameters["WithStatusTurn"]));
                optionsStructure.WithStatusTurn = bool.Parse(parameters["WithStatusTurn"]);
            }

            if (parameters.ContainsKey("IsGlobal"))
            {
                Parameters.AddOrChange("IsGlobal", bool.Parse(parameters["IsGlobal"]));
                optionsStructure.IsGlobal = bool.Parse(parameters["IsGlobal"]);

                // Lock IsGlobal parameter to local with variable declare when a program is selected
                if (Module.IsProgramSelected)
                {
                    // The lock is applied only when IsGlobal came from the caller, that is, for an
                    // existing instruction; a derived value below stays editable.
                    optionsStructure.lockProperty("IsGlobal", "MessageCannotChangeParameterWhenSelected");
                }
            }
            else
            {
                // Determine global state from endpoint's declaration
                string pointNameValue = Parameters.GetValue<string>("EndPoint");
                // Without a caller value, the global flag follows how the end point variable is
                // currently declared.
                bool isGlobal = Helper.isGlobalVariable(Variables, pointNameValue);
                Parameters.AddOrChange("IsGlobal", isGlobal);
                optionsStructure.IsGlobal = isGlobal;
            }

            if (parameters.ContainsKey("CoordsType"))
            {
                Parameters.AddOrChange("CoordsType", Declare.ToCoordinatesType(parameters["CoordsType"]));
                // Parameters keeps the converted enum while optionsStructure keeps the raw text;
                // GenerateParamFold writes the optionsStructure text back out.
                optionsStructure.CoordsType = parameters["CoordsType"];

                // Lock CoordsType parameter when a program is selected
                if (Module.IsProgramSelected)
                {
                    optionsStructure.lockProperty("CoordsType", "MessageCannotChangeParameterWhenSelected");
                }
            }

            if (parameters.ContainsKey("CollDetect"))
            {
                Parameters.AddOrChange("CollDetect", parameters["CollDetect"]);
            }
            else
            {
                // A new instruction starts with "-1", the keep-previous collision detection state.
                Parameters.AddOrChange("CollDetect", CollDetectStateSameAsPrevious);
            }
        }
        #endregion

        #region Display
        protected override void InitializeOnDisplay()
        {
            // A tool value that is not a variable name is replaced by the integer stored in the
            // end point's tool element, when Helper.GetValue can read it. For example, Tool "1"
            // with a point whose tool element holds 4 becomes "4".
            string toolParam = Parameters.GetValue<string>("Tool");
            VariableType toolParamValueType = Helper.GetFieldValueType(Variables, toolParam);

            if (!Helper.Is(toolParamValueType, VariableType.Variable))
            {
                // No error message has to be shown; we just use default values
                // $TOOL of a point is always a constant value; $BASE can be a variable name
                var endpointModel = new PointModel(Parameters.GetValue<string>("EndPoint"));
                int intValue;
                if (Helper.GetValue(endpointModel.toolEltName, Variables, out intValue))
                {
                    toolParam = intValue.ToString();
                    Parameters.AddOrChange("Tool", toolParam);
                    // ParametersOnOpening is updated as well, so CanCloseInlineForm passes the
                    // point's own tool as the old value to the point check rather than the initial
                    // parameter.
                    ParametersOnOpening.AddOrChange("Tool", toolParam);
                }
            }

            string baseParam = Parameters.GetValue<string>("Base");
            VariableType baseParamValueType = Helper.GetFieldValueType(Variables, baseParam);

            // Same replacement for base: only a non-variable base is overwritten from the point's
            // base element, so a base given as a variable name is kept.
            if (!Helper.Is(baseParamValueType, VariableType.Variable))
            {
                // No error message has to be shown; we just use default values
                // $TOOL of a point is always a constant value; $BASE can be a variable name
                var endpointModel = new PointModel(Parameters.GetValue<string>("EndPoint"));
                int intValue;
                if (Helper.GetValue(endpointModel.baseEltName, Variables, out intValue))
                {
                    baseParam = intValue.ToString();
                    Parameters.AddOrChange("Base", baseParam);
                    ParametersOnOpening.AddOrChange("Base", baseParam);
                }
            }

            // The base initialization runs only after Tool and Base have been adjusted.
            base.InitializeOnDisplay();
        }

        protected override void InitializeSoftKeyBar()
        {
            // The soft key bar state depends only on the motion type: shown for CIRC, hidden
            // otherwise.
            ShowSoftKeyBar(Parameters.GetValue<MotionType>("MoveType"));
        }
        #endregion

        #region Fields init
        protected override void InitializeCreateFields()
        {
            // Reading ListMoveType builds the motion type list on first use; TranslateValues is
            // set on each list field after it is created.
            FieldMoveType = InlineFormGenerator.AddListField("FieldMotionType", ListMoveType.GetFieldItems(true), OnMoveTypeFieldChanged);
            FieldMoveType.TranslateValues = true;

            // The help point field is created for every motion type; InitFieldsFromParameters and
            // OnMoveTypeFieldChanged make it visible only for CIRC.
            FieldHelpPointName = InlineFormGenerator.AddTextField("FieldHelpPoint", "", "IlfHelpPointNameLabel", OnHelpPointNameFieldChanged);
            FieldHelpPointName.MaxLength = 128;

            FieldPointName = InlineFormGenerator.AddTextField("FieldEndPoint", "", "IlfEndPointNameLabel", OnPointNameFieldChanged);
            FieldPointName.MaxLength = 128;

            // Toggling Cont calls UpdateVisibleBlendingOption, which shows or hides the blending
            // value and mode fields.
            FieldCont = InlineFormGenerator.AddBoolField("FieldCont", false, OnContFieldChanged);
            FieldCont.Label = "IlfContLabel";

            FieldBase = InlineFormGenerator.AddTextField("FieldBase", "", "IlfBaseIndexLabel", OnBaseIndexFieldChanged);
            FieldBase.MaxLength = 24;

            FieldTool = InlineFormGenerator.AddTextField("FieldTool", "", "IlfToolIndexLabel", OnToolIndexFieldChanged);
            FieldTool.MaxLength = 24;

            FieldExternalTcp = InlineFormGenerator.AddBoolField("FieldExternalTcp", false, OnExternalTcpFieldChanged);
            FieldExternalTcp.Label = "IlfExternalTcpLabel";

            FieldVel = InlineFormGenerator.AddTextField("FieldVel", "", "IlfVelLabel", OnVelFieldChanged);
            FieldVel.MaxLength = 24;

            FieldAcc = InlineFormGenerator.AddTextField("FieldAcc", "", "IlfAccLabel", OnAccFieldChanged);
            FieldAcc.MaxLength = 24;

            FieldApo = InlineFormGenerator.AddTextField("FieldBlend", "", "IlfBlendingValueLabel", OnApoFieldChanged);
            FieldApo.MaxLength = 24;

            FieldApoMode = InlineFormGenerator.AddListField("FieldBlendMode", ListBlendingTypes.GetFieldItems(true), OnApoModeChanged);
            FieldApoMode.Label = "IlfBlendingModeLabel";
            FieldApoMode.TranslateValues = true;

            FieldOriType = InlineFormGenerator.AddListField("FieldOriType", ListOriTypes.GetFieldItems(true), OnOriTypeChanged);
            FieldOriType.Label = "IlfOriTypeLabel";
            FieldOriType.TranslateValues = true;

            FieldCircOriType = InlineFormGenerator.AddListField("FieldCircOriType", ListCircOriTypes.GetFieldItems(true), OnCircOriTypeChanged);
            FieldCircOriType.Label = "IlfCircOriTypeLabel";
            FieldCircOriType.TranslateValues = true;

            // The options button is bound to optionsStructure; when its list closes,
            // OnOptionfieldClose copies the options into Parameters.
            FieldPointWithOptions = InlineFormGenerator.AddParameterListButton("FieldPointWithOptions", null, OnOptionfieldClose, optionsStructure);
            FieldPointWithOptions.MaxLength = 24;

            // The collision detection items come from CDSetsValues: "-1" SameAsBefore, "0"
            // NoDetection, then one entry per configured set.
            FieldCollDetect = InlineFormGenerator.AddListField("Landalia.CurrentCDSetIndex", CDSetsValues, OnCollDetectChanged);
            FieldCollDetect.Label = "IlfColDetectLabel";
            FieldCollDetect.TranslateValues = true;
        }

        /// <summary>
        /// Fields are filled from Parameters after creation. RefreshMoveTypesList runs first so the
        /// list matches the current point type before the motion type value is assigned.
        /// </summary>
        protected override void InitFieldsFromParameters()
        {
            // Constructing lists
            RefreshMoveTypesList();
            MotionType moveTypeValue = Parameters.GetValue<MotionType>("MoveType");
            FieldMoveType.Value = moveTypeValue.ToString();

            // These refreshes can change Parameters: if the stored blending mode, orientation or
            // circle orientation is not among the items offered, it is replaced by the first
            // offered item.
            RefreshListBlendingType();
            RefreshListOriType();
            RefreshListCircOriType();

            FieldPointName.Value = Parameters.GetValue<string>("EndPoint");
            FieldHelpPointName.Value = Parameters.GetValue<string>("HelpPoint");
            // The help point is only meaningful for a circular motion.
            FieldHelpPointName.IsVisible = moveTypeValue == MotionType.TYP_CIRC;
            FieldBase.Value = Parameters.GetValue<string>("Base");
            FieldTool.Value = Parameters.GetValue<string>("Tool");
            FieldVel.Value = Parameters.GetValue<string>("Vel");
            // The velocity unit depends on the motion type, and OnMoveTypeFieldChanged updates it
            // when the type changes.
            FieldVel.Unit = Helper.GetVelocityUnit(moveTypeValue);
            FieldAcc.Value = Parameters.GetValue<string>("Acc");
            FieldAcc.Unit = "%";
            FieldCont.Value = Parameters.GetValue<bool>("Cont");
            FieldApo.Value = Parameters.GetValue<string>("Blend");
            FieldApo.Unit = Helper.GetApoUnit( Declare.ToBlendingMode(FieldApoMode.Value));
            FieldApoMode.Value = Parameters.GetValue<string>("BlendMode");
            FieldPointWithOptions.Value = Parameters.GetValue<string>("PointWithOptions");

            FieldExternalTcp.Value = Parameters.GetValue<bool>("ExternalTcp");
            FieldOriType.Value = Parameters.GetValue<string>("Ori");
            FieldCircOriType.Value = Parameters.GetValue<string>("COri");
            FieldCollDetect.Value = Parameters.GetValue<string>("CollDetect");

            // Visibility is applied last, after Cont, the blending mode and the motion type have
            // their final values.
            UpdateVisibleBlendingOption();
            UpdateVisibleOrientation(moveTypeValue);
        }
        #endregion

        #region Close
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, after showing its message:
        /// base, tool, velocity, acceleration, blending (only with Cont), external TCP against
        /// base, then the end point and, for CIRC, the help point. Only when all pass is the base
        /// check consulted.
        /// </summary>
        protected override bool CanCloseInlineForm()
        {
            // The values captured when the form opened, possibly updated by InitializeOnDisplay or
            // TryGetParamsOfPoint, are passed to the point check as the old tool and base.
            string oldTool = ParametersOnOpening.ContainsKey("Tool") ? ParametersOnOpening["Tool"] : null;
            string oldBase = ParametersOnOpening.ContainsKey("Base") ? ParametersOnOpening["Base"] : null;
            MotionType mT = Parameters.GetValue<MotionType>("MoveType");
            string endPointName = Parameters.GetValue<string>("EndPoint");
            string helpPointName = Parameters.GetValue<string>("HelpPoint");
            string toolParam = Parameters.GetValue<string>("Tool");
            string baseParam = Parameters.GetValue<string>("Base");
            bool externalTcp = Parameters.GetValue<bool>("ExternalTcp");
            // The point type to declare comes from the options and is used if a point has to be
            // created.
            PositionType pointType = optionsStructure.getPointTypeToDeclare();

            if (!WopTouchUp.IsValidBaseWithMessage(baseParam))
            {
                return false;
            }

            if (!WopTouchUp.IsValidToolWithMessage(toolParam))
            {
                return false;
            }

            VariableType velocityValueType = Helper.GetFieldValueType(Variables, Parameters.GetValue<string>("Vel"));
            // A value the helper classifies as None, such as text that is neither a number nor a
            // known variable, is rejected before the compatibility check.
            if (Helper.Is(velocityValueType, VariableType.None))
            {
                Messages.ShowMessageBox("SeldeTraName", "MessageVelocityNotValid");
                return false;
            }

            // The check fails when neither rule holds: PTP accepts only an Int-typed value, LIN
            // and CIRC accept Int or Real. For example, a Real-typed velocity is rejected for PTP
            // but accepted for LIN.
            if (!(mT == MotionType.TYP_PTP && Helper.Is(velocityValueType, VariableType.Int))
                && !(mT != MotionType.TYP_PTP && (Helper.Is(velocityValueType, VariableType.Int) || Helper.Is(velocityValueType, VariableType.Real))))
            {
                Messages.ShowMessageBox("SeldeTraName", "MessageVelocityNotCompatible");
                return false;
            }

            VariableType accelerationValueType = Helper.GetFieldValueType(Variables, Parameters.GetValue<string>("Acc"));
            if (Helper.Is(accelerationValueType, VariableType.None))
            {
                Messages.ShowMessageBox("SeldeTraName", "MessageAccelerationNotValid");
                return false;
            }

            // Acceleration follows the same Int-only for PTP, Int-or-Real otherwise rule as
            // velocity.
            if (!(mT == MotionType.TYP_PTP && Helper.Is(accelerationValueType, VariableType.Int))
                && !(mT != MotionType.TYP_PTP && (Helper.Is(accelerationValueType, VariableType.Int) || Helper.Is(accelerationValueType, VariableType.Real))))
            {
                Messages.ShowMessageBox("SeldeTraName", "MessageAccelerationNotCompatible");
                return false;
            }

            // The blending value is validated only when continuous motion is on, since it is
            // otherwise not used for blending.
            if (Parameters.GetValue<bool>("Cont"))
            {
                VariableType blendingValueType = Helper.GetFieldValueType(Variables, Parameters.GetValue<string>("Blend"));
                if (Helper.Is(blendingValueType, VariableType.None))
                {
                    Messages.ShowMessageBox("SeldeTraName", "MessageBlendingNotValid");
                    return false;
                }

                if (!(mT == MotionType.TYP_PTP && Helper.Is(blendingValueType, VariableType.Int))
                    && !(mT != MotionType.TYP_PTP && (Helper.Is(blendingValueType, VariableType.Int) || Helper.Is(blendingValueType, VariableType.Real))))
                {
                    Messages.ShowMessageBox("SeldeTraName", "MessageBlendingNotCompatible");
                    return false;
                }
            }

            // External TCP is refused with base 0. GetBaseNumValue returns -1 for a base it cannot
            // resolve, so an unresolved base does not trigger this check.
            if (externalTcp && GetBaseNumValue(baseParam) == 0)
            {
                Messages.ShowMessageBox("SeldeTraName", "MessageExternalTcpNotCompatible");
                return false;
            }

            // The end point is checked and, depending on the user's answer, changed or created.
            // Cancelling keeps the form open; after a touch-up the point's FDAT values are
            // rewritten with the current tool, base, TCP mode and global flag; any other result
            // continues.
            var checkEndPointResult = WopTouchUp.CheckorChangeorCreatePointWithMessage(PointTargetType.EndPoint, endPointName, pointType, oldTool, oldBase, toolParam, baseParam, externalTcp, optionsStructure.IsGlobal, false);
            switch (checkEndPointResult)
            {
                case CheckFeedback.CancelByUser:
                    return false;
                case CheckFeedback.RetouchedUp:
                    UpdateFDatValues(endPointName, toolParam, baseParam, externalTcp, optionsStructure.IsGlobal);
                    break;
            }

            // Only a circular motion uses the help point, so only then is it checked in the same
            // way.
            if (mT == MotionType.TYP_CIRC)
            {
                var checkHelpPointResult = WopTouchUp.CheckorChangeorCreatePointWithMessage(PointTargetType.HelpPoint, helpPointName, pointType, oldTool, oldBase, toolParam, baseParam, externalTcp, optionsStructure.IsGlobal, false);
                switch (checkHelpPointResult)
                {
                    case CheckFeedback.CancelByUser:
                        return false;
                    case CheckFeedback.RetouchedUp:
                        UpdateFDatValues(helpPointName, toolParam, baseParam, externalTcp, optionsStructure.IsGlobal);
                        break;
                }
            }

            // The base class gets the final say once all local checks pass.
            return base.CanCloseInlineForm();
        }

        /// <summary>
        /// Called when the inline-form is close by the user.
        /// </summary>
        /// <param name="accept">True means "OK", False is "cancel"</param>
        protected override void OnCloseInlineForm(bool accept)
        {
            // Nothing is cached on cancel; on accept the point's TCP mode is written and the
            // values become the defaults for the next new instruction.
            if (accept)
            {
                string endPointName = Parameters.GetValue<string>("EndPoint");
                bool isExternalTcp = Parameters.GetValue<bool>("ExternalTcp");

                // Change TCP state for current endpoint
                UpdateExtTCPState(endPointName, isExternalTcp);

                // Update global cache for retaining last used variables
                GlobalCache.AddOrChange(GLOBALCACHE_ENDPOINTKEY, endPointName);
                GlobalCache.AddOrChange(GLOBALCACHE_HELPPOINTKEY, Parameters.GetValue<string>("HelpPoint"));
                GlobalCache.AddOrChange(GLOBALCACHE_BASENUMKEY, Parameters.GetValue<string>("Base"));
                GlobalCache.AddOrChange(GLOBALCACHE_TOOLNUMKEY, Parameters.GetValue<string>("Tool"));
                GlobalCache.AddOrChange(GLOBALCACHE_EXTTCPKEY, isExternalTcp);
            }

            // The lists are cleared after the base call so that the lazy properties and Refresh
            // methods rebuild them on the next opening; cdSets and listCoordinatedType are not
            // cleared here.
            base.OnCloseInlineForm(accept);

            // Reset ListPointType for the next use
            listPointType = null;
            listMoveType = null;
            listBlendingTypes = null;
            listOriTypes = null;
            listCircOriTypes = null;
        }

        /// <summary>
        /// Writes "#TCP" or "#BASE" into the point's interpolation mode element. Nothing is written
        /// for an empty name or an undeclared element.
        /// </summary>
        private void UpdateExtTCPState(string endPointName, bool isExternal)
        {
            if (!string.IsNullOrEmpty(endPointName))
            {
                // Toggle between #BASE and #TCP
                var endPointModel = new PointModel(endPointName);
                if (Variables.IsVariableDeclared(endPointModel.ipoModeEltName))
                {
                    Variables.SetVariable(endPointModel.ipoModeEltName, isExternal ? "#TCP" : "#BASE");
                }
            }
        }

        private void ShowSoftKeyBar(MotionType moveType)
        {
            if (moveType == MotionType.TYP_CIRC)
            {
                WopTouchUp.ShowSoftKeyBar(true);
            }
            else
            {
                WopTouchUp.ShowSoftKeyBar(false);
            }
        }
        #endregion

        #region On* Event Handlers
        /// <summary>
        /// Copies the edited options back into Parameters; CoordsType is held as text in
        /// optionsStructure and converted to the enum here.
        /// </summary>
        private void OnOptionfieldClose()
        {
            Parameters["CoordsType"] = Declare.ToCoordinatesType(optionsStructure.CoordsType);
            Parameters["WithExtAxis"] = optionsStructure.WithExtAxis;
            Parameters["WithStatusTurn"] = optionsStructure.WithStatusTurn;
            Parameters["IsGlobal"] = optionsStructure.IsGlobal;
        }

        /// <summary>
        /// GetSelectableMotionType must run first: it writes the validated MoveType into
        /// Parameters, which RefreshListBlendingType then reads to decide which blending modes
        /// remain offered.
        /// </summary>
        private void OnMoveTypeFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            MotionType selectedmotionType = GetSelectableMotionType(newValue);

            RefreshListBlendingType();

            // Switching from PTP to LIN or CIRC converts the velocity with GetVelCpFromVelPtp and
            // formats it with the invariant culture, so the decimal separator is always a period.
            // The coordinates type is locked with the message MessageNoArticularInCPMotion. A LIN
            // to CIRC switch changes neither.
            if ((selectedmotionType == MotionType.TYP_LIN || selectedmotionType == MotionType.TYP_CIRC) && Declare.ToMotionType(oldValue) == MotionType.TYP_PTP)
            {
                string vel = WopTouchUp.GetVelCpFromVelPtp(Parameters.GetValue<string>("Vel")).ToString(CultureInfo.InvariantCulture);
                Parameters.AddOrChange("Vel", vel);
                FieldVel.Value = vel;
                optionsStructure.lockProperty("CoordsType", "MessageNoArticularInCPMotion");
            }

            // Switching back to PTP converts the velocity the other way. The coordinates type is
            // unlocked unless a program is selected, in which case it stays locked with the
            // selected-program message.
            if (selectedmotionType == MotionType.TYP_PTP && Declare.ToMotionType(oldValue) != MotionType.TYP_PTP)
            {
                string vel = WopTouchUp.GetVelPtpFromVelCp(Parameters.GetValue<string>("Vel")).ToString(CultureInfo.InvariantCulture);
                Parameters.AddOrChange("Vel", vel);
                FieldVel.Value = vel;
                if (Module.IsProgramSelected)
                {
                    optionsStructure.lockProperty("CoordsType", "MessageCannotChangeParameterWhenSelected");
                }
                else
                {
                    optionsStructure.unlockProperty("CoordsType");
                }
            }

            FieldVel.Unit = Helper.GetVelocityUnit(selectedmotionType);
            FieldHelpPointName.IsVisible = selectedmotionType == MotionType.TYP_CIRC;
            UpdateVisibleOrientation(selectedmotionType);
            ShowSoftKeyBar(selectedmotionType);

            // The options button list is updated from optionsStructure so the lock state changed
            // above is shown, and then the form is redrawn.
            FieldPointWithOptions.ParameterList.UpdateFrom(optionsStructure);
            InlineFormGenerator.RefreshInlineForm();
            InlineFormGenerator.RefreshVisibleParameterList();
        }

        private void OnBaseIndexFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            // Base and tool edits are stored as typed; they are only validated in
            // CanCloseInlineForm.
            Parameters.AddOrChange("Base", newValue);
        }

        private void OnToolIndexFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            Parameters.AddOrChange("Tool", newValue);
        }

        private void OnPointNameFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            // While TryGetParamsOfPoint is running, the event is ignored. Otherwise the new name
            // is always stored, but the point's base, tool, TCP mode and global flag are loaded
            // only when Helper.IsPointNameValid accepts the name.
            if (!pointNameRefreshing)
            {
                Parameters.AddOrChange("EndPoint", newValue);
                if (Helper.IsPointNameValid(newValue))
                {
                    pointNameRefreshing = true;
                    TryGetParamsOfPoint(new PointModel(newValue));
                    pointNameRefreshing = false;
                }
            }   
        }

        private void OnHelpPointNameFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            Parameters.AddOrChange("HelpPoint", newValue);
        }

        private void OnVelFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            Parameters.AddOrChange("Vel", newValue);
        }

        private void OnAccFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            Parameters.AddOrChange("Acc", newValue);
        }

        private void OnContFieldChanged(ChildBase field, bool oldValue, bool newValue)
        {
            Parameters.AddOrChange("Cont", newValue);
            // Turning Cont on or off shows or hides the blending fields.
            UpdateVisibleBlendingOption();
        }

        private void OnApoFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            Parameters.AddOrChange("Blend", newValue);
        }

        private void OnApoModeChanged(ChildBase field, string oldValue, string newValue)
        {
            // The blending value's unit follows the selected mode, so it is recomputed and the
            // form redrawn.
            BlendingMode selectedBlendingMode = Declare.ToBlendingMode(newValue);
            Parameters.AddOrChange("BlendMode", selectedBlendingMode);
            FieldApo.Unit = Helper.GetApoUnit(selectedBlendingMode);
            InlineFormGenerator.RefreshInlineForm();
        }

        private void OnExternalTcpFieldChanged(ChildBase field, bool oldValue, bool newValue)
        {
            Parameters.AddOrChange("ExternalTcp", newValue);
        }

        private void OnOriTypeChanged(ChildBase field, string oldValue, string newValue)
        {
            OriType selectedOriType = Declare.ToOriType(newValue);
            Parameters.AddOrChange("Ori", selectedOriType);
        }

        private void OnCircOriTypeChanged(ChildBase field, string oldValue, string newValue)
        {
            CircType selectedCircType = Declare.ToCircType(newValue);
            Parameters.AddOrChange("COri", selectedCircType);
        }

        private void OnCollDetectChanged(ChildBase field, string oldValue, string newValue)
        {
            Parameters.AddOrChange("CollDetect", newValue);
        }
        #endregion

        #region Fold
        protected override string GenerateFoldComment()
        {
            // The fold text is assembled in order: the move type's list comment followed by "!",
            // the help point (CIRC only), the end point, CONT if set, velocity with unit, tool,
            // base, extTCP if set, and the collision detection state.
            MotionType mT = Parameters.GetValue<MotionType>("MoveType");

            StringBuilder comment = new StringBuilder();
            comment.AppendFormat(" {0}!", ListMoveType.Comment(mT.ToString()));

            if (mT == MotionType.TYP_CIRC)
            {
                comment.AppendFormat(" {0}", Parameters.GetValue<string>("HelpPoint"));
            }

            comment.AppendFormat(" {0}", Parameters.GetValue<string>("EndPoint"));

            bool continuous = Parameters.GetValue<bool>("Cont");
            if (continuous)
            {
                comment.Append(" CONT");
            }

            comment.AppendFormat(" Vel={0}{1}", Parameters.GetValue<string>("Vel"), Helper.GetVelocityUnit(mT));
            comment.AppendFormat(" {0}", getToolFoldText());
            comment.AppendFormat(" {0}", getBaseFoldText());

            bool isExternalTCP = Parameters.GetValue<bool>("ExternalTcp");
            if (isExternalTCP)
            {
                comment.Append(" extTCP");
            }

            string cdSetIndex = Parameters.GetValue<string>("CollDetect");
            // Empty and "-1" add nothing; "0" adds NoColDetect; any other index n adds
            // ColDetect[n].
            if (!string.IsNullOrEmpty(cdSetIndex) && !string.Equals(cdSetIndex, CollDetectStateSameAsPrevious))
            {
                // 0 is for NoDetection
                if (string.Equals(cdSetIndex, "0"))
                {
                    comment.Append(" NoColDetect");
                }
                else
                {
                    comment.Append(" ColDetect[").Append(cdSetIndex).Append("]");
                }
            }

            string expandedComment = comment.ToString();

            return expandedComment;
        }

        protected override InlineFormParameters GenerateParamFold()
        {
            // These keys are what InitializeAllParameters and ReadParamForTouchUp read back.
            // MoveType, Base, Tool, IsGlobal, CoordsType, WithStatusTurn and WithExtAxis are
            // always written, since ReadParamForTouchUp returns false without any of them.
            InlineFormParameters paramsTable = new InlineFormParameters();
            paramsTable.Add("IlfProvider", ProviderName);

            MotionType mT = Parameters.GetValue<MotionType>("MoveType");
            paramsTable.Add("MoveType", mT.ToString());
            paramsTable.Add("EndPoint", Parameters.GetValue<string>("EndPoint"));
            paramsTable.Add("Tool", Parameters.GetValue<string>("Tool"));
            paramsTable.Add("Base", Parameters.GetValue<string>("Base"));
            paramsTable.Add("Vel", Parameters.GetValue<string>("Vel"));
            paramsTable.Add("Acc", Parameters.GetValue<string>("Acc"));

            bool continuous = Parameters.GetValue<bool>("Cont");
            // Cont, Blend and BlendMode are written only for continuous motion; on reopening,
            // their absence leaves Cont false and the blending defaults in place.
            if (continuous)
            {
                paramsTable.Add("Cont", continuous.ToString());
                paramsTable.Add("Blend", Parameters.GetValue<string>("Blend"));
                paramsTable.Add("BlendMode", Parameters.GetValue<string>("BlendMode"));
            }

            // Options are taken from optionsStructure rather than Parameters, so CoordsType keeps
            // its raw text form.
            paramsTable.Add("CoordsType", optionsStructure.CoordsType);
            paramsTable.Add("WithExtAxis", optionsStructure.WithExtAxis.ToString());
            paramsTable.Add("WithStatusTurn", optionsStructure.WithStatusTurn.ToString());
            paramsTable.Add("IsGlobal", optionsStructure.IsGlobal.ToString());

            // The help point is saved only for CIRC, so a LIN or PTP instruction reopens with the
            // cached or default help point.
            if (mT == MotionType.TYP_CIRC)
            {
                paramsTable.Add("HelpPoint", Parameters.GetValue<string>("HelpPoint"));
            }

            paramsTable.Add("Ori", Parameters.GetValue<string>("Ori"));
            paramsTable.Add("COri", Parameters.GetValue<string>("COri"));
            string cdSetIndex = Parameters.GetValue<string>("CollDetect");
            // Omitting the keep-previous value lets reopening fall back to "-1" again.
            if (!string.IsNullOrEmpty(cdSetIndex) && cdSetIndex != CollDetectStateSameAsPrevious)
            {
                paramsTable.Add("CollDetect", cdSetIndex);
            }

            return paramsTable;
        }

        protected override StatementList GenerateBody()
        {
            // The parameter-setting call must precede the motion statement so the motion runs with
            // those settings.
            StatementList bodyStatementList = new StatementList();
            bodyStatementList.Add(GenerateSetMotion());
            bodyStatementList.Add(GenerateMotion());

            return bodyStatementList;
        }

        /// <summary>
        /// Generates the call setting the motion parameters.
        /// </summary>
        /// <returns>Code KRL for the set motion </returns>
        private Statement GenerateSetMotion()
        {
            // Argument order is tool, base, velocity, acceleration, blending value and the point
            // data literal. The blending value is passed even when Cont is off.
            object[] setMotionParams = new object[]
            {
                getToolParam(),
                getBaseParam(),
                Parameters.GetValue<string>("Vel"),
                Parameters.GetValue<string>("Acc"),
                Parameters.GetValue<string>("Blend"),
                GeneratePointDataStruc()
            };

            var resultCall = Helper.GenerateCallFree("XpertMotion_SetParams", setMotionParams);
            
            return resultCall;
        }

        /// <summary>
        /// Returns the $Tool parameter value:
        /// it could be a KRL variable directly or the _NO constant.
        /// </summary>
        /// <returns>$Tool parameter value</returns>
        private string getToolParam()
        {
            // A tool given as a variable name is passed directly; otherwise the tool number is
            // read from the end point's FDAT. For example "SYS.P1" gives "SYS.FP1.TOOL_NO", "P[3]"
            // gives "FP[3].TOOL_NO", and a plain name uses the model's tool element name. The dot
            // test comes first, so "A.B[1]" takes the dot branch.
            string toolParam = Parameters.GetValue<string>("Tool");
            var toolParamType = Helper.GetFieldValueType(Variables, toolParam);

            if (!Helper.Is(toolParamType, VariableType.Variable))
            {
                // The name comes from FieldPointName rather than Parameters, so this relies on the
                // field having been created.
                if (FieldPointName.Value.Contains('.'))
                {
                    // it is a system var of robot or a stru from ext
                    return FieldPointName.Value.Insert(FieldPointName.Value.IndexOf(".") + 1, "F") + ".TOOL_NO";
                }
                else if (FieldPointName.Value.Contains('[') && FieldPointName.Value.Contains(']'))
                {
                    StringBuilder sb = new StringBuilder();
                    // it is a array element
                    sb.AppendFormat("F{0}.TOOL_NO", FieldPointName.Value);
                    return sb.ToString();
                }
                else
                {
                    // Endpoint
                    var endpointModel = new PointModel(Parameters.GetValue<string>("EndPoint"));
                    return endpointModel.toolEltName;
                }
            }
            else
            {
                return toolParam;
            }
        }

        /// <summary>
        /// Returns the $Base parameter value:
        /// it could be a KRL variable directly or the _NO constant.
        /// </summary>
        /// <returns>$Base parameter value</returns>
        private string getBaseParam()
        {
            // Mirrors getToolParam for the base: a variable name is passed through, otherwise the
            // FDAT BASE_NO element is derived from the end point name by the same dot, bracket or
            // plain-name rules.
            string baseParam = Parameters.GetValue<string>("Base");
            var baseParamType = Helper.GetFieldValueType(Variables, baseParam);

            if (!Helper.Is(baseParamType, VariableType.Variable))
            {
                if (FieldPointName.Value.Contains('.'))
                {
                    // it is a system var of robot or a struc from ext
                    return FieldPointName.Value.Insert(FieldPointName.Value.IndexOf(".") + 1, "F") + ".BASE_NO";
                }
                else if (FieldPointName.Value.Contains('[') && FieldPointName.Value.Contains(']'))
                {
                    StringBuilder sb = new StringBuilder();
                    // it is a array element
                    sb.AppendFormat("F{0}.BASE_NO", FieldPointName.Value);
                    return sb.ToString();
                }
                else
                {
                    // Endpoint
                    var endpointModel = new PointModel(Parameters.GetValue<string>("EndPoint"));
                    return endpointModel.baseEltName;
                }
            }
            else
            {
                return baseParam;
            }
        }

        /// <summary>
        /// Generates the name of PointDataStruc for use in XpertMotion_SetParams
        /// Or a comment if no structure has be declared
        /// </summary>
        /// <returns>Name of PointDataStruc</returns>
        private string GeneratePointDataStruc()
        {
            // The structure is never declared: its ToKrl text is inserted directly as the last
            // XpertMotion_SetParams argument.
            PointDataStruc pointDataStruc = new PointDataStruc(this, "NoDeclared_WriteInSRC");
            pointDataStruc.BlendingMode = Parameters.GetValue<BlendingMode>("BlendMode");
            pointDataStruc.CircType = Parameters.GetValue<CircType>("COri");
            pointDataStruc.IpoMode = Parameters.GetValue<bool>("ExternalTcp") ? Ipo_Mode.TCP : Ipo_Mode.BASE;
            pointDataStruc.MotionType = Parameters.GetValue<MotionType>("MoveType");
            pointDataStruc.OriType = Parameters.GetValue<OriType>("Ori");
            // CollDetect is stored as text such as "-1" or "2" and read back here as an int.
            pointDataStruc.CollisionMonitoringIndex = Parameters.GetValue<int>("CollDetect");
            string genStruc = pointDataStruc.ToKrl();

            return genStruc;
        }

        /// <summary>
        /// Generates the motion.
        /// </summary>
        /// <returns>Code KRL for the motion </returns>
        private Statement GenerateMotion()
        {
            // The motion target is the point's coordinate variable, named with an X prefix: "P1"
            // becomes "XP1", and "SYS.P1" becomes "SYS.XP1" because the X is inserted after the
            // first dot.
            MotionType mT = Parameters.GetValue<MotionType>("MoveType");
            string endPointName = Parameters.GetValue<string>("EndPoint");
            string helpPointName = Parameters.GetValue<string>("HelpPoint");

            if (endPointName.Contains('.'))
            {
                // it is a system var of robot or a stru from ext
                endPointName = endPointName.Insert(endPointName.IndexOf(".") + 1, "X");
            }
            else
            {
                // simple KRC point = coordinates
                endPointName = "X" + Parameters.GetValue<string>("EndPoint");
            }

            // The help point name is transformed the same way even for PTP and LIN, but only the
            // CIRC case uses it.
            if (helpPointName.Contains('.'))
            {
                // it is a system var of robot or a stru from ext
                helpPointName = helpPointName.Insert(helpPointName.IndexOf(".") + 1, "X");
            }
            else
            {
                // simple KRC point = coordinates
                helpPointName = "X" + Parameters.GetValue<string>("HelpPoint");
            }

            // The motion call is chosen from getPointType, while CanCloseInlineForm uses
            // getPointTypeToDeclare when a point has to be created.
            PositionType positiontype = optionsStructure.getPointType();
            MovementBase result = null;
            ExpressionGeometric endPointExpression = getCallMotion(endPointName, positiontype);

            // Any motion type other than LIN or CIRC produces a PTP statement.
            switch (mT)
            {
                case MotionType.TYP_LIN:
                    result = new Lin { Point = endPointExpression };
                    break;
                case MotionType.TYP_CIRC:
                    ExpressionGeometric helpPointExpression = getCallMotion(helpPointName, positiontype);
                    result = new Circ { HelpPoint = helpPointExpression, Point = endPointExpression };
                    break;
                case MotionType.TYP_PTP:
                default:
                    result = new Ptp { Point = endPointExpression };
                    break;
            }

            // Blending is set only with Cont. CDIS gives C_DIS alone for PTP and C_DIS twice for
            // LIN or CIRC; CVEL gives C_VEL then C_DIS; CORI gives C_ORI then C_DIS. Without Cont,
            // neither blending parameter is assigned.
            if (Parameters.GetValue<bool>("Cont"))
            {
                switch (Parameters.GetValue<BlendingMode>("BlendMode"))
                {
                    case BlendingMode.CDIS:
                        result.BlendingParameterFirst = BlendingParameters.C_DIS;
                        if (mT != MotionType.TYP_PTP)
                        {
                            result.BlendingParameterSecond = BlendingParameters.C_DIS;
                        }
                        break;
                    case BlendingMode.CVEL:
                        result.BlendingParameterFirst = BlendingParameters.C_VEL;
                        result.BlendingParameterSecond = BlendingParameters.C_DIS;
                        break;
                    case BlendingMode.CORI:
                        result.BlendingParameterFirst = BlendingParameters.C_ORI;
                        result.BlendingParameterSecond = BlendingParameters.C_DIS;
                        break;
                }
            }

            return result;
        }

        private ExpressionGeometric getCallMotion(string pointName, PositionType pointType)
        {
            ExpressionGeometricSimpleCall expr = new ExpressionGeometricSimpleCall();
            // The enum names are turned into KRL enum literals by prefixing "#", for example
            // #WITHSTURN or #WITHOUTEXTAXIS.
            StatusTurnType statusTurn = optionsStructure.WithStatusTurn ? StatusTurnType.WITHSTURN : StatusTurnType.WITHOUTSTURN;
            ExternalAxisType extAxis = optionsStructure.WithExtAxis ? ExternalAxisType.WITHEXTAXIS : ExternalAxisType.WITHOUTEXTAXIS;

            // Axis-type points call XpertMotion_AxisMotion with only the external-axis flag,
            // because status and turn apply only to Cartesian targets. For example, a Cartesian
            // point gives XpertMotion_CartMotion(XP1, #WITHSTURN, #WITHEXTAXIS).
            if (pointType == PositionType.TYP_AXIS || pointType == PositionType.TYP_E6AXIS)
            {
                expr.Call = new Call("XpertMotion_AxisMotion", new Id(pointName), new Id("#" + extAxis));
            }
            else
            {
                expr.Call = new Call("XpertMotion_CartMotion", new Id(pointName), new Id("#" + statusTurn), new Id("#" + extAxis));
            }

            ExpressionGeometric result = new ExpressionGeometric(expr);
            return result;
        }

        /// <summary>
        /// Returns the text to be used in the fold for the Tools field
        /// </summary>
        /// <returns>Fold text for Tool</returns>
        private string getToolFoldText()
        {
            // Three formats: "Tool=name" for a variable, "Tool[1]" when WopTouchUp has no name for
            // that tool, and "Tool[1]:name" otherwise.
            string tool = Parameters.GetValue<string>("Tool");
            string toolName = WopTouchUp.GetToolName(tool);
            var toolParamType = Helper.GetFieldValueType(Variables, tool);

            if (Helper.Is(toolParamType, VariableType.Variable))
            {
                return "Tool=" + tool;
            }
            else if (string.IsNullOrWhiteSpace(toolName))
            {
                return "Tool[" + tool + "]";
            }
            else
            {
                return "Tool[" + tool + "]:" + toolName;
            }
        }

        /// <summary>
        /// Returns the text to be used in the fold for the Base field
        /// </summary>
        /// <returns>Fold text for Base</returns>
        private string getBaseFoldText()
        {
            // Same three formats as the tool text, using the base name from WopTouchUp.
            string baseParam = Parameters.GetValue<string>("Base");
            string baseName = WopTouchUp.GetBaseName(baseParam);
            var baseParamType = Helper.GetFieldValueType(Variables, baseParam);

            if (Helper.Is(baseParamType, VariableType.Variable))
            {
                return "Base=" + baseParam;
            }
            else if (string.IsNullOrWhiteSpace(baseName))
            {
                return "Base[" + baseParam + "]";
            }
            else
            {
                return "Base[" + baseParam + "]:" + baseName;
            }
        }
        #endregion

        #region Touch-up
        /// <summary>
        /// Reads touch-up settings from a saved parameter table rather than from the open form. The
        /// out values are given defaults first because any early return must leave them assigned,
        /// so a false result can come with some values already filled, for example motionType set
        /// but baseIndex still "-1".
        /// </summary>
        public override bool ReadParamForTouchUp(InlineFormParameters parameters, out MotionType motionType, out string baseIndex, out string toolIndex, out PositionType pointType, out bool isExternalTcp, out bool isGlobal)
        {
            // Initialize mandatory OUT params with default values
            motionType = MotionType.TYP_PTP;
            baseIndex = "-1";
            toolIndex = "-1";
            isGlobal = false;
            isExternalTcp = false;
            pointType = PositionType.TYP_E6POS;

            bool success;
            try
            {
                if (parameters.ContainsKey("MoveType"))
                {
                    motionType = Declare.ToMotionType(parameters["MoveType"]);
                }
                else
                {
                    return false;
                }

                if (parameters.ContainsKey("Base"))
                {
                    baseIndex = parameters["Base"];
                }
                else
                {
                    return false;
                }

                if (parameters.ContainsKey("Tool"))
                {
                    toolIndex = parameters["Tool"];
                }
                else
                {
                    return false;
                }

                if (parameters.ContainsKey("IsGlobal"))
                {
                    isGlobal = bool.Parse(parameters["IsGlobal"]);
                }
                else
                {
                    return false;
                }

                // The end point text is resolved through Helper.RealParamTable before use.
                var endPointName = Helper.RealParamTable(Variables, parameters["EndPoint"]);

                // Helper.RealParamTable signals an unresolvable end point by returning one of its
                // two marker strings, so the comparison must match them character for character.
                if (endPointName == "ErreurParam!" || endPointName == "ErreurVar!")
                {
                    Messages.ShowMessageBox("SeldeTraName", "MessageErrorPointName", MessageBoxButtons.OK, MessageBoxSymbols.Warning, Parameters.GetValue<string>("EndPoint"));
                    return false;
                }

                // Only the part before the first dot is kept: "A.B" becomes "A".
                if (endPointName.Contains('.'))
                {
                    endPointName = endPointName.Substring(0, endPointName.IndexOf('.'));
                }

                PointModel endPointModel = new PointModel(endPointName);
                // Unlike ReadParamForModePos, there is no fallback here: the point's interpolation
                // mode element must be declared, otherwise the method returns false.
                if (!string.IsNullOrEmpty(endPointModel.name) && Variables.IsVariableDeclared(endPointModel.ipoModeEltName))
                {
                    var isExternalTcpString = Variables.GetVariable<string>(endPointModel.ipoModeEltName);
                    isExternalTcp = string.Equals(isExternalTcpString, "#TCP", StringComparison.InvariantCultureIgnoreCase);
                }
                else
                {
                    return false;
                }

                // A temporary OptionsStructure is used only to compute the point type from the
                // saved options, leaving the form's own optionsStructure untouched.
                OptionsStructure optionsStruct = new OptionsStructure(this) ;

                if (parameters.ContainsKey("CoordsType"))
                {
                    optionsStruct.CoordsType = parameters["CoordsType"];
                }
                else
                {
                    return false;
                }
                if (parameters.ContainsKey("WithStatusTurn"))
                {
                    optionsStruct.WithStatusTurn = bool.Parse(parameters["WithStatusTurn"]);
                }
                else
                {
                    return false;
                }
                if (parameters.ContainsKey("WithExtAxis"))
                {
                    optionsStruct.WithExtAxis = bool.Parse(parameters["WithExtAxis"]);
                }
                else
                {
                    return false;
                }

                pointType = optionsStruct.getPointTypeToDeclare();
                success = true;
            }
            catch (Exception ex)
            {
                // Any exception, such as bool.Parse rejecting a saved flag, is traced and reported
                // as failure with the out values as far as they were filled.
                trace.WriteException(ex, true);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Same checks as ReadParamForTouchUp, but the values come from this form's own Parameters,
        /// already typed, so no parsing is needed.
        /// </summary>
        public override bool ReadParamForModePos(out MotionType motionType, out string baseIndex, out string toolIndex, out PositionType pointType, out bool isExternalTcp, out bool isGlobal)
        {
            // Initialize mandatory OUT params with default values
            motionType = MotionType.TYP_PTP;
            baseIndex = "-1";
            toolIndex = "-1";
            isGlobal = false;
            isExternalTcp = false;
            pointType = PositionType.TYP_E6POS;

            bool success;
            try
            {
                if (Parameters.ContainsKey("MoveType"))
                {
                    motionType = Parameters.GetValue<MotionType>("MoveType");
                }
                else
                {
                    return false;
                }

                if (Parameters.ContainsKey("Base"))
                {
                    baseIndex = Parameters.GetValue<string>("Base");
                }
                else
                {
                    return false;
                }

                if (Parameters.ContainsKey("Tool"))
                {
                    toolIndex = Parameters.GetValue<string>("Tool");
                }
                else
                {
                    return false;
                }

                if (Parameters.ContainsKey("IsGlobal"))
                {
                    isGlobal = Parameters.GetValue<bool>("IsGlobal");
                }
                else
                {
                    return false;
                }

                var endPointName = Parameters.GetValue<string>("EndPoint");
                PointModel endPointModel = new PointModel(endPointName);

                if (!string.IsNullOrEmpty(endPointModel.name) && Variables.IsVariableDeclared(endPointModel.ipoModeEltName))
                {
                    string isExternalTcpString = Variables.GetVariable<string>(endPointModel.ipoModeEltName);
                    isExternalTcp = string.Equals(isExternalTcpString, "#TCP", StringComparison.InvariantCultureIgnoreCase);
                }
                else if (Parameters.ContainsKey("ExternalTcp"))
                {
                    isExternalTcp = Parameters.GetValue<bool>("ExternalTcp");
                }
                else
                {
                    return false;
                }

                OptionsStructure optionsStruct = new OptionsStructure(this);

                if (Parameters.ContainsKey("CoordsType"))
                {
                    optionsStruct.CoordsType = Parameters.GetValue<string>("CoordsType");
                }
                else
                {
                    return false;
                }

                if (Parameters.ContainsKey("WithStatusTurn"))
                {
                    optionsStruct.WithStatusTurn = Parameters.GetValue<bool>("WithStatusTurn");
                }
                else
                {
                    return false;
                }

                if (Parameters.ContainsKey("WithExtAxis"))
                {
                    optionsStruct.WithExtAxis = Parameters.GetValue<bool>("WithExtAxis");
                }
                else
                {
                    return false;
                }

                // The point type is derived from the coordinates type, status-and-turn and
                // external-axis options held in the temporary structure.
                pointType = optionsStruct.getPointTypeToDeclare();
                success = true;
            }
            catch (Exception ex)
            {
                trace.WriteException(ex, true);
                success = false;
            }

            return success;
        }
        #endregion

        #region Type list

        private ListElement<string, string, string> ListMoveType
        {
            get
            {
                // Built lazily and cleared in OnCloseInlineForm; each entry is added with the enum
                // name twice and a short label, and RefreshMoveTypesList sets the visibility of
                // each entry.
                if (listMoveType == null)
                {
                    listMoveType = new ListElement<string, string, string>();
                    string ptp = MotionType.TYP_PTP.ToString();
                    string lin = MotionType.TYP_LIN.ToString();
                    string circ = MotionType.TYP_CIRC.ToString();

                    listMoveType.Add(ptp, ptp, "PTP");
                    listMoveType.Add(lin, lin, "LIN");
                    listMoveType.Add(circ, circ, "CIRC");
                }

                return listMoveType;
            }
        }

        private ListElement<string, string, string> ListPointType
        {
            get
            {
                // Built lazily with the five position types and cleared in OnCloseInlineForm.
                if (listPointType == null)
                {
                    listPointType = new ListElement<string, string, string>();
                    string frame = PositionType.TYP_FRAME.ToString();
                    string pos = PositionType.TYP_POS.ToString();
                    string e6pos = PositionType.TYP_E6POS.ToString();
                    string axis = PositionType.TYP_AXIS.ToString();
                    string e6axis = PositionType.TYP_E6AXIS.ToString();
                    listPointType.Add(frame, frame, "FRAME");
                    listPointType.Add(pos, pos, "POS");
                    listPointType.Add(e6pos, e6pos, "E6POS");
                    listPointType.Add(axis, axis, "AXIS");
                    listPointType.Add(e6axis, e6axis, "E6AXIS");
                }

                return listPointType;
            }
        }

        private ListElement<string, string, string> ListCoordinatedType
        {
            get
            {
                // Built lazily with the two coordinate types; it is not cleared on close.
                if (listCoordinatedType == null)
                {
                    listCoordinatedType = new ListElement<string, string, string>();
                    string cartesian = CoordinatesType.Cartesian.ToString();
                    string articular = CoordinatesType.Articular.ToString();
                    listCoordinatedType.Add(cartesian, cartesian, "Cartesian");
                    listCoordinatedType.Add(articular, articular, "Articular");
                }

                return listCoordinatedType;
            }
        }

        private ListElement<string, string, string> ListBlendingTypes
        {
            get
            {
                // Reached first from InitializeCreateFields, so this construction is normally the
                // one that RefreshListBlendingType later finds already present.
                if (listBlendingTypes == null)
                {
                    listBlendingTypes = new ListElement<string, string, string>();
                    string cdis = BlendingMode.CDIS.ToString();
                    string cvel = BlendingMode.CVEL.ToString();
                    string cori = BlendingMode.CORI.ToString();
                    listBlendingTypes.Add(cdis, cdis, "CDIS");
                    listBlendingTypes.Add(cvel, cvel, "CVEL");
                    listBlendingTypes.Add(cori, cori, "CORI");
                }

                return listBlendingTypes;
            }
        }

        /// <summary>
        /// Initializes, if needed, <see cref="listOriTypes"/>.
        /// </summary>
        private ListElement<string, string, string> ListOriTypes
        {
            get
            {
                // One entry per OriType enum name, with the second value prefixed "OriType_"; none
                // is hidden by this class.
                if (listOriTypes == null)
                {
                    listOriTypes = new ListElement<string, string, string>();
                    foreach (string oriType in Enum.GetNames(typeof(OriType)))
                    {
                        listOriTypes.Add(oriType, "OriType_" + oriType, oriType);
                    }
                }

                return listOriTypes;
            }
        }

        /// <summary>
        /// Initializes, if needed, <see cref="listCircOriTypes"/>.
        /// </summary>
        private ListElement<string, string, string> ListCircOriTypes
        {
            get
            {
                // One entry per CircType enum name, with the second value prefixed "CircType_".
                if (listCircOriTypes == null)
                {
                    listCircOriTypes = new ListElement<string, string, string>();
                    foreach (string circType in Enum.GetNames(typeof(CircType)))
                    {
                        listCircOriTypes.Add(circType, "CircType_" + circType, circType);
                    }
                }

                return listCircOriTypes;
            }
        }

        /// <summary>
        /// Gets the collision detection sets values.
        /// </summary>
        /// <returns>
        /// A <see cref="Dictionary{TKey, TValue}" />.
        /// </returns>
        public Dictionary<string, string> CDSetsValues
        {
            get
            {
                // Built once per instance, because cdSets is not cleared on close. Keys "-1" and
                // "0" come first; then key i is paired with display name i for i from 1 up to the
                // count minus one, so the name at index 0 gets no entry. For example, four names
                // give keys "-1", "0", "1", "2" and "3".
                if (cdSets == null)
                {
                    cdSets = new Dictionary<string, string>();
                    cdSets.Add(CollDetectStateSameAsPrevious, "SameAsBefore");
                    cdSets.Add("0", "NoDetection");

                    var setNames = new CollisionDetectHelper(Variables).GetCDSetDisplayNames().ToList();

                    for (int i = 1; i < setNames.Count; i++)
                    {
                        cdSets.Add(i.ToString(CultureInfo.InvariantCulture), setNames[i]);
                    }
                }

                return cdSets;
            }
        }
        #endregion

        #region Visible field update
        private void UpdateVisibleBlendingOption()
        {
            // Cont shows the blending value for every motion type, but the blending mode only for
            // LIN and CIRC. For example, PTP with Cont shows the value alone, and LIN without Cont
            // shows neither.
            bool cont = Parameters.GetValue<bool>("Cont");
            MotionType mT = Parameters.GetValue<MotionType>("MoveType");

            FieldApo.IsVisible = cont;
            FieldApoMode.IsVisible = cont && (mT != MotionType.TYP_PTP);
        }

        /// <summary>
        /// Updates <see cref="FieldOriType"/> and <see cref="FieldCircOriType"/> depending of the motion type.
        /// </summary>
        /// <param name="moveType">Type of the move: PTP, LIN or CIRC.</param>
        private void UpdateVisibleOrientation(MotionType moveType)
        {
            // Orientation type applies to LIN and CIRC; circle orientation applies to CIRC only;
            // PTP shows neither.
            FieldOriType.IsVisible = (moveType == MotionType.TYP_LIN || moveType == MotionType.TYP_CIRC);
            FieldCircOriType.IsVisible = (moveType == MotionType.TYP_CIRC);
        }
        #endregion

        #region Points management

        private MotionType GetSelectableMotionType(string selectedMotionType)
        {
            // The list is refreshed so that visibility matches the current point type. A null
            // value, or one not among the items returned, is replaced by the first item, for
            // example LIN requested while an axis point type hides it.
            RefreshMoveTypesList();
            Dictionary<string, string> values = listMoveType.GetFieldItems(true);

            if (selectedMotionType == null || !values.ContainsKey(selectedMotionType))
            {
                selectedMotionType = values.First().Key;
            }

            // The chosen type is written both to Parameters and, once it exists, to the field, so
            // a replaced selection is what the user sees.
            Parameters.AddOrChange("MoveType", Declare.ToMotionType(selectedMotionType));
            if (FieldMoveType != null)
            {
                FieldMoveType.Value = selectedMotionType;
            }

            return Declare.ToMotionType(selectedMotionType);
        }

        private void RefreshMoveTypesList()
        {
            // LIN and CIRC are offered only for Cartesian point types; with AXIS or E6AXIS, only
            // PTP stays visible.
            PositionType pointType = optionsStructure.getPointType();

            if (listMoveType == null)
            {
                listMoveType = new ListElement<string, string, string>();
                listMoveType.Add(MotionType.TYP_PTP.ToString(), MotionType.TYP_PTP.ToString(), "PTP");
                listMoveType.Add(MotionType.TYP_LIN.ToString(), MotionType.TYP_LIN.ToString(), "LIN");
                listMoveType.Add(MotionType.TYP_CIRC.ToString(), MotionType.TYP_CIRC.ToString(), "CIRC");
            }

            listMoveType[MotionType.TYP_PTP.ToString()].IsVisible = true;
            listMoveType[MotionType.TYP_LIN.ToString()].IsVisible = pointType != PositionType.TYP_AXIS && pointType != PositionType.TYP_E6AXIS;
            listMoveType[MotionType.TYP_CIRC.ToString()].IsVisible = pointType != PositionType.TYP_AXIS && pointType != PositionType.TYP_E6AXIS;
            
            // The field is null when this runs before InitializeCreateFields, and then only the
            // list is updated.
            if (FieldMoveType != null)
            {
                Dictionary<string, string> values = listMoveType.GetFieldItems(true);
                FieldMoveType.UpdateItems(values);
            }
        }

        private void RefreshListBlendingType()
        {
            MotionType mT = Parameters.GetValue<MotionType>("MoveType");
            string cdis = BlendingMode.CDIS.ToString();
            string cori = BlendingMode.CORI.ToString();
            string cvel = BlendingMode.CVEL.ToString();

            if (listBlendingTypes == null)
            {
                listBlendingTypes = new ListElement<string, string, string>();
                listBlendingTypes.Add(cdis, cdis, "CDIS");
                listBlendingTypes.Add(cori, cori, "CVEL");
                listBlendingTypes.Add(cvel, cvel, "CORI");
            }

            // CDIS is always offered, CVEL for any motion other than PTP, and CORI for LIN and
            // CIRC.
            listBlendingTypes[cdis].IsVisible = true;
            listBlendingTypes[cvel].IsVisible = mT != MotionType.TYP_PTP;
            listBlendingTypes[cori].IsVisible = mT == MotionType.TYP_LIN || mT == MotionType.TYP_CIRC;

            if (FieldApoMode != null)
            {
                // The current mode is kept if it is still among the items; otherwise the first
                // item is selected and written back to Parameters, and the blending fields'
                // visibility is refreshed.
                var oldBlending = Parameters.GetValue<BlendingMode>("BlendMode").ToString();
                var selectableBlending = oldBlending;

                Dictionary<string, string> values = listBlendingTypes.GetFieldItems(true);
                FieldApoMode.UpdateItems(values);

                if (oldBlending != null && !values.ContainsKey(oldBlending))
                {
                    selectableBlending = values.First().Key;
                }

                Parameters.AddOrChange("BlendMode", Declare.ToBlendingMode(selectableBlending));
                FieldApoMode.Value = selectableBlending;

                UpdateVisibleBlendingOption();
            }
        }

        private void RefreshListOriType()
        {
            // All orientation types are added and none is hidden, so the stored value is only
            // replaced when it is not among the items returned.
            if (listOriTypes == null)
            {
                listOriTypes = new ListElement<string, string, string>();
                foreach (string oriName in Enum.GetNames(typeof(OriType)))
                {
                    listOriTypes.Add(oriName, "OriType_" + oriName, oriName);
                }
            }

            if (FieldOriType != null)
            {
                var oldOri = Parameters.GetValue<OriType>("Ori").ToString();
                var selectableOri = oldOri;

                Dictionary<string, string> values = listOriTypes.GetFieldItems(true);
                FieldOriType.UpdateItems(values);

                if (oldOri != null && !values.ContainsKey(oldOri))
                {
                    selectableOri = values.First().Key;
                }

                Parameters.AddOrChange("Ori", Declare.ToOriType(selectableOri));
                FieldOriType.Value = selectableOri;
            }
        }

        private void RefreshListCircOriType()
        {
            // Same keep-or-first rule as orientation, applied to the circle orientation types.
            if (listCircOriTypes == null)
            {
                listCircOriTypes = new ListElement<string, string, string>();
                foreach (string circOriName in Enum.GetNames(typeof(CircType)))
                {
                    listCircOriTypes.Add(circOriName, "CircType_" + circOriName, circOriName);
                }
            }

            if (FieldCircOriType != null)
            {
                var oldCircOri = Parameters.GetValue<CircType>("COri").ToString();
                var selectableCircOri = oldCircOri;

                Dictionary<string, string> values = listCircOriTypes.GetFieldItems(true);
                FieldCircOriType.UpdateItems(values);

                if (oldCircOri != null && !values.ContainsKey(oldCircOri))
                {
                    selectableCircOri = values.First().Key;
                }

                Parameters.AddOrChange("COri", Declare.ToCircType(selectableCircOri));
                FieldCircOriType.Value = selectableCircOri;
            }
        }

        private void TryGetParamsOfPoint(PointModel point)
        {
            // Form refresh is suspended while several fields change, so the form is redrawn once
            // on resume.
            InlineFormGenerator.SuspendRefreshInlineForm();

            try
            {
                // Update $Base
                if (Variables.IsVariableInitialized(point.baseEltName))
                {
                    int baseval = Variables.GetIntVariable(point.baseEltName);
                    ParametersOnOpening.AddOrChange("Base", baseval.ToString());
                    Parameters.AddOrChange("Base", baseval.ToString());
                    FieldBase.Value = baseval.ToString();
                }

                // Update $Tool
                if (Variables.IsVariableInitialized(point.toolEltName))
                {
                    int toolval = Variables.GetIntVariable(point.toolEltName);
                    ParametersOnOpening.AddOrChange("Tool", toolval.ToString());
                    Parameters.AddOrChange("Tool", toolval.ToString());
                    FieldTool.Value = toolval.ToString();
                }

                // Update $Ipo_Mode
                if (Variables.IsVariableInitialized(point.ipoModeEltName))
                {
                    string ipoModeval = Variables.GetVariable<string>(point.ipoModeEltName);
                    // The comparison here is case-sensitive, so only the exact text "#TCP" selects
                    // external TCP.
                    bool isExternalTcp = string.Equals(ipoModeval, "#TCP");
                    Parameters.AddOrChange("ExternalTcp", isExternalTcp);
                    FieldExternalTcp.Value = isExternalTcp;
                }

                // Update "IsGlobal" flag and lock in options
                bool isGlobal = Helper.isGlobalVariable(Variables, point.xName);
                Parameters.AddOrChange("IsGlobal", isGlobal);
                optionsStructure.IsGlobal = isGlobal;
                FieldPointWithOptions.ParameterList.UpdateFrom(optionsStructure);
            }
            catch (Exception ex)
            {
                // A failed lookup is only traced; the values read before it remain applied.
                trace.WriteException(ex, true);
            }

            // Placed after the catch, so refresh is resumed whether or not a lookup threw.
            InlineFormGenerator.ResumeRefreshInlineForm();
        }

        public override bool UpdateFDatValues(string pointName, int newTool, int newBase, Ipo_Mode ipoMode, bool isGlobal)
        {
            string  fDatName;

            // The FDAT variable name gets an F after the first dot for structured names, for
            // example "SYS.P1" becomes "SYS.FP1", and an F prefix otherwise, so "P1" becomes
            // "FP1".
            if (pointName.Contains('.'))
            { // system variable : add F before
                fDatName = pointName.Insert(pointName.IndexOf(".") + 1, "F");
            }
            else
            { // simple point : KRC point = not added.
                fDatName = "F" + pointName; // for other point fdat-name is a string
            }
            // Get the new point descriptor
            newTool = (newTool == -1) ? 0 : newTool;
            newBase = (newBase == -1) ? 0 : newBase;
            FDatStructure newPointDescriptor = new FDatStructure(this, pointName, newTool, newBase, ipoMode);
            string fDatValue = newPointDescriptor.ToKrl();

            // Update of fDat
            if (Variables.IsVariableDeclared(fDatName))
            {
                Variables.SetVariable(fDatName, fDatValue);
            }
            else
            {
                if (isGlobal) { Module.GlobalRedeclare(fDatName, "FDAT", fDatValue); }
                else { Module.Redeclare(fDatName, "FDAT", fDatValue); }
            }

            return true;
        }
        #endregion

        #region Get / Test Base Value
        private int TryGetBaseNumValue(string textValue)
        {
            // Empty text and text Helper.GetValue cannot resolve both throw, with the message
            // taken from the resources; on success the resolved integer is returned.
            if (String.IsNullOrEmpty(textValue))
            {
                throw new Exception(Resources.GetString("MessageBaseVarNameEmpty"));
            }

            int baseval = -1;
            try
            {   // Check the LANDALIA.Variables
                if (!Helper.GetValue(textValue, Variables, out baseval))
                {
                    throw new Exception(Resources.GetString("MessageRegexError", "Base", textValue));
                }

                return baseval;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private int GetBaseNumValue(string textValue)
        {
            // Turns any failure of TryGetBaseNumValue into -1, which CanCloseInlineForm treats as
            // different from base 0.
            try
            {
                return TryGetBaseNumValue(textValue);
            }
            catch
            {
                return -1;
            }
        }

        #endregion
    }
}
