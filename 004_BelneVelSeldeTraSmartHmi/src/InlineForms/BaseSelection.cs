/*
 * Lets the user pick one of 32 fixed bases or a base given by a variable, and writes the choice
 * into the editor as a fold that calls SelectBase. OnDisplayInlineForm builds a list field and a
 * text field, then fills them from the parameters of an existing fold. The list value decides
 * whether the text field is shown. CanCloseInlineForm checks the variable entry before closing is
 * allowed. OnCloseInlineForm builds the fold from GenerateFoldComment, GenerateParamFold and
 * GenerateBody, turns it into KRL and inserts or replaces it in the module, while base names read
 * from Base_NAME are cached in listBaseData until then.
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
  public class BaseSelection : WopInlineFormBase
  {
    // fields
    private InlineFormListField FieldSelectBase;
    /// <summary>
    /// Holds a variable name or a number, and is shown only while the list value is "1".
    /// </summary>
    private InlineFormTextField FieldVarBase;

    // constants
    private const string FieldSelectBaseKey = "FieldSelectBaseKey";
    /// <summary>
    /// These are the parameter names under which the fold stores the list value and, in variable
    /// mode only, the text that was entered.
    /// </summary>
    private const string BaseKey = "Base";
    private const string VarBaseKey = "VarBase";

    // data
    private Dictionary<string, string> listBaseData;

    protected override void OnFirstUsing()
    {
      base.OnFirstUsing();
    }

    protected override Control OnDisplayInlineForm(InlineFormParameters parameters, object[] transferParameters)
    {
      base.SoftKeyBars["Default"].Show();

      // CreateFields must run first, because it fills listBaseData through ListBaseData and
      // InitFieldsFromParameters then reads that field directly.
      this.CreateFields();
      this.InitFieldsFromParameters(parameters);

      return this.InlineFormGenerator.GenerateControl("");
    }

    protected override bool CanCloseInlineForm()
    {
      // Only variable mode is checked; a fixed base picked from the list is accepted as it is.
      if (this.FieldSelectBase.Value == "1")
      {
        if (string.IsNullOrEmpty(this.FieldVarBase.Value))
        {
          MessageBoxButtons messageBoxResult =
            base.Messages.ShowMessageBox("SeldeTraName",
            "MessageBaseVarNameEmpty",
            MessageBoxButtons.OK,
            MessageBoxSymbols.Information);

          return false;
        }

        // Text that parses as a number must be a whole base number from 1 to 32. "3" passes, while
        // "2.5" or "40" shows the message and keeps the form open; parsing follows the current
        // culture.
        if (this.IsFloat())
        {
          if (Convert.ToSingle(FieldVarBase.Value) % 1 != 0 || Convert.ToSingle(FieldVarBase.Value) < 1
                  || Convert.ToSingle(FieldVarBase.Value) > 32)
          {
            MessageBoxButtons messageBoxResult =
              base.Messages.ShowMessageBox("SeldeTraName",
              "MessageBaseVarNameNull",
              MessageBoxButtons.OK,
              MessageBoxSymbols.Information);

            return false;
          }
        }
        else
        {
          // Any other text is treated as a variable name. If reading it from the controller as a
          // string throws, the name is rejected with the same message.
          try
          {
            base.Variables.GetVariable<string>(this.FieldVarBase.Value);
          }
          catch
          {
            MessageBoxButtons messageBoxResult =
              base.Messages.ShowMessageBox("SeldeTraName",
              "MessageBaseVarNameNull",
              MessageBoxButtons.OK,
              MessageBoxSymbols.Information);

            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Returns true when the variable text converts to a float; any conversion exception, such as a
    /// bad format or an overflow, gives false.
    /// </summary>
    protected bool IsFloat()
    {

      try
      {
        Convert.ToSingle(FieldVarBase.Value);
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
        // The fold opens with the readable comment, then holds the parameter block between the
        // BaseSelectStart and BaseSelectEnd markers, then the SelectBase call and the fold end,
        // and the whole list is turned into KRL text before CloseWithoutBaseFold runs.
        list.Add(new Krl.Fold { Value = GenerateFoldComment() });
        list.Add(GenerateParamFold(), "BaseSelectStart", "BaseSelectEnd");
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
          // When the current fold is being edited, the top-level fold is replaced in place with
          // the new text.
          Module.ReplaceCurrentTopLevelFold(newKrl);
        }
        else if (OpenReason.OpenAction == OpenActions.EditOtherFold)
        {
          // When another fold is being edited, the fold at the cursor's opening line is looked up.
          // Its lines are deleted from that line on, and the new text is inserted at the line
          // index before it.
          FoldModelFold existingFold =
            Module.FoldModel.GetFoldByLineNumber(Module.LineCursorWasOnOpening);
          Module.DeleteLines(Module.LineCursorWasOnOpening, existingFold.Lines.Count());
          Module.InsertLines(Module.LineCursorWasOnOpening - 1, newKrl);
        }
        else
        {
          // For a new entry on a closed fold, the text goes after that fold and the cursor moves
          // to the line after the returned number. Otherwise the text goes at the cursor line and
          // the cursor moves one line below it.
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
      // This runs whether or not the form was accepted, so the next display rebuilds the list and
      // reads the base names from the controller again.
      this.listBaseData = null;
    }

    private void CreateFields()
    {
      // The list is filled from ListBaseData, and its change handler shows or hides the variable
      // text field.
      this.FieldSelectBase = this.InlineFormGenerator.AddListField(BaseSelection.FieldSelectBaseKey, this.ListBaseData, new Action<ChildBase, string, string>(this.OnBaseFieldChanged));
      this.FieldSelectBase.Label = ("IlfBaseSelectLabel");
      this.FieldSelectBase.TranslateValues = true;
      this.FieldSelectBase.Translate = true;
      this.FieldVarBase = this.InlineFormGenerator.AddTextField("FieldVarBase", "", ("IlfByVariable"), new Action<ChildBase, string, string>(this.OnVarBaseFieldChanged));
      // Variable entries are limited to 24 characters.
      this.FieldVarBase.MaxLength = 24;
    }

    private void InitFieldsFromParameters(InlineFormParameters parameters)
    {
      if (parameters.ContainsKey(BaseSelection.VarBaseKey))
      {
        this.FieldVarBase.Value = parameters[BaseSelection.VarBaseKey];
      }

      if (parameters.ContainsKey(BaseSelection.BaseKey))
      {
        this.FieldSelectBase.Value = parameters[BaseSelection.BaseKey];
      }
      else
      {
        // With no stored Base value, the second key of the dictionary is picked; for the list as
        // built that is "2", fixed base 1, not variable mode.
        this.FieldSelectBase.Value = this.listBaseData.Keys.Skip(1).First();
      }

      if (this.FieldSelectBase.Value == "1")
      {
        // This means the user selected a variable before.               
        this.FieldVarBase.IsVisible = true;
      }
      else
      {
        // This means the user selected a fixed Base without any variable
        this.FieldVarBase.IsVisible = false;
      }
    }

    private void OnBaseFieldChanged(ChildBase field, string oldValue, string newValue)
    {
      // Visibility follows the field's current value, the same test InitFieldsFromParameters uses.
      if (this.FieldSelectBase.Value == "1")
      {
        this.FieldVarBase.IsVisible = true;
      }
      else
      {
        this.FieldVarBase.IsVisible = false;
      }
    }

    private void OnVarBaseFieldChanged(ChildBase field, string oldValue, string newValue)
    {

    }

    /// <summary>
    /// Base is always stored, but VarBase only in variable mode, so a fold saved for a fixed base
    /// carries no variable text.
    /// </summary>
    protected override InlineFormParameters GenerateParamFold()
    {
      InlineFormParameters parameters = new InlineFormParameters();
      parameters.Add("IlfProvider", this.ProviderName);
      parameters.Add(BaseSelection.BaseKey, this.FieldSelectBase.Value);

      if (this.FieldSelectBase.Value == "1")
      {
        parameters.Add(BaseSelection.VarBaseKey, this.FieldVarBase.Value);
      }

      return parameters;
    }

    protected override string GenerateFoldComment()
    {
      // The list value minus one gives the base number. For value "5" this reads Base_NAME[4,] and
      // writes the label, 4 and that name, while variable mode writes the label and the entered
      // text.
      string baseText = this.GetBaseDataName(int.Parse(this.FieldSelectBase.Value) - 1);

      StringBuilder stringBuilder = new StringBuilder();
      if (this.FieldSelectBase.Value == "1")
      {
        stringBuilder.AppendFormat("{0} {1}", base.Resources.GetString("IlfcVarBaseLabel", new object[0]), this.FieldVarBase.Value);
      }
      else
      {
        stringBuilder.AppendFormat("{0} {1} - {2}", base.Resources.GetString("IlfcBaseSelectLabel", new object[0]), (int.Parse(this.FieldSelectBase.Value) - 1), baseText);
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

      // Variable mode passes the entered text as an identifier. Otherwise the list value minus one
      // is passed as an integer, so "5" produces SelectBase with 4.
      if (FieldSelectBase.Value == "1")
      {
        // select variable
        values[0] = new Id(FieldVarBase.Value);
      }
      else
      {
        values[0] = Int32.Parse(FieldSelectBase.Value) - 1;
      }
      Call statement = new Call("SelectBase", values);

      return statement;
    }

    private Dictionary<string, string> ListBaseData
    {
      get
      {
        // The list is built on first access. Key "1" is the variable entry, and keys "2" to "33"
        // hold "1 - name" through "32 - name", 33 entries in all, each name read from the
        // controller.
        if (this.listBaseData == null)
        {
          this.listBaseData = new Dictionary<string, string>();
          this.listBaseData.Add(1.ToString(), "Variable");
          for (int j = 1; j < 33; j++)
          {
            string baseDataName = this.GetBaseDataName(j);
            this.listBaseData.Add((j + 1).ToString(), j.ToString() + " - " + baseDataName);
          }
        }
        return this.listBaseData;
      }
    }

    private string GetBaseDataName(int numBaseData)
    {
      return this.GetBaseDataName(numBaseData.ToString());
    }

    /// <summary>
    /// Reads Base_NAME[n,] as a string and trims the double quotes from both ends. Any exception
    /// during the read returns "Error", so the list entry is still created.
    /// </summary>
    private string GetBaseDataName(string numBaseData)
    {
      string baseDataName = "";

      try
      {
        baseDataName = this.Variables.GetVariable<string>("", "Base_NAME[" + numBaseData + ",]").Trim(new char[] { '"' });
      }
      catch (Exception)
      {
        baseDataName = "Error";
      }
      return baseDataName;

    }

    /// <summary>
    /// Left empty; stored parameters are read in InitFieldsFromParameters during
    /// OnDisplayInlineForm instead.
    /// </summary>
    protected override void InitializeAllParameters(InlineFormParameters parameters)
    {
    }
  }
}
