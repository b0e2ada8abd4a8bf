/*
 * Provides an inline form that edits one offset motion, a PTP or LIN move either relative to the
 * current position or to a named Cartesian point, and emits KRL for it. InitializeAllParameters
 * fills the Parameters store from defaults, the fold parameters and the global cache.
 * InitializeCreateFields builds the UI fields, and InitFieldsFromParameters copies the stored
 * values into them. Field-changed handlers write user edits back into Parameters and toggle
 * visibility. CanCloseInlineForm validates, OnCloseInlineForm caches the offset names and
 * redeclares the offset frames, and the Generate* methods rebuild the fold comment, fold
 * parameters and the two-statement body from Parameters.
 */
using BelneVel.Common.Technology;
using TechHandler2 = BelneVel.Common.Technology.TechHandler2;
using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.Common.Technology.Krl;
using BelneVel.CoreUtil;
using BelneVel.Krl;
using BelneVel.SeldeTra.SmartHmi.Common;
using BelneVel.SeldeTra.SmartHmi.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BelneVel.SeldeTra.SmartHmi.InlineForms
{
	/// <summary>
	/// Form for an offset motion. Parameters is the single source of truth: every Generate* method
	/// reads it, never the UI fields directly.
	/// </summary>
	public class OffsetMotion : WopInlineFormBase
	{

		/// <summary>
		/// Chooses between moving relative to the current position and relative to a named point;
		/// this choice drives which other fields are shown.
		/// </summary>
		private InlineFormListField FieldRelativeMode;
		private InlineFormListField FieldMoveType;
		/// <summary>
		/// Holds the reference point name; an empty value means the move is relative to the current
		/// position.
		/// </summary>
		private InlineFormTextField FieldPointName;
		/// <summary>
		/// Picks whether a current-position offset is applied on the base or on the tool frame;
		/// hidden when a point is used.
		/// </summary>
		private InlineFormListField FieldOffsetRef;
		private InlineFormTextField FieldVel;
		private InlineFormTextField FieldAcc;
		private InlineFormBoolField FieldCont;
		private InlineFormTextField FieldApo;
		private InlineFormListField FieldApoMode;
		/// <summary>
		/// The two parameter-list buttons edit the baseOffset and toolOffset frame structures and
		/// their variable names.
		/// </summary>
		private InlineFormParameterListButton FieldBaseOffset;
		private InlineFormParameterListButton FieldToolOffset;
		/// <summary>
		/// Collision detection set index, stored as a string key of CDSetsValues.
		/// </summary>
		private InlineFormListField FieldCollDetect;

		#region Constants
		// Constants Field Keys
		private const string FieldRelativeModeKey = "FieldRelativeMode";
		/// <summary>
		/// UI field keys for the offset-specific fields; the other fields use inline literal keys.
		/// </summary>
		private const string FieldOffsetRefKey = "FieldOffsetRef";
		private const string FieldBaseOffsetKey = "FieldBaseOffset";
		private const string FieldToolOffsetKey = "FieldToolOffset";
		// Constants parameter Keys
		private const string ParamRelativeModeKey = "RelativeMode";
		/// <summary>
		/// Keys into Parameters and into the fold parameters, so a saved fold restores the same
		/// values through InitializeAllParameters.
		/// </summary>
		private const string ParamOffsetRefKey = "OffsetRef";
		private const string ParamBaseOffsetKey = "BaseOffset";
		private const string ParamToolOffsetKey = "ToolOffset";

		/// <summary>
		/// Offset variable names proposed for a new form when the global cache holds no earlier
		/// choice.
		/// </summary>
		private const string DefaultBaseOffsetName = "BO1";
		private const string DefaultToolOffsetName = "TO1";

		/// <summary>
		/// List values for the relative-mode and offset-reference fields; RelativeToPos and
		/// RelativeToPoint are compared against field values in the handlers.
		/// </summary>
		private const string RelativeToPos = "RelativeToPos";
		private const string RelativeToPoint = "RelativeToPoint";
		private const string RelativeToBase = "RelativeToBase";
		private const string RelativeToTool = "RelativeToTool";

		/// <summary>
		/// An empty point name is the marker for a move relative to the current position throughout
		/// the form.
		/// </summary>
		private const string DefaultPointName = "";
		/// <summary>
		/// Collision-detect key meaning keep the previous setting; the fold parameters and fold
		/// comment omit it.
		/// </summary>
		private const string CollDetectStateSameAsPrevious = "-1";

		/// <summary>
		/// regex expression to use to extract point name in Src line move
		/// </summary>
		private const string REGEX_EXTRACT_POINT_FROM_MOTION = @"^(?!\s*;.*)\s*(PTP\s+|SPTP\s+|SPL\s+|LIN\s+|SLIN\s+|CIRC\s+|SCIRC\s+){1}\s*(XpertMotion_CartMotion\(|OffsetMotion_CartMotion\()?\s*X(?<pointName>[A-Za-z_$]{1}[A-Za-z_$0-9]{0,22})([,\s]+X(?<pointName2>[A-Za-z_$]{1}[A-Za-z_$0-9]{0,22}))*";

		/// <summary>
		/// Global cache keys that carry the last accepted base and tool offset names to the next
		/// new form of this kind.
		/// </summary>
		private const string GLOBALCACHE_BASEOFFSETKEY = "Landalia.BaseOffset";
		private const string GLOBALCACHE_TOOLOFFSETKEY = "Landalia.ToolOffset";
		#endregion // Constants

		public override string DisplayName { get { return "OffsetMotion"; } }

		#region private properties
		/// <summary>
		/// Frame structures behind the offset buttons; created in InitializeAllParameters and
		/// redeclared in the module on accept.
		/// </summary>
		private FrameStructure toolOffset;
		private FrameStructure baseOffset;

		/// <summary>
		/// Lazily built option lists backing the list fields; listBlendingTypes is also rebuilt and
		/// filtered by RefreshListBlendingType.
		/// </summary>
		private ListElement<string, string, string> listMoveType;
		private ListElement<string, string, string> listRelativeMode;
		private ListElement<string, string, string> listOffsetRef;
		private ListElement<string, string, string> listBlendingTypes;
        /// <summary>
        /// Cache for CDSetsValues, filled on first access.
        /// </summary>
        private Dictionary<string, string> cdSets;
		#endregion

		#region public properties
		/// <summary>
		/// Move types offered: PTP and LIN only, keyed by the MotionType enum name so
		/// Declare.ToMotionType can parse the field value.
		/// </summary>
		private ListElement<string, string, string> ListMoveType
		{
			get
			{
				if (listMoveType == null)
				{
					listMoveType = new ListElement<string, string, string>();
					listMoveType.Add(MotionType.TYP_PTP.ToString(), MotionType.TYP_PTP.ToString(), "PTP");
					listMoveType.Add(MotionType.TYP_LIN.ToString(), MotionType.TYP_LIN.ToString(), "LIN");
				}
				return listMoveType;
			}
		}

		/// <summary>
		/// Relative-mode choices; the keys are the RelativeToPos and RelativeToPoint constants
		/// tested in OnRelativeModeFieldChanged.
		/// </summary>
		private ListElement<string, string, string> ListRelativeMode
		{
			get
			{
				if (listRelativeMode == null)
				{
					listRelativeMode = new ListElement<string, string, string>();
					listRelativeMode.Add(RelativeToPos, RelativeToPos, "Current position");
					listRelativeMode.Add(RelativeToPoint, RelativeToPoint, "Point");
				}
				return listRelativeMode;
			}
		}

		/// <summary>
		/// Offset reference choices keyed by the RelativeDirection enum name, which
		/// Declare.ToRelativeDirection parses back.
		/// </summary>
		private ListElement<string, string, string> ListOffsetRef
		{
			get
			{
				if (listOffsetRef == null)
				{
					listOffsetRef = new ListElement<string, string, string>();
					listOffsetRef.Add(RelativeDirection.RELFRAME_ON_BASE.ToString(), RelativeToBase, RelativeDirection.RELFRAME_ON_BASE.ToString());
					listOffsetRef.Add(RelativeDirection.RELFRAME_ON_TOOL.ToString(), RelativeToTool, RelativeDirection.RELFRAME_ON_TOOL.ToString());
				}
				return listOffsetRef;
			}
		}

		/// <summary>
		/// All three blending modes; RefreshListBlendingType later hides the ones that do not fit
		/// the move type.
		/// </summary>
		private ListElement<string,string,string> ListBlendingTypes
		{
			get
			{
				if (listBlendingTypes == null)
				{
					listBlendingTypes = new ListElement<string, string, string>();
					listBlendingTypes.Add(BlendingMode.CDIS.ToString(), BlendingMode.CDIS.ToString(), "CDIS");
					listBlendingTypes.Add(BlendingMode.CVEL.ToString(), BlendingMode.CVEL.ToString(), "CVEL");
					listBlendingTypes.Add(BlendingMode.CORI.ToString(), BlendingMode.CORI.ToString(), "CORI");
				}
				return listBlendingTypes;
			}
		}

        /// <summary>
        /// Maps collision-detect keys to display names: "-1" for same as before, "0" for no
        /// detection, then "1" upward from the helper's set names. The loop starts at index 1, so
        /// with four names returned keys "1" to "3" map to names 1 to 3 and name 0 is not used.
        /// </summary>
        public Dictionary<string, string> CDSetsValues {
            get {

                if (cdSets == null) {
                    cdSets = new Dictionary<string, string>();
                    cdSets.Add(CollDetectStateSameAsPrevious, "SameAsBefore");
                    cdSets.Add("0", "NoDetection");

                    // Reads the set names once; later changes to Variables are not seen because
                    // cdSets is cached.
                    var cds = new CollisionDetectHelper(Variables).GetCDSetDisplayNames().ToList();
                    for (int i = 1; i < cds.Count; i++) {
                        cdSets.Add(i.ToString(CultureInfo.InvariantCulture), cds[i]);
                    }
                }

                return cdSets;
            } 
        }
        #endregion

        #region PtpInlineForm
        /// <summary>
        /// Writes defaults first, then overrides each value present in the incoming fold
        /// parameters. Enum and bool values are parsed, so a malformed "Cont" string makes
        /// bool.Parse throw. Velocity, acceleration and blending defaults come from the
        /// controller's DEF_* integer variables.
        /// </summary>
        protected override void InitializeAllParameters(TechHandler2.InlineFormParameters parameters)
		{
			Parameters.AddOrChange("MoveType", MotionType.TYP_PTP);
			Parameters.AddOrChange("EndPoint", DefaultPointName);
			Parameters.AddOrChange("Vel", Variables.GetIntVariable("DEF_VEL_PTP").ToString());
			Parameters.AddOrChange("Acc", Variables.GetIntVariable("DEF_ACC_PTP").ToString());
			Parameters.AddOrChange("Cont", false);
			Parameters.AddOrChange("BlendMode", BlendingMode.CDIS);
			Parameters.AddOrChange("Blend", Variables.GetIntVariable("DEF_APO_CPTP").ToString());
			Parameters.AddOrChange(ParamOffsetRefKey, RelativeDirection.RELFRAME_ON_BASE);

			// Update Field values
			if (parameters.ContainsKey("MoveType"))
			{
				Parameters.AddOrChange("MoveType", Declare.ToMotionType(parameters["MoveType"]));
			}
			if (parameters.ContainsKey("EndPoint"))
			{
				Parameters.AddOrChange("EndPoint", parameters["EndPoint"]);
			}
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
				Parameters.AddOrChange("Cont", bool.Parse(parameters["Cont"]));
			}
			if (parameters.ContainsKey("BlendMode"))
			{
				Parameters.AddOrChange("BlendMode", Declare.ToBlendingMode(parameters["BlendMode"]));
			}
			if (parameters.ContainsKey("Blend"))
			{
				Parameters.AddOrChange("Blend", parameters["Blend"]);
			}
			if (parameters.ContainsKey(ParamOffsetRefKey))
			{
				Parameters.AddOrChange(ParamOffsetRefKey, Declare.ToRelativeDirection(parameters[ParamOffsetRefKey]));
			}

			// A saved base offset name is loaded with its frame values from the variables; for a
			// new form only the name is chosen and the frame is left uninitialized.
			if (parameters.ContainsKey(ParamBaseOffsetKey))
			{
				Parameters.AddOrChange(ParamBaseOffsetKey, parameters[ParamBaseOffsetKey]);
				baseOffset = new SmartHmi.Common.FrameStructure(this, parameters[ParamBaseOffsetKey]);
				baseOffset.InitFromVariablesProvider(Variables);
			}
			else
			{
				// Prefers the last accepted name from the global cache over "BO1", and both go
				// through Helper.GetInitialDisplayName.
				string baseOffsetName =
					GlobalCache.ContainsKey(GLOBALCACHE_BASEOFFSETKEY) ?
					Helper.GetInitialDisplayName(Variables, GlobalCache.GetValue<string>(GLOBALCACHE_BASEOFFSETKEY)) :
					Helper.GetInitialDisplayName(Variables, DefaultBaseOffsetName);
				Parameters.AddOrChange(ParamBaseOffsetKey, baseOffsetName);
				baseOffset = new SmartHmi.Common.FrameStructure(this, baseOffsetName);
			}
			// Same rule as the base offset, applied to the tool offset.
			if (parameters.ContainsKey(ParamToolOffsetKey))
			{
				Parameters.AddOrChange(ParamToolOffsetKey, parameters[ParamToolOffsetKey]);
				toolOffset = new SmartHmi.Common.FrameStructure(this, parameters[ParamToolOffsetKey]);
				toolOffset.InitFromVariablesProvider(Variables);
			}
			else
			{
				string toolOffsetName =
					GlobalCache.ContainsKey(GLOBALCACHE_TOOLOFFSETKEY) ?
					Helper.GetInitialDisplayName(Variables, GlobalCache.GetValue<string>(GLOBALCACHE_TOOLOFFSETKEY)) :
					Helper.GetInitialDisplayName(Variables, DefaultToolOffsetName);
				Parameters.AddOrChange(ParamToolOffsetKey, toolOffsetName);
				toolOffset = new SmartHmi.Common.FrameStructure(this, toolOffsetName);
			}

			// Forms without a saved collision-detect value start at "-1", keep the previous
			// setting.
			if (parameters.ContainsKey("CollDetect"))
			{
				Parameters.AddOrChange("CollDetect", parameters["CollDetect"]);
			}
			else
			{
				Parameters.AddOrChange("CollDetect", CollDetectStateSameAsPrevious);
			}
		}


		/// <summary>
		/// Shows the default soft key bar only.
		/// </summary>
		protected override void InitializeSoftKeyBar()
		{
			SoftKeyBars["Default"].Show();
		}

		/// <summary>
		/// Builds every field with its change handler. The offset buttons wrap the baseOffset and
		/// toolOffset objects built in InitializeAllParameters, so that method has to have run
		/// first.
		/// </summary>
		protected override void InitializeCreateFields()
		{
			FieldMoveType = InlineFormGenerator.AddListField("FieldMotionType", ListMoveType.GetFieldItems(), OnMoveTypeFieldChanged);
			FieldMoveType.TranslateValues = true;
			FieldRelativeMode = InlineFormGenerator.AddListField(FieldRelativeModeKey, ListRelativeMode.GetFieldItems(), OnRelativeModeFieldChanged);
			FieldRelativeMode.Label = "IlfRelativeModeLabel";
			FieldRelativeMode.TranslateValues = true;
			FieldPointName = InlineFormGenerator.AddTextField("FieldEndPoint", DefaultPointName, "IlfRefPointNameLabel", OnPointNameFieldChanged);
			FieldPointName.MaxLength = 128;
			FieldCont = InlineFormGenerator.AddBoolField("FieldCont", false, OnContFieldChanged);
			FieldCont.Label = "IlfContLabel";
			FieldVel = InlineFormGenerator.AddTextField("FieldVel", "", "IlfVelLabel", OnVelFieldChanged);
			FieldVel.MaxLength = 24;
			FieldAcc = InlineFormGenerator.AddTextField("FieldAcc", "", "IlfAccLabel", OnAccFieldChanged);
			FieldAcc.MaxLength = 24;
			FieldOffsetRef = InlineFormGenerator.AddListField(FieldOffsetRefKey, ListOffsetRef.GetFieldItems(), OnOffsetRefFieldChanged);
			FieldOffsetRef.TranslateValues = true;

			// MaxLength 24 limits the offset variable name typed in the button.
			FieldBaseOffset = InlineFormGenerator.AddParameterListButton(FieldBaseOffsetKey, OnBaseOffsetFieldChanged, OnBaseOffsetClose, new GenericStructure[] { baseOffset });
			FieldBaseOffset.Label = Resources.GetString("IlfBaseOffsetLabel");
			FieldBaseOffset.MaxLength = 24;
			// Sets the tab label of the base offset list from the reference point's base, or the
			// previous-motion text when there is none.
			updateBaseOffsetTabLabel();

			FieldToolOffset = InlineFormGenerator.AddParameterListButton(FieldToolOffsetKey, OnToolOffsetFieldChanged, OnToolOffsetClose, new GenericStructure[] { toolOffset });
			FieldToolOffset.Label = Resources.GetString("IlfToolOffsetLabel");
			FieldToolOffset.MaxLength = 24;
			updateToolOffsetTabLabel();

			FieldApo = InlineFormGenerator.AddTextField("FieldBlend", "", "IlfBlendingValueLabel", OnApoFieldChanged);
			FieldApo.MaxLength = 24;
			FieldApoMode = InlineFormGenerator.AddListField("FieldBlendMode", ListBlendingTypes.GetFieldItems(), OnApoModeChanged);
			FieldApoMode.Label = "IlfBlendingModeLabel";
			FieldApoMode.TranslateValues = true;

			// The field key "Landalia.CurrentCDSetIndex" differs from the "CollDetect" parameter
			// key; OnCollDetectChanged maps one to the other.
			FieldCollDetect = InlineFormGenerator.AddListField("Landalia.CurrentCDSetIndex", CDSetsValues, OnCollDetectChanged);
			FieldCollDetect.Label = "IlfColDetectLabel";
			FieldCollDetect.TranslateValues = true;

		}

		/// <summary>
		/// Pushes Parameters into the fields and sets visibility: an empty point hides the point
		/// name and shows only the offset matching OffsetRef; a point hides the offset reference
		/// selector and leaves both offset buttons as created.
		/// </summary>
		protected override void InitFieldsFromParameters()
		{
			/* IlfMotionType */
			MotionType moveType = Parameters.GetValue<MotionType>("MoveType");
			FieldMoveType.Value = moveType.ToString();
			// Filters the blending list for the move type and may reset BlendMode before it is
			// read below.
			RefreshListBlendingType();

			/* IlfPointName && IlfRelativeMode && baseOffset && toolOffset */
			string pointName = Parameters.GetValue<string>("EndPoint");
			FieldPointName.Value = pointName;
			// The relative mode is derived from the point name instead of being stored, so a saved
			// fold with an EndPoint reopens in point mode.
			bool isRelativeToCurrentPos = String.IsNullOrEmpty(FieldPointName.Value);
			if (isRelativeToCurrentPos)
			{
				FieldPointName.IsVisible = false;
				FieldRelativeMode.Value = RelativeToPos;
			}
			else
			{
				FieldPointName.IsVisible = true;
				FieldRelativeMode.Value = RelativeToPoint;
			}

			/* Velocity */
			FieldVel.Value = Parameters.GetValue<string>("Vel");
			FieldVel.Unit = Helper.GetVelocityUnit(moveType); // m/s if Cartesian Motion, % if axial motion
			/* Acceleration */
			FieldAcc.Value = Parameters.GetValue<string>("Acc");
			FieldAcc.Unit = "%"; // Caution: the unit is fixed and cannot be changed (in SRC file, ACC can only be expressed in % )
			/* Continuous */
			FieldCont.Value = Parameters.GetValue<bool>("Cont");
			/* Blending */
			FieldApo.Value = Parameters.GetValue<string>("Blend");
			FieldApo.Unit = Helper.GetApoUnit(Declare.ToBlendingMode(FieldApoMode.Value)); // mm if CDIS, % if CVEL, GRAD if CORI
			FieldApoMode.Value = Parameters.GetValue<string>("BlendMode");

			/* RelativeTo */
			RelativeDirection relDirection = Parameters.GetValue<RelativeDirection>(ParamOffsetRefKey);
			FieldOffsetRef.Value = relDirection.ToString();

			/* BaseOffset && ToolOffset */
			FieldBaseOffset.Value = Parameters.GetValue<string>(ParamBaseOffsetKey);
			FieldToolOffset.Value = Parameters.GetValue<string>(ParamToolOffsetKey);

			if (isRelativeToCurrentPos)
			{
				bool isOffsetOnBase = relDirection == RelativeDirection.RELFRAME_ON_BASE;
				FieldBaseOffset.IsVisible = isOffsetOnBase;
				FieldToolOffset.IsVisible = !isOffsetOnBase;
			}
			else {
				FieldOffsetRef.IsVisible = false;
			}

			// Selects the stored set key, which must be one of the CDSetsValues keys.
			FieldCollDetect.Value = Parameters.GetValue<string>("CollDetect");

			// Runs last so blending visibility reflects the final Cont and MoveType values.
			UpdateVisibleBlendingOption();
		}



		/// <summary>
		/// Validates before closing; each failed check shows a message and returns false so the
		/// form stays open. Undeclared or non-Cartesian points only ask Yes/No, and Yes lets the
		/// check continue.
		/// </summary>
		protected override bool CanCloseInlineForm()
		{
			// Commits any text still being edited so the checks below read current Parameters.
			InlineFormGenerator.UpdatePendingInputs();

			//Check the name of the variable used by this new offset structure
			MotionType moveType = Parameters.GetValue<MotionType>("MoveType");
			// A frame edited without a variable name takes the name typed in the button; an empty
			// name blocks closing.
			if (baseOffset.HasChanged())
			{
				if (String.IsNullOrEmpty(baseOffset.VariableName))
				{
					string newVarName = Parameters.GetValue<string>(ParamBaseOffsetKey);
					if (String.IsNullOrEmpty(newVarName))
					{
						Messages.ShowMessageBox("SeldeTraName", "MessageOffsetBaseVarNameEmpty", TechHandler2.MessageBoxButtons.Ok, TechHandler2.MessageBoxSymbols.Error);
						return false;
					}
					baseOffset.VarName = newVarName;
				}
			}
			if (toolOffset.HasChanged())
			{
				if (String.IsNullOrEmpty(toolOffset.VariableName))
				{
					string newVarName = Parameters.GetValue<string>(ParamToolOffsetKey);
					if (String.IsNullOrEmpty(newVarName))
					{
						Messages.ShowMessageBox("SeldeTraName", "MessageOffsetToolVarNameEmpty", TechHandler2.MessageBoxButtons.Ok, TechHandler2.MessageBoxSymbols.Error);
						return false;
					}
					toolOffset.VarName = newVarName;
				}
			}

			//Check tables
			string endPoint = Parameters.GetValue<string>("EndPoint");
			// An indexed point name is resolved through Helper.RealParamTable, whose two sentinel
			// strings mark a bad index and a bad table; endPoint then holds the resolved name for
			// the later checks.
			if(endPoint.Contains('[')) // The value is a table
			{
				endPoint = Helper.RealParamTable(Variables, endPoint);
				switch (endPoint)
				{
					case "ErreurParam!":
						Messages.ShowMessageBox("SeldeTraName", "MessageErrorIndexTableName", TechHandler2.MessageBoxButtons.Ok, TechHandler2.MessageBoxSymbols.Error);
						return false;
					case "ErreurVar!":
						Messages.ShowMessageBox("SeldeTraName", "MessageUsingFalseTabl", TechHandler2.MessageBoxButtons.Ok, TechHandler2.MessageBoxSymbols.Error);
						return false;
					default:
						string varToCheck;
						// Point variables carry an X prefix, placed after the dot for a structure
						// member: "S.P1" is checked as "S.XP1", plain "P1" as "XP1".
						if (endPoint.Contains('.')) // Structure?
						{
							varToCheck = endPoint.Insert(endPoint.IndexOf(".") + 1, "X");
						}
						else
						{
							varToCheck = "X" + endPoint;
						}

						// A position that reads as an E6POS with no components counts as an unset
						// point.
						if (Variables.GetVariable<string>(varToCheck) == "{E6POS: }")
						{
							Messages.ShowMessageBox("SeldeTraName", "MessageErrorPointName", TechHandler2.MessageBoxButtons.Ok, TechHandler2.MessageBoxSymbols.Error, new object[] { "X" + endPoint});
							return false;
						} 						
						break;
				}
			}
			else if (endPoint.Contains('.')) // Structure without table defined
			{
				string varToCheck = endPoint.Insert(endPoint.IndexOf(".") + 1, "X");
				// For a structure member without an index, the member must be declared and hold a
				// set position.
				VariableType varType = Helper.GetFieldValueType(Variables, varToCheck);
				if (Helper.Is(varType, VariableType.Undeclared))
				{
					Messages.ShowMessageBox("SeldeTraName", "MessageUsingFalseTabl", TechHandler2.MessageBoxButtons.Ok, TechHandler2.MessageBoxSymbols.Error);
					return false;
				}
				if (Variables.GetVariable<string>(varToCheck) == "{E6POS: }")
				{
					Messages.ShowMessageBox("SeldeTraName", "MessageErrorPointName", TechHandler2.MessageBoxButtons.Ok, TechHandler2.MessageBoxSymbols.Error, new object[] { endPoint});
					return false;
				}
			}

			//Check Point's settings
			bool hasEndPoint = !string.IsNullOrEmpty(endPoint);
			// With a reference point, the point's tool, base and interpolation-mode variables must
			// be initialized, since the base and tool tab labels and the generated point data read
			// them.
			if (hasEndPoint)
			{
				// check if Point's Tool exists
				if (string.IsNullOrEmpty(getToolVariable()))
				{
					Messages.ShowMessageBox("SeldeTraName", "MessageToolOfRefPointNotFound", TechHandler2.MessageBoxButtons.Ok, TechHandler2.MessageBoxSymbols.Warning, new object[] { endPoint });
					return false;
				}
				// check if Point's Base exists
				if (string.IsNullOrEmpty(getBaseVariable()))
				{
					Messages.ShowMessageBox("SeldeTraName", "MessageBaseOfRefPointNotFound", TechHandler2.MessageBoxButtons.Ok, TechHandler2.MessageBoxSymbols.Warning, new object[] { endPoint });
					return false;
				}
				// check if Point's IpoMode exists
				if (string.IsNullOrEmpty(getIpoModeVariable()))
				{
					Messages.ShowMessageBox("SeldeTraName", "MessageIpoModeOfRefPointNotFound", TechHandler2.MessageBoxButtons.Ok, TechHandler2.MessageBoxSymbols.Warning, new object[] { endPoint });
					return false;
				}

				PointModel point = new PointModel(endPoint);

				// check if Point is declared in src
				VariableType pointType = point.getKrlState(Variables);
				if (Helper.Is(pointType, VariableType.Undeclared))
				{
					TechHandler2.MessageBoxButtons result = Messages.ShowMessageBox("SeldeTraName", "MessageOffsetMotionPointUndeclared", TechHandler2.MessageBoxButtons.YesNo, TechHandler2.MessageBoxSymbols.Error, new object[] { point.name });
					if (result == TechHandler2.MessageBoxButtons.No)
					{
						return false;
					}
				}

				// check  if point is a Cartesian point
				if (!Helper.IsCartesianPoint(pointType))
				{
					TechHandler2.MessageBoxButtons result = Messages.ShowMessageBox("SeldeTraName", "MessageOffsetMotionPointIsNotCartesian", TechHandler2.MessageBoxButtons.YesNo, TechHandler2.MessageBoxSymbols.Error, new object[] { point.name });
					if (result == TechHandler2.MessageBoxButtons.No)
					{
						return false;
					}
				}
			}

			// Check the Blending Value
			bool isContinuous = Parameters.GetValue<bool>("Cont");
			// Blending is checked only for continuous moves: the value must resolve to a type, PTP
			// accepts only Int, and LIN accepts Int or Real.
			if (isContinuous)
			{
				VariableType blendingType = Helper.GetFieldValueType(Variables, Parameters.GetValue<string>("Blend"));
				if (Helper.Is(blendingType, VariableType.None))
				{
					Messages.ShowMessageBox("SeldeTraName", "MessageBlendingNotValid", TechHandler2.MessageBoxButtons.Ok, TechHandler2.MessageBoxSymbols.Warning);
					return false;
				}

				if ((moveType == MotionType.TYP_PTP && !Helper.Is(blendingType, VariableType.Int)) ||
					(moveType != MotionType.TYP_PTP && (!Helper.Is(blendingType, VariableType.Int) && !Helper.Is(blendingType, VariableType.Real))))
				{
					Messages.ShowMessageBox("SeldeTraName", "MessageBlendingNotCompatible", TechHandler2.MessageBoxButtons.Ok, TechHandler2.MessageBoxSymbols.Warning);
					return false;
				}
			}

			return base.CanCloseInlineForm();
		}

/// <summary>
/// On accept, remembers the offset names for the next new form and redeclares only the frames the
/// motion uses: both with a point, otherwise the one chosen by OffsetRef. The same rule selects the
/// offsets in GenerateParamFold and GenerateFoldComment.
/// </summary>
protected override void OnCloseInlineForm(bool accept)
		{
			if (accept)
			{
				// The point is resolved through RealParamTable so an indexed name counts as a
				// point only if it resolves to a non-empty name.
				string endPoint = Helper.RealParamTable(Variables, Parameters.GetValue<string>("EndPoint"));
				bool hasEndPoint = !string.IsNullOrEmpty(endPoint);
				RelativeDirection relDirection = Parameters.GetValue<RelativeDirection>(ParamOffsetRefKey);

				GlobalCache.AddOrChange(GLOBALCACHE_BASEOFFSETKEY, Parameters.GetValue<string>(ParamBaseOffsetKey));
				GlobalCache.AddOrChange(GLOBALCACHE_TOOLOFFSETKEY, Parameters.GetValue<string>(ParamToolOffsetKey));

				if (hasEndPoint || relDirection == RelativeDirection.RELFRAME_ON_BASE)
				{
					Module.Redeclare(baseOffset);
				}
				if (hasEndPoint || relDirection == RelativeDirection.RELFRAME_ON_TOOL)
				{
					Module.Redeclare(toolOffset);
				}
			}
			base.OnCloseInlineForm(accept);
		}

		#region OnFieldChanged Handler
		/// <summary>
		/// Stores the new direction and shows exactly one of the two offset buttons, then refreshes
		/// the form layout.
		/// </summary>
		private void OnOffsetRefFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			RelativeDirection relDirection = Declare.ToRelativeDirection(newValue);
			Parameters.AddOrChange(ParamOffsetRefKey, relDirection);

			FieldBaseOffset.IsVisible = relDirection == RelativeDirection.RELFRAME_ON_BASE;
			FieldToolOffset.IsVisible = relDirection == RelativeDirection.RELFRAME_ON_TOOL;

			InlineFormGenerator.RefreshInlineForm();
		}

		/// <summary>
		/// Point mode shows the point name and both offsets and hides the offset reference;
		/// current-position mode clears EndPoint and shows only the offset matching OffsetRef.
		/// </summary>
		private void OnRelativeModeFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			bool isWithPoint = newValue == RelativeToPoint;
			FieldPointName.IsVisible = isWithPoint;
			FieldOffsetRef.IsVisible = !isWithPoint;

			if (isWithPoint)
			{
				FieldBaseOffset.IsVisible = true;
				FieldToolOffset.IsVisible = true;

				// An empty point name is filled with the nearest earlier Cartesian point in the
				// program, if one is found; otherwise EndPoint stays empty.
				if (string.IsNullOrEmpty(FieldPointName.Value))
				{
					// try to find the previous cartesian point
					PointModel previousPoint;
					if (tryGetPreviousCartesianPoint(out previousPoint))
					{

						Parameters.AddOrChange("EndPoint", previousPoint.name);
						FieldPointName.Value = previousPoint.name;

					}
				}
				else
				{
					Parameters.AddOrChange("EndPoint", FieldPointName.Value);
				}
			}
			else
			{
				// Removing EndPoint makes the later reads see it as empty, which every generator
				// treats as a current-position move.
				Parameters.Remove("EndPoint");
				bool isOffsetOnBase = Declare.ToRelativeDirection(FieldOffsetRef.Value) == RelativeDirection.RELFRAME_ON_BASE;
				FieldBaseOffset.IsVisible = isOffsetOnBase;
				FieldToolOffset.IsVisible = !isOffsetOnBase;
			}

			// Tab labels depend on the point's tool and base, so they are recomputed after
			// EndPoint changes.
			updateBaseOffsetTabLabel();
			updateToolOffsetTabLabel();

			InlineFormGenerator.RefreshVisibleParameterList();
			InlineFormGenerator.RefreshInlineForm();
		}

		/// <summary>
		/// Stores the new move type, refilters the blending modes and converts the velocity between
		/// the PTP and CP scales so the value keeps its meaning in the new unit.
		/// </summary>
		private void OnMoveTypeFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			MotionType moveType = Declare.ToMotionType(newValue);
			Parameters.AddOrChange("MoveType", moveType);

			RefreshListBlendingType();

			// Modification de la vitesse si on passe de PTP à CP
			if ((moveType == MotionType.TYP_LIN || moveType == MotionType.TYP_CIRC) && Declare.ToMotionType(oldValue) == MotionType.TYP_PTP)
			{
				String newVel = WopTouchUp.GetVelCpFromVelPtp(Parameters.GetValue<string>("Vel")).ToString(CultureInfo.InvariantCulture);
				Parameters.AddOrChange("Vel", newVel);
				FieldVel.Value = newVel;
			}
			// Modification de la vitesse si on passe en PTP
			if (moveType == MotionType.TYP_PTP)
			{
				String newVel = WopTouchUp.GetVelPtpFromVelCp(Parameters.GetValue<string>("Vel")).ToString(CultureInfo.InvariantCulture);
				Parameters.AddOrChange("Vel", newVel);
				FieldVel.Value = newVel;
			}

			FieldVel.Unit = Helper.GetVelocityUnit(moveType); // m/s if Cartesian Motion, % if axial motion
			InlineFormGenerator.RefreshInlineForm();
		}

		/// <summary>
		/// Point name changes also refresh the tab labels, since the tool and base text come from
		/// the point.
		/// </summary>
		private void OnPointNameFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			Parameters.AddOrChange("EndPoint", newValue);
			updateBaseOffsetTabLabel();
			updateToolOffsetTabLabel();
			InlineFormGenerator.RefreshVisibleParameterList();
		}

		private void OnVelFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			Parameters.AddOrChange("Vel", newValue);
		}

		private void OnAccFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			Parameters.AddOrChange("Acc", newValue);
		}

		/// <summary>
		/// Toggling Cont shows or hides the blending fields.
		/// </summary>
		private void OnContFieldChanged(ChildBase field, bool oldValue, bool newValue)
		{
			Parameters.AddOrChange("Cont", newValue);
			UpdateVisibleBlendingOption();
		}

		private void OnApoFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			Parameters.AddOrChange("Blend", newValue);
		}

		/// <summary>
		/// Updates the unit of the blending value to match the chosen mode.
		/// </summary>
		private void OnApoModeChanged(ChildBase field, string oldValue, string newValue)
		{
			BlendingMode blendMode = Declare.ToBlendingMode(newValue);
			Parameters.AddOrChange("BlendMode", blendMode);
			FieldApo.Unit = Helper.GetApoUnit(blendMode); // mm if CDIS, % if CVEL, GRAD if CORI
			InlineFormGenerator.RefreshInlineForm();
		}


		#region BaseOffset

		/// <summary>
		/// Guards against this handler running again while the parameter list is refreshed from
		/// baseOffset.
		/// </summary>
		private bool BaseOffsetrefreshing = false;
		/// <summary>
		/// Renames the base frame to the typed variable; if that variable is already initialized,
		/// its values are loaded into the frame and the list. The name is always stored in
		/// Parameters, initialized or not.
		/// </summary>
		void OnBaseOffsetFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			if (!BaseOffsetrefreshing)
			{
				baseOffset.VarName = newValue;
				if (!String.IsNullOrEmpty(newValue) && Variables.IsVariableInitialized(newValue))
				{
					BaseOffsetrefreshing = true;
					baseOffset.InitFromVariablesProvider(Variables);
					(field as InlineFormParameterListButton).ParameterList.UpdateFrom(baseOffset);
				}
				Parameters.AddOrChange(ParamBaseOffsetKey, newValue);
				BaseOffsetrefreshing = false;
			}
		}

		void OnBaseOffsetClose()
		{

		}

		#endregion // BaseOffset


		#region ToolOffset

		/// <summary>
		/// Guards against this handler running again while the parameter list is refreshed from
		/// toolOffset.
		/// </summary>
		private bool ToolOffsetRefreshing = false;
		/// <summary>
		/// Mirrors OnBaseOffsetFieldChanged for the tool frame.
		/// </summary>
		void OnToolOffsetFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			if (!ToolOffsetRefreshing)
			{
				toolOffset.VarName = newValue;
				if (!String.IsNullOrEmpty(newValue) && Variables.IsVariableInitialized(newValue))
				{
					ToolOffsetRefreshing = true;
					toolOffset.InitFromVariablesProvider(Variables);
					(field as InlineFormParameterListButton).ParameterList.UpdateFrom(toolOffset);
				}
				Parameters.AddOrChange(ParamToolOffsetKey, newValue);
				ToolOffsetRefreshing = false;
			}
		}

		void OnToolOffsetClose()
		{

		}

		#endregion // toolOffset

		#region CollDetect
		/// <summary>
		/// Stores the chosen set key as a string; "-1" and "0" are the special keys from
		/// CDSetsValues.
		/// </summary>
		private void OnCollDetectChanged(ChildBase field, string oldValue, string newValue)
		{
			Parameters.AddOrChange("CollDetect", newValue);
		}
		#endregion

		#endregion // OnFieldChanged Handler
		#endregion // PtpInlineForm


		/// <summary>
		/// Builds the fold line text from Parameters, for example LIN to P1, continuous, velocity 2
		/// and set 2 gives "&lt;move type comment&gt;! RelativeTo P1 BaseOffset=BO1 ToolOffset=TO1
		/// CONT Vel=2&lt;unit&gt; ColDetect[2]". Blending values are not included.
		/// </summary>
		protected override string GenerateFoldComment()
		{
			StringBuilder foldComment = new StringBuilder();

			MotionType moveType = Parameters.GetValue<MotionType>("MoveType");
			string endPoint = Parameters.GetValue<string>("EndPoint");
			bool hasEndPoint = !string.IsNullOrEmpty(endPoint);
			RelativeDirection relDirection = Parameters.GetValue<RelativeDirection>(ParamOffsetRefKey);

			foldComment.Append(ListMoveType.Comment(moveType.ToString())).Append("!");
			foldComment.Append(" RelativeTo");

			if (hasEndPoint)
			{
				foldComment.AppendFormat(" {0}", endPoint);
			}
			else
			{
				foldComment.Append(" CurrentPos");
			}

			// Shows the same offsets that OnCloseInlineForm redeclares: both with a point,
			// otherwise only the one chosen by OffsetRef.
			if (hasEndPoint || relDirection == RelativeDirection.RELFRAME_ON_BASE) {
				foldComment.AppendFormat(" BaseOffset={0}", baseOffset.VariableName);
			}
			if (hasEndPoint || relDirection == RelativeDirection.RELFRAME_ON_TOOL) {
				foldComment.AppendFormat(" ToolOffset={0}", toolOffset.VariableName);
			}

			bool isContinuous = Parameters.GetValue<bool>("Cont");
			if (isContinuous)
			{
				// Continuous
				foldComment.Append(" CONT");
				 // Comment has no Blending info
			}

			foldComment.AppendFormat(" Vel={0}{1}", Parameters.GetValue<string>("Vel"), Helper.GetVelocityUnit(moveType));

			// "-1" and an empty value leave collision detection out of the comment; "0" prints
			// NoColDetect.
			string cd = Parameters.GetValue<string>("CollDetect");
			if (!string.IsNullOrEmpty(cd) && !string.Equals(cd, CollDetectStateSameAsPrevious))
			{
				if (string.Equals(cd, "0"))
				{
					foldComment.Append(" NoColDetect");
				}
				else
				{
					foldComment.Append(" ColDetect[").Append(cd).Append("]");
				}
			}


			string result = foldComment.ToString();
			return result;
		}

		/// <summary>
		/// Serializes Parameters into the fold parameters that InitializeAllParameters reads back.
		/// EndPoint, the unused offset and the blending values are left out when not needed, and
		/// the InitializeAllParameters defaults apply on reload.
		/// </summary>
		protected override TechHandler2.InlineFormParameters GenerateParamFold()
		{
			TechHandler2.InlineFormParameters inlineFormParams = new TechHandler2.InlineFormParameters();
			inlineFormParams.Add("IlfProvider", ProviderName);

			MotionType moveType = Parameters.GetValue<MotionType>("MoveType");
			inlineFormParams.Add("MoveType", moveType.ToString());

			string endPoint = Parameters.GetValue<string>("EndPoint");
			bool hasEndPoint = !string.IsNullOrEmpty(endPoint);
			RelativeDirection relDirection = Parameters.GetValue<RelativeDirection>(ParamOffsetRefKey);

			if (!string.IsNullOrEmpty(endPoint))
			{
				inlineFormParams.Add("EndPoint", endPoint);
			}

			inlineFormParams.Add("Vel", Parameters.GetValue<string>("Vel"));
			inlineFormParams.Add("Acc", Parameters.GetValue<string>("Acc"));
			
			if (hasEndPoint || relDirection == RelativeDirection.RELFRAME_ON_BASE)
			{
				inlineFormParams.Add(ParamBaseOffsetKey, baseOffset.VariableName);
			}
			if (hasEndPoint || relDirection == RelativeDirection.RELFRAME_ON_TOOL)
			{
				inlineFormParams.Add(ParamToolOffsetKey, toolOffset.VariableName);
			}
			// OffsetRef is always written, even in point mode where it is not used.
			inlineFormParams.Add(ParamOffsetRefKey, Parameters.GetValue<RelativeDirection>(ParamOffsetRefKey).ToString());

			bool isContinuous = Parameters.GetValue<bool>("Cont");
			if (isContinuous)
			{
				inlineFormParams.Add("Cont", isContinuous.ToString());
				inlineFormParams.Add("Blend", Parameters.GetValue<string>("Blend"));
				inlineFormParams.Add("BlendMode", Parameters.GetValue<string>("BlendMode"));
			}


			// Collision Detect
			string cd = Parameters.GetValue<string>("CollDetect");
			if (!string.IsNullOrEmpty(cd) && cd != CollDetectStateSameAsPrevious)
			{
				inlineFormParams.Add("CollDetect", cd);
			}

			return inlineFormParams;
		}

		/// <summary>
		/// The body is a parameter-setting call followed by the motion itself; the order places the
		/// parameter call before the motion.
		/// </summary>
		protected override StatementList GenerateBody()
		{
			StatementList body = new StatementList();

			body.Add(GenerateSetMotion());

			body.Add(GenerateMotion());

			return body;
		}

		/// <summary>
		/// Emits a call to OffsetMotion_SetParams with the point's FDAT variable, velocity,
		/// acceleration, blend value and the KRL text of the point data structure.
		/// </summary>
		private Statement GenerateSetMotion()
		{
			Statement setMotion = Helper.GenerateCallFree("OffsetMotion_SetParams",
				getFDatVariable(),
				Parameters.GetValue<string>("Vel"),
				Parameters.GetValue<string>("Acc"),
				Parameters.GetValue<string>("Blend"),
				GeneratePointDataStruc());
			return setMotion;
		}

		/// <summary>
		/// Builds the point data from Parameters and the point's interpolation mode and returns its
		/// KRL literal text rather than a declared variable.
		/// </summary>
		private string GeneratePointDataStruc()
		{

			/*********** Build PointDatatStruc *****************/
			PointDataStruc pointData = new PointDataStruc(this, "NoDeclared_WriteInSRC");

			pointData.BlendingMode = Parameters.GetValue<BlendingMode>("BlendMode");
			pointData.CircType = Parameters.GetValue<CircType>("COri");
			pointData.IpoMode = getIpoMode();
			pointData.MotionType = Parameters.GetValue<MotionType>("MoveType");
			pointData.OriType = Parameters.GetValue<OriType>("Ori");
			pointData.CollisionMonitoringIndex = Parameters.GetValue<int>("CollDetect");

			string structContent = pointData.ToKrl();
			return structContent;
		}

		/// <summary>
		/// A current-position move uses the chosen offset frame itself as a relative target with
		/// the chosen direction. A point move targets the call OffsetMotion_CartMotion(point, base
		/// offset, tool offset) as an absolute position. Every type other than LIN produces a PTP.
		/// </summary>
		private Statement GenerateMotion()
		{
			MotionType moveType = Parameters.GetValue<MotionType>("MoveType");
			RelativeDirection relDir = Parameters.GetValue<RelativeDirection>(ParamOffsetRefKey);

			MovementBase move = null;
			//Construction du générateur de l'instruction LIN ou PTP

			bool isRelativeMove = string.IsNullOrEmpty(Parameters.GetValue<string>("EndPoint"));
			ExpressionGeometric expressionGeometric;
			if (isRelativeMove)
			{
				if (relDir == RelativeDirection.RELFRAME_ON_BASE) {
					// An offset frame without a variable name falls back to $NULLFRAME.
					string baseOffsetName = "$NULLFRAME";
					if (!string.IsNullOrEmpty(baseOffset.VariableName))
					{
						baseOffsetName = baseOffset.VariableName;
					}
					expressionGeometric = new ExpressionGeometric(baseOffsetName);
				}
				else {
					string toolOffsetName = "$NULLFRAME";
					if (!string.IsNullOrEmpty(toolOffset.VariableName))
					{
						toolOffsetName = toolOffset.VariableName;
					}
					expressionGeometric = new ExpressionGeometric(toolOffsetName);
				}
			}
			else
			{
				PointModel pointInfo = new PointModel(Parameters.GetValue<string>("EndPoint"));
				expressionGeometric = getCallMotion(pointInfo.xName);
			}

			switch (moveType)
			{
				case MotionType.TYP_LIN:
					Lin lin = new Lin();
					lin.Point = expressionGeometric;
					lin.Relative = isRelativeMove;
					if (isRelativeMove)
					{
						lin.RelativeDirection = Parameters.GetValue<RelativeDirection>(ParamOffsetRefKey);
					}
					move = lin;
					break;
				default:
					Ptp ptp = new Ptp();
					ptp.Point = expressionGeometric;
					ptp.Relative = isRelativeMove;
					if (isRelativeMove)
					{
						ptp.RelativeDirection = Parameters.GetValue<RelativeDirection>(ParamOffsetRefKey);
					}
					move = ptp;
					break;
			}

			// Blending
			if (Parameters.GetValue<bool>("Cont"))
			{

				switch (Parameters.GetValue<BlendingMode>("BlendMode"))
				{
					case BlendingMode.CDIS:
						move.BlendingParameterFirst = BlendingParameters.bDIS;
						if (moveType != MotionType.TYP_PTP)
						{
							move.BlendingParameterSecond = BlendingParameters.bDIS;
						}
						break;
					case BlendingMode.CVEL:
						move.BlendingParameterFirst = BlendingParameters.vTRANS;
						move.BlendingParameterSecond = BlendingParameters.bDIS;
						break;
					case BlendingMode.CORI:
						move.BlendingParameterFirst = BlendingParameters.oriTRANS;
						move.BlendingParameterSecond = BlendingParameters.bDIS;
						break;
				}

			}

			return move;
		}

		/// <summary>
		/// Wraps the point and both offset frames into the OffsetMotion_CartMotion call, using
		/// $NULLFRAME for unnamed offsets. Both offsets are always passed, whatever OffsetRef says.
		/// </summary>
		private ExpressionGeometric getCallMotion(string pointName)
		{
			string functionName = "OffsetMotion_CartMotion";
			if (string.IsNullOrEmpty(pointName))
			{
				// An empty point name becomes null before it is wrapped in an Id.
				pointName = null; //no point
			}
			string baseOffsetName = "$NULLFRAME";
			if (!string.IsNullOrEmpty(baseOffset.VariableName))
			{
				baseOffsetName = baseOffset.VariableName;
			}
			string toolOffsetName = "$NULLFRAME";
			if (!string.IsNullOrEmpty(toolOffset.VariableName))
			{
				toolOffsetName = toolOffset.VariableName;
			}

			ExpressionGeometricSimpleCall csgc = new ExpressionGeometricSimpleCall();
			csgc.Call = new Call(functionName, new Id(pointName), new Id(baseOffsetName), new Id(toolOffsetName));

			ExpressionGeometric expressionGeometric = new ExpressionGeometric(csgc);
			return expressionGeometric;
		}

		/// <summary>
		/// The blend value shows for any continuous move, while the mode selector shows only for
		/// non-PTP moves, since PTP offers CDIS alone.
		/// </summary>
		private void UpdateVisibleBlendingOption()
		{
			bool isContinuous = Parameters.GetValue<bool>("Cont");
			MotionType moveType = Parameters.GetValue<MotionType>("MoveType");

			FieldApo.IsVisible = isContinuous;
			FieldApoMode.IsVisible = isContinuous && moveType != MotionType.TYP_PTP;
		}

		/// <summary>
		/// Shows CDIS always, CVEL for non-PTP moves and CORI for LIN or CIRC. If the refreshed
		/// items lack the stored mode, the first item is chosen and written back to Parameters and
		/// the field.
		/// </summary>
		private void RefreshListBlendingType()
		{
			MotionType moveType = Parameters.GetValue<MotionType>("MoveType");

			string cdisValueKey = BlendingMode.CDIS.ToString();
			string coriValueKey = BlendingMode.CORI.ToString();
			string cvelValueKey = BlendingMode.CVEL.ToString();

			// Rebuilds the list when this runs before ListBlendingTypes was first read.
			if (listBlendingTypes == null)
			{
				listBlendingTypes = new ListElement<string, string, string>();
				listBlendingTypes.Add(cdisValueKey, cdisValueKey, "CDIS");
				listBlendingTypes.Add(cvelValueKey, cvelValueKey, "CVEL");
				listBlendingTypes.Add(coriValueKey, coriValueKey, "CORI");
			}

			listBlendingTypes[cdisValueKey].IsVisible = true;
			listBlendingTypes[cvelValueKey].IsVisible = moveType != MotionType.TYP_PTP;
			listBlendingTypes[coriValueKey].IsVisible = moveType == MotionType.TYP_LIN || moveType == MotionType.TYP_CIRC;

			// FieldApoMode is null before InitializeCreateFields, so in that case only the item
			// visibility is set.
			if (FieldApoMode != null)
			{
				string fromMode = Parameters.GetValue<BlendingMode>("BlendMode").ToString();
				string toMode = fromMode;

				Dictionary<string, string> newlistItems = listBlendingTypes.GetFieldItems();

				FieldApoMode.UpdateItems(newlistItems);

				if (fromMode != null && !newlistItems.ContainsKey(fromMode))
				{
					toMode = newlistItems.First().Key;
				}

				Parameters.AddOrChange("BlendMode", Declare.ToBlendingMode(toMode));
				FieldApoMode.Value = toMode;

				UpdateVisibleBlendingOption();
			}
		}


		private bool tryGetPreviousCartesianPoint(out PointModel previousPoint)
		{
			int currentLine = Math.Max(Module.LineCursorIsOn, Module.LineCursorWasOnOpening);
			currentLine--; // we want previous pos, start at currentLine-1

			// Regex used to extract pointName from the src line
			Regex regex = new Regex(REGEX_EXTRACT_POINT_FROM_MOTION, RegexOptions.IgnoreCase);

			while (currentLine > 1) // no point from decl section
			{
				Match match = regex.Match(Module.GetLine(currentLine));
				if (match.Success)
				{
					// Group 1 is the keyword; named groups are numbered after the unnamed ones, so
					// group 4 is the first point and group 5 the last following one.
					string moveType = match.Groups[1].Value.Trim();
					// CIRC and SCIRC list an auxiliary point first, so their end point is taken
					// from the second name.
					string pointName = moveType.Equals("CIRC", StringComparison.InvariantCultureIgnoreCase) || moveType.Equals("SCIRC", StringComparison.InvariantCultureIgnoreCase)
						? match.Groups[5].Value
						: match.Groups[4].Value;
					previousPoint = new PointModel(pointName);
					if (Helper.IsCartesianPoint(previousPoint.getKrlState(Variables)))
					{
						return true;
					}
				}
				currentLine--;
			}
			previousPoint = null;
			return false;
		}


		/// <summary>
		/// Describes the reference point's tool as "Tool[n]:name", or "Tool[n]" when the name is
		/// blank; without a tool variable it uses the previous-motion text. Tool 3 named Gripper
		/// gives "Tool[3]:Gripper".
		/// </summary>
		private string getToolText()
		{
			string varTool = getToolVariable();
			if (!string.IsNullOrEmpty(varTool))
			{
				string toolName = WopTouchUp.GetToolName(varTool);
				int toolNumber = Variables.GetIntVariable(varTool);

				if (string.IsNullOrWhiteSpace(toolName))
				{
					return string.Format("Tool[{0}]", toolNumber);
				}
				else
					return string.Format("Tool[{0}]:{1}", toolNumber, toolName);
			}
			else
			{
				return Resources.GetString("ToolFromPreviousMotion");
			}
		}

		/// <summary>
		/// Same format as getToolText for the base: for example "Base[2]" or "Base[2]:name", or the
		/// previous-motion text.
		/// </summary>
		private string getBaseText()
		{
			string varBase = getBaseVariable();
			if (!string.IsNullOrEmpty(varBase))
			{
				string baseName = WopTouchUp.GetBaseName(varBase);
				int baseNumber = Variables.GetIntVariable(varBase);

				if (string.IsNullOrWhiteSpace(baseName))
				{
					return string.Format("Base[{0}]", baseNumber);
				}
				else
					return string.Format("Base[{0}]:{1}", baseNumber, baseName);
			}
			else
			{
				return Resources.GetString("BaseFromPreviousMotion");
			}
		}

		/// <summary>
		/// Returns the FDAT variable name that PointModel derives from the point name.
		/// </summary>
		private string getFDatVariable()
		{
			PointModel pointInfo = new PointModel(Parameters.GetValue<string>("EndPoint"));
			return pointInfo.fName;
		}

		/// <summary>
		/// Returns the point's tool element name only when that variable is initialized, else an
		/// empty string, which CanCloseInlineForm treats as missing.
		/// </summary>
		private string getToolVariable()
		{
			string endPoint = Helper.RealParamTable(Variables, Parameters.GetValue<string>("EndPoint"));
			if (!string.IsNullOrEmpty(endPoint))
			{
				PointModel pointInfo = new PointModel(endPoint);
				if (Variables.IsVariableInitialized(pointInfo.toolEltName))
				{
					return pointInfo.toolEltName;
				}
			}
			return string.Empty;
		}
		/// <summary>
		/// Same rule as getToolVariable, for the point's base element.
		/// </summary>
		private string getBaseVariable()
		{
			string endPoint = Helper.RealParamTable(Variables, Parameters.GetValue<string>("EndPoint"));
			if (!string.IsNullOrEmpty(endPoint))
			{
				PointModel pointInfo = new PointModel(endPoint);
				if (Variables.IsVariableInitialized(pointInfo.baseEltName))
				{
					return pointInfo.baseEltName;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Defaults to BASE. When the point's interpolation-mode variable is initialized, "#BASE"
		/// in any letter case gives BASE and every other value gives TCP.
		/// </summary>
		private Ipo_Mode getIpoMode()
		{
			string varIpoMode = getIpoModeVariable();
			Ipo_Mode ipoMode = Ipo_Mode.BASE;
			if (!string.IsNullOrEmpty(varIpoMode))
			{
				if (Variables.IsVariableInitialized(varIpoMode))
				{
					string ipoModeStr = Variables.GetVariable<string>(varIpoMode);
					ipoMode = (ipoModeStr.Equals("#BASE", StringComparison.InvariantCultureIgnoreCase)) ? Ipo_Mode.BASE : Ipo_Mode.TCP;
				}
			}
			return ipoMode;

		}

		/// <summary>
		/// Same rule as getToolVariable, for the point's interpolation-mode element.
		/// </summary>
		private string getIpoModeVariable()
		{
			string endPoint = Helper.RealParamTable(Variables, Parameters.GetValue<string>("EndPoint"));
			if (!string.IsNullOrEmpty(endPoint))
			{
				PointModel pointInfo = new PointModel(endPoint);
				if (Variables.IsVariableInitialized(pointInfo.ipoModeEltName))
				{
					return pointInfo.ipoModeEltName;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Writes the base description into the first group label of the base offset list.
		/// </summary>
		private void updateBaseOffsetTabLabel()
		{
			FieldBaseOffset.ParameterList.GetGroup(0).Label = Resources.GetString("IlfBaseOffsetTabLabel", getBaseText());
		}

		/// <summary>
		/// Writes the tool description into the first group label of the tool offset list.
		/// </summary>
		private void updateToolOffsetTabLabel()
		{
			FieldToolOffset.ParameterList.GetGroup(0).Label = Resources.GetString("IlfToolOffsetTabLabel", getToolText());
		}
	}
}
