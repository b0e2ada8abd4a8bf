namespace BelneVel.SeldeTra.SmartHmi.InlineForms
{
	using System;
	using System.Text;
	using BelneVel.Krl;
	using BelneVel.Common.Technology;
	using BelneVel.Common.Technology.Krl;
	using BelneVel.Common.Technology.TechHandler2;
	using BelneVel.SeldeTra.SmartHmi.Common;
	using BelneVel.Common.Technology.InlineFormGeneration;
	
	/// <summary>
	/// Inlineform: ExpertPoints
	/// </summary>
	public class ExpertPoints : WopInlineFormBase
	{
		#region designer fields
		#pragma warning disable CS0169, CS0649
		private InlineFormListField FieldMoveType;
		private InlineFormTextField FieldPointName;
		private InlineFormTextField FieldHelpPointName;
		private InlineFormBoolField FieldCont;
		
		#pragma warning restore CS0169, CS0649
		#endregion
		
		#region designer functions
		/// <return>the diaplay name</return>
		public override string DisplayName
		{
			get { return "ExpertPoints"; }
		}
		
		/// <summary>
		/// Validates the entries at closing.
		/// </summary>
		/// <returns>true, if the entries are valid, otherwise false.</returns>
		protected override bool CanCloseInlineForm()
		{
			// Get the toolindex
			string toolCur = WopTouchUp.GetCurrentTool().ToString();
			// Get the baseindex
			string baseCur = WopTouchUp.GetCurrentBase().ToString();
			string tool = ParametersOnOpening.ContainsKey("Tool") ? ParametersOnOpening["Tool"] : toolCur;
			string baseIndex = ParametersOnOpening.ContainsKey("Base") ? ParametersOnOpening["Base"] : baseCur;
			
			if (Parameters.GetValue<MotionType>("MoveType") == MotionType.TYP_CIRC)
			{
				string helpPoint = Parameters.GetValue<string>("HelpPoint");
				switch (WopTouchUp.CheckorChangeorCreatePointWithMessage(PointTargetType.HelpPoint, helpPoint, PositionType.TYP_E6POS, tool, baseIndex, toolCur, baseCur, false, false, false))
				{
				case CheckFeedback.CancelByUser:
					return false;
				case CheckFeedback.RetouchedUp:
					UpdateFDatValues(helpPoint, toolCur, baseCur, false, false);
					break;
				}
			}
			string endPoint = Parameters.GetValue<string>("EndPoint");
			switch (WopTouchUp.CheckorChangeorCreatePointWithMessage(PointTargetType.EndPoint, endPoint, PositionType.TYP_E6POS, tool, baseIndex, toolCur, baseCur, false, false, false))
			{
			case CheckFeedback.CancelByUser:
				return false;
			case CheckFeedback.RetouchedUp:
				UpdateFDatValues(endPoint, toolCur, baseCur, false, false);
				break;
			}
			Parameters.AddOrChange("Tool", toolCur);
			Parameters.AddOrChange("Base", baseCur);
			
			return base.CanCloseInlineForm();
		}

		/// <param name="parameters">What is read from the leading line.</param>
		protected override void InitializeAllParameters(InlineFormParameters parameters)
		{
			// Default values for all possible parameters
			Parameters.AddOrChange("MoveType", MotionType.TYP_PTP);
			Parameters.AddOrChange("EndPoint", "P1");
			Parameters.AddOrChange("HelpPoint", "PA");
			Parameters.AddOrChange("Cont", false);
			Parameters.AddOrChange("IsGlobal", false);
			Parameters.AddOrChange("ExternalTcp", false);
			
			if (parameters.ContainsKey("MoveType"))
			{
				Parameters.AddOrChange("MoveType", Declare.ToMotionType(parameters["MoveType"]));
			}
			
			if (parameters.ContainsKey("EndPoint"))
			{
				Parameters.AddOrChange("EndPoint", parameters["EndPoint"]);
			}
			
			if (parameters.ContainsKey("HelpPoint"))
			{
				Parameters.AddOrChange("HelpPoint", parameters["HelpPoint"]);
			}
			
			if (parameters.ContainsKey("Cont"))
			{
				Parameters.AddOrChange("Cont", bool.Parse(parameters["Cont"]));
			}
		}
		
		protected override void InitializeOnDisplay()
		{
			base.InitializeOnDisplay();
		}
		
		protected override void InitializeSoftKeyBar()
		{
			ShowSoftKeyBar(Parameters.GetValue<MotionType>("MoveType"));
		}
		
		protected override void InitializeCreateFields()
		{
			FieldMoveType = InlineFormGenerator.AddListField(
				"FieldMotionType",
				ListMoveType.GetFieldItems(true),
				OnMoveTypeFieldChanged);
			FieldMoveType.Label = "IlfTypeMotionLabel";
			FieldMoveType.TranslateValues = true;
			FieldPointName = InlineFormGenerator.AddTextField(
				"FieldEndPoint",
				"",
				"PointName",
				OnPointNameFieldChanged);
			FieldPointName.Label = "IlfEndPointNameLabel";
			FieldPointName.MaxLength = 24;
			FieldHelpPointName = InlineFormGenerator.AddTextField(
				"FieldHelpPoint",
				"",
				"HelpPointName",
				OnHelpPointNameFieldChanged);
			FieldHelpPointName.Label = "IlfHelpPointNameLabel";
			FieldHelpPointName.MaxLength = 24;
			FieldCont = InlineFormGenerator.AddBoolField(
				"FieldCont",
				false,
				OnContFieldChanged);
			FieldCont.Label = "IlfContLabel";
		}

		protected override void InitFieldsFromParameters()
		{
			MotionType motionType = Parameters.GetValue<MotionType>("MoveType");
			
			FieldMoveType.Value = motionType.ToString();
			FieldPointName.Value = Parameters.GetValue<string>("EndPoint");
			FieldHelpPointName.Value = Parameters.GetValue<string>("HelpPoint");
			FieldHelpPointName.IsVisible = motionType == MotionType.TYP_CIRC;
			FieldCont.Value = Parameters.GetValue<bool>("Cont");
		}
		
		/// <summary>
		/// Displays the soft key bar for touchup on help point for circ.
		/// </summary>
		/// <param name="moveType">The move type circ/ptp/lin.</param>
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

		private void OnMoveTypeFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			MotionType motionType = Declare.ToMotionType(newValue);
			Parameters.AddOrChange("MoveType", motionType);
			
			FieldHelpPointName.IsVisible = motionType == MotionType.TYP_CIRC;
			
			ShowSoftKeyBar(motionType);
			
			InlineFormGenerator.RefreshInlineForm();
		}
		
		private void OnPointNameFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			Parameters.AddOrChange("EndPoint", newValue);
		}

		private void OnHelpPointNameFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			Parameters.AddOrChange("HelpPoint", newValue);
		}

		private void OnContFieldChanged(ChildBase field, bool oldValue, bool newValue)
		{
			Parameters.AddOrChange("Cont", newValue);
		}
		#endregion
		#region generator service
		
		/// <returns>A comment appended to the folded inline form</returns>
		protected override string GenerateFoldComment()
		{
			StringBuilder comment = new StringBuilder();
			
			comment.Append("ExpertPoints");
			comment.AppendFormat(" {0}", ListMoveType.Comment(FieldMoveType.Value));
			MotionType moveType = Parameters.GetValue<MotionType>("MoveType");
			if (moveType == MotionType.TYP_CIRC)
			{
				comment.AppendFormat(" {0} -", Parameters.GetValue<string>("HelpPoint"));
			}
			comment.AppendFormat(" {0}", Parameters.GetValue<string>("EndPoint"));
			if (Parameters.GetValue<bool>("Cont"))
			{
				comment.AppendFormat(" {0}", "CDIS");
			}
			return comment.ToString();
		}

		/// <summary>
		/// Creates a parameter for the folded inline form.
		/// </summary>
		/// <returns>The created parameter.</returns>
		protected override InlineFormParameters GenerateParamFold()
		{
			InlineFormParameters parameters = new InlineFormParameters();
			MotionType moveType = Parameters.GetValue<MotionType>("MoveType");
			parameters.Add("IlfProvider", ProviderName);
			parameters.Add("MoveType", moveType.ToString());
			parameters.Add("EndPoint", Parameters.GetValue<string>("EndPoint"));
			if (moveType == MotionType.TYP_CIRC)
			{
				parameters.Add("HelpPoint", Parameters.GetValue<string>("HelpPoint"));
			}
			parameters.Add("Cont", Parameters.GetValue<string>("Cont"));
			if (Parameters.ContainsKey("Tool"))
			{
				parameters.Add("Tool", Parameters.GetValue<string>("Tool"));
			}
			if (Parameters.ContainsKey("Base"))
			{
				parameters.Add("Base", Parameters.GetValue<string>("Base"));
			}
			parameters.Add("IsGlobal", Parameters.GetValue<bool>("IsGlobal").ToString());
			parameters.Add("ExternalTcp", Parameters.GetValue<bool>("ExternalTcp").ToString());
			return parameters;
		}

		/// <summary>
		/// Creates a code body for the deployed inline form.
		/// </summary>
		/// <returns>The created code body.</returns>
		protected override StatementList GenerateBody()
		{
			StatementList body = new StatementList();
			MotionType motionType = Parameters.GetValue<MotionType>("MoveType");
			
			MovementBase movement = null;
			switch(motionType)
			{
				case MotionType.TYP_PTP:
					movement = new Ptp()
					{
						Point = new ExpressionGeometric(Parameters.GetValue<string>("EndPoint"))
					};
					break;
				case MotionType.TYP_LIN:
					movement = new Lin()
					{
						Point = new ExpressionGeometric(Parameters.GetValue<string>("EndPoint"))
					};
					break;
				case MotionType.TYP_CIRC:
					movement = new Circ()
					{
						Point = new ExpressionGeometric(Parameters.GetValue<string>("EndPoint")),
						HelpPoint = new ExpressionGeometric(Parameters.GetValue<string>("HelpPoint"))
					};
					break;
				default:
					return body;
			}
			
			if (Parameters.GetValue<bool>("Cont"))
			{
				movement.BlendingParameterFirst = BlendingParameters.Range;
				if (motionType != MotionType.TYP_PTP)
				{
					movement.BlendingParameterSecond = BlendingParameters.Range;
				}
			}
			
			body.Add(movement);
			return body;
		}
		#endregion
		
		public override bool ReadParamForTouchUp(InlineFormParameters parameters, out MotionType motionType, out string baseIndex, out string toolIndex, out PositionType pointType, out bool isExternalTcp, out bool isGlobal)
		{
			motionType = MotionType.TYP_PTP;
			baseIndex = "-1";
			toolIndex = "-1";
			isGlobal = false;
			isExternalTcp = false;
			pointType = PositionType.TYP_E6POS;
			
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

				if (parameters.ContainsKey("ExternalTcp"))
				{
					isExternalTcp = bool.Parse(parameters["ExternalTcp"]);
				}
				else
				{
					return false;
				}

				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}
		public override bool ReadParamForModePos(out MotionType motionType, out string baseIndex, out string toolIndex, out PositionType pointType, out bool isExternalTcp, out bool isGlobal)
		{
			motionType = MotionType.TYP_PTP;
			baseIndex = "-1";
			toolIndex = "-1";
			isGlobal = false;
			isExternalTcp = false;
			pointType = PositionType.TYP_E6POS;
			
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

				if (Parameters.ContainsKey("ExternalTcp"))
				{
					isExternalTcp = Parameters.GetValue<bool>("ExternalTcp");
				}
				else
				{
					return false;
				}

				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		private ListElement<string, string, string> listMoveType;

		private ListElement<string, string, string> ListMoveType
		{
			get
			{
				if (listMoveType == null)
				{
					listMoveType = new ListElement<string, string, string>();
					listMoveType.Add(MotionType.TYP_PTP.ToString(), MotionType.TYP_PTP.ToString(), "PTP");
					listMoveType.Add(MotionType.TYP_LIN.ToString(), MotionType.TYP_LIN.ToString(), "LIN");
					listMoveType.Add(MotionType.TYP_CIRC.ToString(), MotionType.TYP_CIRC.ToString(), "CIRC");
				}
				return listMoveType;
			}
		}
	}
}
