/*
 * Offers an inline form where the user picks a motion type and enters a speed, then writes a KRL
 * fold that calls SpeedModif with both into the open module. OnDisplayInlineForm creates the two
 * fields and fills them from saved fold parameters or defaults, and the unit shown beside the
 * value follows the chosen motion type. CanCloseInlineForm rejects an empty value or a number
 * outside the allowed range; for LIN that range is read live from the controller variable
 * $VEL_MA.CP. On an accepted close, OnCloseInlineForm assembles the fold comment, parameter fold
 * and body into KRL text and places it in the module according to how the form was opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

using BelneVel.Common.Technology;
using FileWork = BelneVel.Common.Technology.TechHandler2.FileWork;
using BelneVel.Common.Technology.Krl;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.CoreUtil.GoodHelp;
using BelneVel.CoreUtil.SmartHmi.Services.Providers;
using BelneVel.CoreUtil.SmartHmi.Services.Variables;

using BelneVel.Krl;
using BelneVel.HmiDynamicForms.InlineFormSections;
using BelneVel.HmiDynamicForms.InlineFormSections.Toolbox;
using BelneVel.HmiDynamicForms.InlineFormSections.Drawings;
using AttributeType = BelneVel.Common.Technology.InlineFormGeneration.AttributeType;
using BelneVel.SeldeTra.SmartHmi.Common;

namespace BelneVel.SeldeTra.SmartHmi.InlineForms
{
	public class SpeedModification : WopInlineFormBase
	{
		private InlineFormListField FieldMotionType;
		private InlineFormTextField FieldValueModif;

		private const string ValueKey = "Value";
		private const string MotionTypeKey = "MotionType";
		private const string ValueModifKey = "ValueModif";

		/// <summary>
		/// Cache behind ListMotionType: null until first read, and reset to null after an accepted
		/// close so the getter builds it again.
		/// </summary>
		private Dictionary<string, string> listMotionType;

		protected override void OnFirstUsing()
		{
			base.OnFirstUsing();
		}

		protected override System.Windows.Controls.Control OnDisplayInlineForm(InlineFormParameters parameters, object[] transferParameters)
		{
			// Which soft key bars will be displayed?
			SoftKeyBars["Default"].Show();

			// Create the fields for this inline form...
			CreateFields();

			// Must run after CreateFields, because it writes into the fields just created.
			InitFieldsFromParameters(parameters);

			// Generate a control containing all fields and return it...
			return InlineFormGenerator.GenerateControl(sectionLabel: string.Empty);
		}

		protected override bool CanCloseInlineForm()
		{
			// An empty value is rejected before any parsing, and returning false keeps the form
			// open.
			if (( string.IsNullOrEmpty(FieldValueModif.Value)))
			{
				MessageBoxButtons result = Messages.ShowMessageBox("SeldeTraName", "MessageSpeedValueEmpty", MessageBoxButtons.OK, MessageBoxSymbols.Question);
				return false;
			}
			else
			{
				//Verify if it is a float
				if (IsFloat())
				{
					// PTP (the first key) accepts values above 0 up to 100 inclusive: 0 and 100.5
					// fail, 100 passes.
					if (((FieldMotionType.Value == Convert.ToString(ListMotionType.First().Key))) && ((Convert.ToSingle(FieldValueModif.Value) <= 0) || (Convert.ToSingle(FieldValueModif.Value) > 100)))
					{
						MessageBoxButtons result = Messages.ShowMessageBox("SeldeTraName", "MessageValueSpeedPTPFalse", MessageBoxButtons.OK, MessageBoxSymbols.Question);
						return false;
					}

					if (FieldMotionType.Value == Convert.ToString(ListMotionType.Last().Key))
					{
						// LIN (the last key) accepts values above 0 up to the value of $VEL_MA.CP
						// read at this moment. If that variable reads 2, then 2 passes while 0 and
						// 2.1 fail.
						if ((Convert.ToSingle(FieldValueModif.Value) <= 0) || (Convert.ToSingle(FieldValueModif.Value) > Variables.GetDoubleVariable("$VEL_MA.CP")))
						{
							StringBuilder stringBuilder = new StringBuilder();
							// The message text is looked up here and the limit is appended, for
							// example the text followed by "2.". The finished string is passed to
							// ShowMessageBox, where the other calls pass a resource key.
							stringBuilder.AppendFormat("{0} {1}.", Resources.GetString("MessageValueSpeedLINFalse"), Variables.GetDoubleVariable("$VEL_MA.CP"));

							MessageBoxButtons result = Messages.ShowMessageBox("SeldeTraName", stringBuilder.ToString(), MessageBoxButtons.OK, MessageBoxSymbols.Question);
							return false;
						}
					}
				}
				else
				{
					//Test if it is a valid string
					try
					{
						// Non-numeric text is accepted only if reading it as a variable through
						// the Variables service does not throw.
						Variables.GetVariable<string>(FieldValueModif.Value); 
					}
					catch
					{
						MessageBoxButtons result = Messages.ShowMessageBox("SeldeTraName", "MessageSpeedValueFalse", MessageBoxButtons.OK, MessageBoxSymbols.Question);
						return false;
					}
				}
				
				return true;
			}
		}

		/// <summary>
		/// Parses with Convert.ToSingle under the current culture, so empty text or a variable name
		/// gives false.
		/// </summary>
		protected bool IsFloat()
		{
			try
			{
				Convert.ToSingle(FieldValueModif.Value);		
			}
			catch
			{
				return false;
			}

			return true;
		}

		protected override void OnCloseInlineForm(bool accept)
		{
			// Nothing is written to the module when accept is false.
			if (accept)
			{
				// Generate the code:
				StatementList krlCode = new StatementList();
				// The fold header comes first, then the parameter fold between its start and end
				// markers, then the body, and FoldEnd closes the header fold last.
				krlCode.Add(new Fold() { Value = GenerateFoldComment() });
				krlCode.Add(GenerateParamFold(), "SpeedModificationStart", "SpeedModificationEnd");
				krlCode.AddRange(GenerateBody());
				krlCode.Add(new FoldEnd());

				// Rendered once and reused by whichever placement branch runs below.
				string krl = krlCode.ToKrl();

				// The host's close; this form writes its own fold below.
				CloseWithoutBaseFold(accept);

				if (OpenReason.OpenAction == OpenActions.ChangeFunction)
				{
					// Change mode...
					Module.ReplaceCurrentTopLevelFold(krl);
				}
				else if (OpenReason.OpenAction == OpenActions.ReOpenFunction)
				{
					// Re-opened after an exception...
					FileWork.FoldModelFold fold = Module.FoldModel.GetFoldByLineNumber(Module.LineCursorWasOnOpening);
					// Deletes as many lines as the fold found at the opening line spans, then
					// inserts the regenerated text relative to that same line.
					Module.DeleteLines(Module.LineCursorWasOnOpening, fold.Lines.Count());
					Module.InsertLines(Module.LineCursorWasOnOpening - 1, krl);
				}
				else
				{
					if (Module.CursorWasOnClosedFoldOnOpening)
					{
						// Next instruction was not executed and position is set at the end
						int endLine = Module.InsertLinesAfterCurrentFold(krl);
						// The cursor lands on the first inserted line, just after the current fold.
						Module.LineCursorIsOn = endLine + 1;
					}
					else
					{
						// The new text goes in at the opening line, and the cursor is set to the
						// line after it.
						Module.InsertLines(Module.LineCursorWasOnOpening, krl);
						Module.LineCursorIsOn = Module.LineCursorWasOnOpening + 1;
					}
				}

				// Drops the cached list so the next use of the form builds it again.
				listMotionType = null;
			}
		}

		private void CreateFields()
		{
			// The list is filled from ListMotionType, and its change handler keeps the value's
			// unit in step with the selection.
			FieldMotionType = InlineFormGenerator.AddListField(MotionTypeKey, ListMotionType, OnMotionTypeFieldChanged);
			FieldMotionType.Label = "IlfSpeedLabel";
			FieldMotionType.TranslateValues = true;
			FieldMotionType.Translate = true;
			
			FieldValueModif = InlineFormGenerator.AddTextField(ValueModifKey, string.Empty, "IlfToLabel", OnFieldChanged);
			// Limits the entry to 24 characters, whether it is a number or a variable name.
			FieldValueModif.MaxLength = 24;
		}

		private void OnFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			
		}

		/// <summary>
		/// Shows % for the PTP key and m/s for the LIN key, then refreshes the form so the new unit
		/// appears.
		/// </summary>
		private void OnMotionTypeFieldChanged(ChildBase field, string oldValue, string newValue)
		{
			//Change Unit
			if (FieldMotionType.Value == Convert.ToString(ListMotionType.First().Key))
			{
				FieldValueModif.Unit = "%";
			}
			if (FieldMotionType.Value == Convert.ToString(ListMotionType.Last().Key))
			{
				FieldValueModif.Unit = "m/s";
			}
			InlineFormGenerator.RefreshInlineForm();
		}

		/// <summary>
		/// Without saved parameters the form opens with value 100 and the first motion type. The
		/// unit is then set from the loaded type, using the same mapping as
		/// OnMotionTypeFieldChanged.
		/// </summary>
		private void InitFieldsFromParameters(InlineFormParameters parameters)
		{
			
			if (parameters.ContainsKey(ValueKey))
			{
				FieldValueModif.Value = parameters[ValueKey];
			}
			else
			{
				FieldValueModif.Value = "100";
			}

			if (parameters.ContainsKey(MotionTypeKey))
			{
				FieldMotionType.Value = parameters[MotionTypeKey];
			}
			else
			{
				FieldMotionType.Value = ListMotionType.First().Key;
			}

			if (FieldMotionType.Value == Convert.ToString(ListMotionType.First().Key))
			{
				FieldValueModif.Unit = "%";
			}
			if (FieldMotionType.Value == Convert.ToString(ListMotionType.Last().Key))
			{
				FieldValueModif.Unit = "m/s";
			}
			
		}

		/// <summary>
		/// The value is stored under ValueKey rather than the field key ValueModif, which is the
		/// key InitFieldsFromParameters reads back when the fold is reopened.
		/// </summary>
		protected override InlineFormParameters GenerateParamFold()
		{
			// Create the parameters that should be saved in the comment of the fold
			// above the whole code of the wop, e.g. the parameters selected
			// in the inline form.
			InlineFormParameters parameters = new InlineFormParameters();
			parameters.Add("IlfProvider", ProviderName);
			parameters.Add(MotionTypeKey, FieldMotionType.Value);
			parameters.Add(ValueKey, FieldValueModif.Value);

			return parameters;
		}

		/// <summary>
		/// Example: type #LIN_ with value 1.5 gives the speed label followed by LIN, the "to"
		/// label, 1.5 and m/s. Trimming '_' and then '#' strips the key's markers, and a
		/// non-numeric value is written without a unit.
		/// </summary>
		protected override string GenerateFoldComment()
		{
			StringBuilder stringBuilder = new StringBuilder();

			try
			{
				Convert.ToSingle(FieldValueModif.Value);
				stringBuilder.AppendFormat("{0} {1}", Resources.GetString("IlfSpeedLabel"), FieldMotionType.Value.Trim('_').Trim('#') + " " + Resources.GetString("IlfToLabel") + " " + FieldValueModif.Value + " " + FieldValueModif.Unit);
			}
			catch
			{
				stringBuilder.AppendFormat("{0} {1}", Resources.GetString("IlfSpeedLabel"), FieldMotionType.Value.Trim('_').Trim('#') + " " + Resources.GetString("IlfToLabel") + " " + FieldValueModif.Value);
			}

			return stringBuilder.ToString();
		}

		protected override StatementList GenerateBody()
		{
			// Generate body of code (= everything that should NOT be changed later
			// on if the user is allowed to change the fold)
			StatementList body = new StatementList();

			body.Add(GenerateSimpleBody());

			return body;
		}

		private Call GenerateSimpleBody()
		{
			// Both arguments are emitted as raw identifiers, so a variable name or "#LIN_"
			// appears verbatim in the call; a number is written in invariant notation.
			string valueText = IsFloat() ? Convert.ToSingle(FieldValueModif.Value).ToString(CultureInfo.InvariantCulture) : FieldValueModif.Value;
			// The call is named SpeedModif, with the value as the first argument and the motion
			// type key as the second.
			Call statementBody = new Call("SpeedModif", new Id(valueText), new Id(FieldMotionType.Value));
			return statementBody;
		}

		protected override void InitializeAllParameters(InlineFormParameters parameters)
		{
			
		}


		/// <summary>
		/// Keys are the motion-type identifiers written into the code, and the values are the list
		/// entries, shown translated because TranslateValues is set. Validation and the unit logic
		/// treat the first key as PTP and the last as LIN.
		/// </summary>
		private Dictionary<string, string> ListMotionType
		{
			get
			{
				if (listMotionType == null)
				{
					listMotionType = new Dictionary<string, string>();
					listMotionType.Add("#PTP_", "TYP_PTP");
					listMotionType.Add("#LIN_", "TYP_LIN");
				}

				return listMotionType;
			}
		}

	}
}
