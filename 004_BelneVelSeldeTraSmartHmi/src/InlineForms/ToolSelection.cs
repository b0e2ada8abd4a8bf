/*
 * Lets the user pick one of 16 fixed tools or a tool given by a variable, and writes the choice
 * into the editor as a fold that calls SelectTool. On display, a list field and a text field are
 * created and filled from an existing fold's parameters. The list value switches the text field on
 * or off. Before closing, a variable entry must be a whole tool number from 1 to 16 or a readable
 * controller variable. On accept, the fold comment, parameter block and SelectTool call become KRL
 * that replaces an edited fold or is inserted at the cursor; tool names from TOOL_NAME stay cached
 * in listToolData until the form closes.
 */
using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.Common.Technology.Krl;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Krl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelneVel.SeldeTra.SmartHmi.Common;
using System.Windows.Controls;
using BelneVel.Common.Technology.TechHandler2.FileWork;

namespace BelneVel.SeldeTra.SmartHmi.InlineForms
{
    public class ToolSelection : WopInlineFormBase
    {
        // fields
        private InlineFormListField FieldSelectTool;
        /// <summary>
        /// Takes a variable name or a number, and is visible only when the list value is "1".
        /// </summary>
        private InlineFormTextField FieldVarTool;

        // constants
        private const string FieldSelectToolKey = "FieldSelectToolKey";
        /// <summary>
        /// These are the keys used in the stored fold parameters. VarTool is written only in
        /// variable mode.
        /// </summary>
        private const string ToolKey = "Tool";
        private const string VarToolKey = "VarTool";

        // data
        private Dictionary<string, string> listToolData;

        protected override void OnFirstUsing()
        {
            base.OnFirstUsing();
        }

        protected override Control OnDisplayInlineForm(InlineFormParameters parameters, object[] transferParameters)
        {
            base.SoftKeyBars["Default"].Show();

            // Field creation must come first, because it fills listToolData through ListToolData
            // and InitFieldsFromParameters reads that field directly.
            this.CreateFields();
            this.InitFieldsFromParameters(parameters);

            return this.InlineFormGenerator.GenerateControl("");
        }

        protected override bool CanCloseInlineForm()
        {
            // Fixed tools chosen from the list need no check; only variable mode is validated.
            if (this.FieldSelectTool.Value == "1")
            {
                // Empty text is rejected and the form stays open.
                if (string.IsNullOrEmpty(this.FieldVarTool.Value))
                {
                    MessageBoxButtons messageBoxResult =
                      base.Messages.ShowMessageBox("SeldeTraName",
                      "MessageToolVarNameEmpty",
                      MessageBoxButtons.OK,
                      MessageBoxSymbols.Information);

                    return false;
                }

                // Numeric text must be a whole number from 1 to 16. "7" passes, while "7.5", "0"
                // or "17" is refused; parsing uses the current culture.
                if (this.IsFloat())
                {
                    if (Convert.ToSingle(FieldVarTool.Value) % 1 != 0 || Convert.ToSingle(FieldVarTool.Value) < 1
                      || Convert.ToSingle(FieldVarTool.Value) > 16)
                    {
                        MessageBoxButtons messageBoxResult =
                          base.Messages.ShowMessageBox("SeldeTraName",
                          "MessageToolVarNameNull",
                          MessageBoxButtons.OK,
                          MessageBoxSymbols.Information);

                        return false;
                    }
                }
                else
                {
                    // Non-numeric text is treated as a variable name. A name the controller cannot
                    // return as a string makes the read throw, and the form stays open.
                    try
                    {
                        base.Variables.GetVariable<string>(this.FieldVarTool.Value);
                    }
                    catch
                    {
                        MessageBoxButtons messageBoxResult =
                          base.Messages.ShowMessageBox("SeldeTraName",
                          "MessageToolVarNameNull",
                          MessageBoxButtons.OK,
                          MessageBoxSymbols.Information);

                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Returns true when the variable text converts to a float; any conversion exception gives
        /// false.
        /// </summary>
        protected bool IsFloat()
        {

            try
            {
                Convert.ToSingle(FieldVarTool.Value);
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        protected override void OnCloseInlineForm(bool accept)
        {
            if (accept)
            {
                // first generate the complete lines to insert/replace in the editor
                StatementList list = new StatementList();
                // The fold comment comes first, then the parameter block between the
                // ToolSelectStart and ToolSelectEnd markers, then the SelectTool call and the fold
                // end. All of it becomes KRL text before CloseWithoutBaseFold is called.
                list.Add(new Krl.Fold { Value = GenerateFoldComment() });
                list.Add(GenerateParamFold(), "ToolSelectStart", "ToolSelectEnd");
                list.AddRange(GenerateBody());
                list.Add(new Krl.FoldEnd());

                // second generate Krl From Statementlist
                string newKrl = list.ToKrl();

                // Base call 
                CloseWithoutBaseFold(accept);

                // handle the editor - use newKrl to manipulate the editor content
                if (OpenReason.OpenAction == OpenActions.EditCurrentFold ||
                  OpenReason.OpenAction == OpenActions.EditCurrentTopLevelFold)
                {
                    // When the current or top-level fold is being edited, it is replaced with the
                    // new text.
                    Module.ReplaceCurrentTopLevelFold(newKrl);
                }
                else if (OpenReason.OpenAction == OpenActions.EditOtherFold)
                {
                    // When another fold is being edited, the fold at the cursor's opening line is
                    // found. Its line count sets how many lines are deleted, and the new text is
                    // inserted at the index before that line.
                    FoldModelFold existingFold =
                      Module.FoldModel.GetFoldByLineNumber(Module.LineCursorWasOnOpening);
                    Module.DeleteLines(Module.LineCursorWasOnOpening, existingFold.Lines.Count());
                    Module.InsertLines(Module.LineCursorWasOnOpening - 1, newKrl);
                }
                else
                {
                    // For a new entry, text placed on a closed fold goes after it and the cursor
                    // lands one past the returned line. Otherwise the text goes at the opening
                    // line and the cursor lands one line lower.
                    if (Module.CursorWasOnClosedFoldOnOpening)
                    {
                        // insert behind the fold
                        int ln = Module.InsertLinesAfterCurrentFold(newKrl);
                        // set new cursor
                        Module.LineCursorIsOn = ln + 1;
                    }
                    else
                    {
                        Module.InsertLines(Module.LineCursorWasOnOpening, newKrl);
                        Module.LineCursorIsOn = Module.LineCursorWasOnOpening + 1;
                    }
                }
            }
            // The cache is cleared on accept and on cancel, so tool names are read from the
            // controller again the next time the form opens.
            this.listToolData = null;
        }

        private void CreateFields()
        {
            // The list comes from ListToolData, with translation switched on for the label and the
            // entries.
            this.FieldSelectTool = this.InlineFormGenerator.AddListField(ToolSelection.FieldSelectToolKey, this.ListToolData, new Action<ChildBase, string, string>(this.OnToolFieldChanged));
            this.FieldSelectTool.Label = ("IlfToolSelectLabel");
            this.FieldSelectTool.TranslateValues = true;
            this.FieldSelectTool.Translate = true;
            this.FieldVarTool = this.InlineFormGenerator.AddTextField("FieldVarTool", "", ("IlfByVariable"), new Action<ChildBase, string, string>(this.OnVarToolFieldChanged));
            // Variable text is limited to 24 characters.
            this.FieldVarTool.MaxLength = 24;
        }

        private void InitFieldsFromParameters(InlineFormParameters parameters)
        {
            if (parameters.ContainsKey(ToolSelection.VarToolKey))
            {
                this.FieldVarTool.Value = parameters[ToolSelection.VarToolKey];
            }

            if (parameters.ContainsKey(ToolSelection.ToolKey))
            {
                this.FieldSelectTool.Value = parameters[ToolSelection.ToolKey];
            }
            else
            {
                // With no stored Tool value, the second dictionary key is picked, which for this
                // list is "2", fixed tool 1.
                this.FieldSelectTool.Value = this.listToolData.Keys.Skip(1).First();
            }

            if (this.FieldSelectTool.Value == "1")
            {
                // This means the user selected a variable before.               
                this.FieldVarTool.IsVisible = true;
            }
            else
            {
                // This means the user selected a fixed Tool without any variable
                this.FieldVarTool.IsVisible = false;
            }
        }

        private void OnToolFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            // Visibility is decided from the field's current value.
            if (this.FieldSelectTool.Value == "1")
            {
                this.FieldVarTool.IsVisible = true;
            }
            else
            {
                this.FieldVarTool.IsVisible = false;
            }
        }

        private void OnVarToolFieldChanged(ChildBase field, string oldValue, string newValue)
        {

        }

        protected override InlineFormParameters GenerateParamFold()
        {
            InlineFormParameters parameters = new InlineFormParameters();
            parameters.Add("IlfProvider", this.ProviderName);
            // Tool is always written; VarTool is added only when the variable entry is selected.
            parameters.Add(ToolSelection.ToolKey, this.FieldSelectTool.Value);

            if (this.FieldSelectTool.Value == "1")
            {
                parameters.Add(ToolSelection.VarToolKey, this.FieldVarTool.Value);
            }

            return parameters;
        }

        protected override string GenerateFoldComment()
        {
            // The list value minus one gives the tool number. Value "4" reads TOOL_NAME[3,] and,
            // for a fixed tool, writes the label, 3 and that name; variable mode writes the label
            // and the entered text.
            string toolText = this.GetToolDataName(int.Parse(this.FieldSelectTool.Value) - 1);

            StringBuilder stringBuilder = new StringBuilder();
            if (this.FieldSelectTool.Value == "1")
            {
                stringBuilder.AppendFormat("{0} {1}", base.Resources.GetString("IlfcVarToolLabel", new object[0]), this.FieldVarTool.Value);
            }
            else
            {
                stringBuilder.AppendFormat("{0} {1} - {2}", base.Resources.GetString("IlfcToolSelectLabel", new object[0]), (int.Parse(this.FieldSelectTool.Value) - 1), toolText);
            }
            return stringBuilder.ToString();
        }

        protected override StatementList GenerateBody()
        {
            StatementList statementList = new StatementList();
            statementList.Add(this.GenerateSimpleBody());
            return statementList;
        }
        private Call GenerateSimpleBody()
        {
            object[] values = new object[1];

            // The variable entry is emitted as an identifier. A fixed choice is emitted as the
            // list value minus one, so "4" becomes SelectTool with 3.
            if (FieldSelectTool.Value == "1")
            {
                // select variable
                values[0] = new Id(FieldVarTool.Value);
            }
            else
            {
                values[0] = Int32.Parse(FieldSelectTool.Value) - 1;
            }
            Call statement = new Call("SelectTool", values);

            return statement;
        }

        private Dictionary<string, string> ListToolData
        {
            get
            {
                // The list is filled on first access: "1" is the variable entry, then "2" to "17"
                // hold "1 - name" up to "16 - name", 17 entries in all.
                if (this.listToolData == null)
                {
                    this.listToolData = new Dictionary<string, string>();
                    this.listToolData.Add(1.ToString(), "Variable");
                    for (int j = 1; j < 17; j++)
                    {
                        string toolDataName = this.GetToolDataName(j);
                        this.listToolData.Add((j + 1).ToString(), j.ToString() + " - " + toolDataName);
                    }
                }
                return this.listToolData;
            }
        }

        private string GetToolDataName(int numToolData)
        {
            return this.GetToolDataName(numToolData.ToString());
        }

        /// <summary>
        /// Reads TOOL_NAME[n,] as a string and trims its double quotes. Any exception gives "Error"
        /// in place of the name.
        /// </summary>
        private string GetToolDataName(string numToolData)
        {
            string toolDataName = "";

            try
            {
                toolDataName = this.Variables.GetVariable<string>("", "TOOL_NAME[" + numToolData + ",]").Trim(new char[] { '"' });
            }
            catch (Exception)
            {
                toolDataName = "Error";
            }
            return toolDataName;

        }

        /// <summary>
        /// Nothing is done here; the stored values are applied by InitFieldsFromParameters when the
        /// form is displayed.
        /// </summary>
        protected override void InitializeAllParameters(InlineFormParameters parameters)
        {
        }
    }
}
