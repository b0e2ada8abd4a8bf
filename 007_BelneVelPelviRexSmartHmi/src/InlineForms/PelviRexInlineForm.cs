/*
 * Shows an inline form for one tool changer command and, when the form is accepted, writes a KRL
 * fold for it into the open module. OnDisplayInlineForm first picks the form type (Steering or
 * Control) from the provider command or a stored Type parameter. It then creates the fields for
 * that type, fills them from the fold parameters or from defaults, and generates the control.
 * OnCloseInlineForm builds the fold from four parts: a summary header, a parameter fold, a plain
 * or triggered call, and a fold end. It then inserts or replaces the text according to how the
 * form was opened. Lazily built dictionaries map KRL enum literals to list labels and to the
 * summary text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using BelneVel.Common.Technology;
using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.Common.Technology.Krl;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Krl;

namespace BelneVel.PelviRex.SmartHmi.InlineForms
{
  public class PelviRexInlineForm : InlineFormProviderBase
  {
    /// <summary>
    /// Decides which list feeds the action field, which control template is generated, which KRL
    /// call is emitted and how the summary reads.
    /// </summary>
    public FormType ToolChangerType { get; set; }
    /// <summary>
    /// Mirrors FieldOnTrigger and decides whether the trigger parameters are stored and whether the
    /// body call is wrapped in a Trigger.
    /// </summary>
    public bool ToolChangerOnTrigger { get; set; }

    /// <summary>
    /// Set by CreateFields before anything reads them. Both form types create an action field and a
    /// control field, so later code can use these two without checking the type.
    /// </summary>
    private InlineFormListField FieldTypeAction;
    private InlineFormListField FieldTypeControl;
    private InlineFormBoolField FieldOnTrigger;
    private InlineFormListField FieldTriggerDistance;
    private InlineFormIntField FieldTriggerDelay;
    /// <summary>
    /// Identify fields inside the form generator. They are separate from the parameter names below,
    /// which are stored in the KRL fold.
    /// </summary>
    private const string FieldTypeActionKey = "FieldTypeActionKey";
    private const string FieldTypeControlKey = "FieldTypeControlKey";
    private const string FieldOnTriggerKey = "FieldOnTriggerKey";
    private const string FieldTriggerDistanceKey = "FieldTriggerDistanceKey";
    private const string FieldTriggerDelayKey = "FieldTriggerDelayKey";

    /// <summary>
    /// Parameter names that GenerateParamFold writes and InitFieldsFromParameters reads back. A
    /// fold stored under other names would not prefill the fields.
    /// </summary>
    private const string TypeKey = "Type";
    private const string ActionKey = "Action";
    private const string ControlKey = "Control";
    private const string OnTriggerKey = "OnTrigger";
    private const string TriggerDistanceKey = "TriggerDistance";
    private const string TriggerDelayKey = "TriggerDelay";

    #region Initialization

    protected override void OnFirstUsing()
    {
      base.OnFirstUsing();
    }

    protected override Control OnDisplayInlineForm(InlineFormParameters parameters, object[] transferParameters)
    {
      try
      {
        // The parse ignores case, so "control" gives Control. Any text that matches no member,
        // including null, falls back to Steering.
        ToolChangerType = (FormType)System.Enum.Parse(typeof(FormType), ProviderCommand, true);
      }
      catch (System.Exception)
      {
        ToolChangerType = FormType.Steering;
      }

      // A Type stored in an existing fold overrides the provider command. If it doesn't parse, the
      // result is Steering, even when the command had given Control.
      if (parameters.ContainsKey(TypeKey))
      {
        try
        {
          ToolChangerType = (FormType)System.Enum.Parse(typeof(FormType), parameters[TypeKey], true);
        }
        catch (System.Exception)
        {
          ToolChangerType = FormType.Steering;
        }
      }

      // CreateFields must run before InitFieldsFromParameters, because the field references are
      // null until then.
      InitializeSoftKeyBar();
      CreateFields();

      InitFieldsFromParameters(parameters);
      // The template name joins the prefix with the enum name, giving ToolChangerSteering or
      // ToolChangerControl.
      return InlineFormGenerator.GenerateControl("ToolChanger" + ToolChangerType.ToString());
    }

    /// <summary>
    /// On accept, the fold is regenerated and written into the module. On cancel, only the cached
    /// field lists are dropped.
    /// </summary>
    protected override void OnCloseInlineForm(bool accept)
    {
      if (accept)
      {
        StatementList block = new StatementList();
        // The fold header carries the readable summary. The parameter fold and the body sit
        // between the header and FoldEnd.
        block.Add(new Fold { Value = GenerateFoldComment() });

        block.AddRange(GenerateParamFold());
        block.AddRange(GenerateBody());

        block.Add(new FoldEnd());

        string resultKrl = block.ToKrl();
        base.OnCloseInlineForm(accept);

        // Change replaces the whole top-level fold around the cursor with the new text.
        if (OpenReason.OpenAction == OpenActions.Change)
        {
          Module.ReplaceCurrentTopLevelFold(resultKrl);
        }
        else if (OpenReason.OpenAction == OpenActions.Edit)
        {
          // Edit finds the fold at the line where the cursor was on opening. It deletes as many
          // lines as that fold holds, starting there, and then inserts the new text at that line
          // minus one.
          BelneVel.Common.Technology.TechHandler2.FileWork.FoldModelFold foldModelFold = 
            ((BelneVel.Common.Technology.TechHandler2.FileWork.FoldModelFold)Module.FoldModel).GetFoldByLineNumber(Module.LineCursorWasOnOpening);

          Module.DeleteLines(Module.LineCursorWasOnOpening, System.Linq.Enumerable.Count(foldModelFold.Lines));
          Module.InsertLines(Module.LineCursorWasOnOpening - 1, resultKrl);
        }
        else if (Module.CursorWasOnClosedFoldOnOpening)
        {
          int newlyInsertedLineIndex = Module.InsertLinesAfterCurrentFold(resultKrl);
          Module.LineCursorIsOn = newlyInsertedLineIndex + 1;
        }
        else
        {
          // Otherwise the text is inserted at the opening line and the cursor moves one line below
          // it.
          Module.InsertLines(Module.LineCursorWasOnOpening, resultKrl);
          Module.LineCursorIsOn = Module.LineCursorWasOnOpening + 1;
        }
      }

      // These lists are rebuilt on the next access. The text dictionaries used for the summary are
      // left as they are.
      listActionToolChanger = null;
      listStateToolChanger = null;
      listControlToolChanger = null;
      listTriggerDistanceToolChanger = null;
    }
    #endregion Initialization

    #region CreateFields
    /// <summary>
    /// For Control, the action field is filled from the state list and placed after the control
    /// field; for Steering, it uses the action list and comes first. Both lists hold the same two
    /// keys, so the stored Action value means the same in either type.
    /// </summary>
    private void CreateFields()
    {
      FieldOnTrigger = InlineFormGenerator.AddBoolField(FieldOnTriggerKey, false, OnOnTriggerChanged);
      FieldOnTrigger.Label = "IlfOnTriggerLabel";


      if (ToolChangerType == FormType.Control)
      {
        FieldTypeControl = InlineFormGenerator.AddListField(FieldTypeControlKey, ListControlToolChanger, OnControlFieldChanged);
        FieldTypeControl.Label = "IlfControlLabel";
        FieldTypeControl.TranslateValues = true;
        FieldTypeControl.Translate = true;

        FieldTypeAction = InlineFormGenerator.AddListField(FieldTypeActionKey, ListStateToolChanger, OnActionFieldChanged);
        FieldTypeAction.Label = "IlfStateLabel";
        FieldTypeAction.TranslateValues = true;
        FieldTypeAction.Translate = true;
      }

      if (ToolChangerType == FormType.Steering)
      {
        FieldTypeAction = InlineFormGenerator.AddListField(FieldTypeActionKey, ListActionToolChanger, OnActionFieldChanged);
        FieldTypeAction.Label = "IlfActionLabel";
        FieldTypeAction.TranslateValues = true;
        FieldTypeAction.Translate = true;

        FieldTypeControl = InlineFormGenerator.AddListField(FieldTypeControlKey, ListControlToolChanger, OnControlFieldChanged);
        FieldTypeControl.Label = "IlfControlLabel";
        FieldTypeControl.TranslateValues = true;
        FieldTypeControl.Translate = true;
      }

      FieldTriggerDistance = InlineFormGenerator.AddListField(FieldTriggerDistanceKey, ListTriggerDistanceToolChanger, OnTriggerDistanceFieldChanged);
      FieldTriggerDistance.Label = "IlfTriggerDistanceLabel";
      FieldTriggerDistance.TranslateValues = true;
      FieldTriggerDistance.Translate = true;

      // The delay field accepts whole numbers from -5000 to 5000 and starts at 0.
      FieldTriggerDelay = InlineFormGenerator.AddIntField(FieldTriggerDelayKey, -5000, 5000, 0, OnTriggerDelayFieldChanged);
      FieldTriggerDelay.Label = "IlfTriggerDelayLabel";
    }
    #endregion CreateFields

    #region Softkeys
    private void InitializeSoftKeyBar()
    {
      SoftKeyBars["Default"].Show();
    }
    #endregion Softkeys

    #region Init Fields
    /// <summary>
    /// Each field takes its stored parameter if present, otherwise a default. This restores a fold
    /// written by GenerateParamFold.
    /// </summary>
    private void InitFieldsFromParameters(InlineFormParameters parameters)
    {
      // The same parameter was already parsed in OnDisplayInlineForm, so this gives the same type.
      // On failure the earlier value stays, with no fallback.
      if (parameters.ContainsKey(TypeKey))
      {
        try
        {
          ToolChangerType = (FormType)System.Enum.Parse(typeof(FormType), parameters[TypeKey], true);
        }
        catch (System.Exception)
        { }
      }

      if (parameters.ContainsKey(ActionKey))
      {
        FieldTypeAction.Value = parameters[ActionKey];
      }
      else
      {
        // The first action key is used as the default. It is also a key of the state list, so it
        // fits both form types.
        FieldTypeAction.Value = ListActionToolChanger.Keys.First();
      }

      if (parameters.ContainsKey(ControlKey))
      {
        FieldTypeControl.Value = parameters[ControlKey];
      }
      else
      {
        FieldTypeControl.Value = ListControlToolChanger.Keys.First();
      }

      if (parameters.ContainsKey(OnTriggerKey))
      {
        // bool.Parse accepts the "True" or "False" that bool.ToString wrote, in any case. Any
        // other text throws.
        FieldOnTrigger.Value = bool.Parse(parameters[OnTriggerKey]);
      }
      else
      {
        FieldOnTrigger.Value = false;
      }

      ToolChangerOnTrigger = FieldOnTrigger.Value;

      // Distance and delay are restored only when the trigger is on. Otherwise they are reset to
      // their defaults and hidden, matching OnOnTriggerChanged.
      if (parameters.ContainsKey(TriggerDistanceKey) && ToolChangerOnTrigger)
      {
        FieldTriggerDistance.Value = parameters[TriggerDistanceKey];
        FieldTriggerDistance.IsVisible = true;
      }
      else
      {
        FieldTriggerDistance.Value = ListTriggerDistanceToolChanger.Keys.First();
        FieldTriggerDistance.IsVisible = false;
      }

      if (parameters.ContainsKey(TriggerDelayKey) && ToolChangerOnTrigger)
      {
        // int.Parse throws if the stored delay is not a whole number.
        FieldTriggerDelay.Value = int.Parse(parameters[TriggerDelayKey]);
        FieldTriggerDelay.IsVisible = true;
      }
      else
      {
        FieldTriggerDelay.Value = 0;
        FieldTriggerDelay.IsVisible = false;
      }
    }
    #endregion Init Fields

    #region Field Changed Handler
    /// <summary>
    /// Nothing happens on change, because the field values are read directly when the code is
    /// generated.
    /// </summary>
    private void OnActionFieldChanged(ChildBase field, string oldValue, string newValue)
    {

    }

    private void OnControlFieldChanged(ChildBase field, string oldValue, string newValue)
    {

    }

    /// <summary>
    /// Keeps the flag and the visibility of the two trigger fields in step with the checkbox. The
    /// values stay as they are while hidden.
    /// </summary>
    private void OnOnTriggerChanged(ChildBase field, bool oldValue, bool newValue)
    {
      ToolChangerOnTrigger = newValue;
      FieldTriggerDelay.IsVisible = ToolChangerOnTrigger;
      FieldTriggerDistance.IsVisible = ToolChangerOnTrigger;
    }

    private void OnTriggerDistanceFieldChanged(ChildBase field, string oldValue, string newValue)
    {

    }

    private void OnTriggerDelayFieldChanged(ChildBase field, int oldValue, int newValue)
    {

    }
    #endregion Field Changed Handler

    #region [Bottom Window] Code Generation
    /// <summary>
    /// Provider, Type, OnTrigger, Action and Control are always stored; distance and delay only
    /// when triggered. For example, an untriggered Steering form stores IlfProvider, Type=Steering,
    /// OnTrigger=False, Action=#Clamp, Control=#ControlStatic.
    /// </summary>
    private StatementList GenerateParamFold()
    {
      StatementList block = new StatementList();
      InlineFormParameters parameters = new InlineFormParameters();
      parameters.Add("IlfProvider", this.ProviderName);
      parameters.Add(TypeKey, ToolChangerType.ToString());
      parameters.Add(OnTriggerKey, ToolChangerOnTrigger.ToString());
      parameters.Add(ActionKey, FieldTypeAction.Value);
      parameters.Add(ControlKey, FieldTypeControl.Value);

      if (ToolChangerOnTrigger)
      {
        parameters.Add(TriggerDistanceKey, FieldTriggerDistance.Value);
        parameters.Add(TriggerDelayKey, FieldTriggerDelay.Value.ToString());
      }

      block.Add(parameters, "ToolChangerStart", "ToolChangerEnd");
      return block;
    }

    /// <summary>
    /// Builds the summary from the text dictionaries. A Steering clamp with static control and
    /// trigger at end, delay 200, gives "ToolChangerSteering  Action:'Clamp ToolChanger'
    /// Control:'Static' Trigger:End Delay:200".
    /// </summary>
    private string GenerateFoldComment()
    {
      string result = "";

      string providerName = "ToolChanger" + ToolChangerType.ToString();
      // Action and state texts are both looked up by the action field value, so the two text
      // dictionaries must share the action list's keys, or the lookup throws.
      string textAction = TextActionsToolChanger[FieldTypeAction.Value];
      string textState = TextStatesToolChanger[FieldTypeAction.Value];
      string textControl = TextControlsToolChanger[FieldTypeControl.Value];
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      if (ToolChangerType == FormType.Steering)
      {
        sb.AppendFormat("{0}  Action:'{1}' Control:'{2}'", providerName, textAction, textControl);
      }
      if (ToolChangerType == FormType.Control)
      {
        sb.AppendFormat("{0} Name:'{2}' Control:'{2}' State:'{1}'", providerName, textState, textControl);
      }

      if (ToolChangerOnTrigger)
      {
        string textTriggerDistance = TextTriggerDistancesToolChanger[FieldTriggerDistance.Value];
        sb.AppendFormat(" Trigger:{0} Delay:{1}", textTriggerDistance, FieldTriggerDelay.Value);
      }

      result = sb.ToString();

      return result;
    }

    /// <summary>
    /// Picks one of four bodies from the form type and the trigger flag. A triggered body is one
    /// Trigger statement that wraps the same call, with triggered set to true.
    /// </summary>
    private StatementList GenerateBody()
    {
      StatementList result = new StatementList();
      switch (ToolChangerType)
      {
        case FormType.Control:
          if (ToolChangerOnTrigger)
          {
            result.AddRange(GenerateBodyTriggerControl());
          }
          else
          {
            result.Add(GenerateBodySimpleControl());
          }
          break;
        case FormType.Steering:
          if (ToolChangerOnTrigger)
          {
            result.AddRange(GenerateBodyTriggerSteering());
          }
          else
          {
            result.Add(GenerateBodySimpleSteering());
          }
          break;
      }

      return result;
    }

    private Call GenerateBodySimpleSteering(bool triggered = false)
    {
      // The selected enum literals, such as #Clamp, are emitted as identifiers, not as strings.
      Call result = new Call("ToolChangerSteering", new Id(FieldTypeAction.Value), new Id(FieldTypeControl.Value), triggered);

      return result;
    }

    private StatementList GenerateBodyTriggerSteering()
    {
      StatementList result = new StatementList();
      Call triggeredCall = GenerateBodySimpleSteering(true);
      // The distance key "0" or "1" is parsed as a double, and the delay field's integer is passed
      // on as it is.
      Trigger trigger = new Trigger(true, double.Parse(FieldTriggerDistance.Value), FieldTriggerDelay.Value, triggeredCall);
      result.Add(trigger);

      return result;
    }

    private Call GenerateBodySimpleControl(bool triggered = false)
    {
      // Unlike the steering call, this call takes a fifth argument, the fixed identifier 1.
      Call result = new Call("ToolChangerControl", new Id(FieldTypeAction.Value), new Id(FieldTypeControl.Value), triggered, new Id("1"));

      return result;
    }

    private StatementList GenerateBodyTriggerControl()
    {
      StatementList result = new StatementList();
      Call triggeredCall = GenerateBodySimpleControl(true);
      Trigger trigger = new Trigger(true, double.Parse(FieldTriggerDistance.Value), FieldTriggerDelay.Value, triggeredCall);
      result.Add(trigger);

      return result;
    }
    #endregion BottomWindow(Code) Generation

    #region Dictionary for Fields
    /// <summary>
    /// Keys are the KRL literals stored in the fold and emitted in the call. Values are the labels
    /// given to list fields that have TranslateValues set.
    /// </summary>
    private Dictionary<string, string> listActionToolChanger;
    private Dictionary<string, string> ListActionToolChanger
    {
      get
      {
        if (listActionToolChanger == null)
        {
          listActionToolChanger = new Dictionary<string, string>();
          listActionToolChanger.Add("#Clamp", "ActionClampToolChanger");
          listActionToolChanger.Add("#UnClamp", "ActionUnClampToolChanger");
        }
        return listActionToolChanger;
      }
    }

    private Dictionary<string, string> listStateToolChanger;
    private Dictionary<string, string> ListStateToolChanger
    {
      get
      {
        if (listStateToolChanger == null)
        {
          listStateToolChanger = new Dictionary<string, string>();
          listStateToolChanger.Add("#Clamp", "StateClampToolChanger");
          listStateToolChanger.Add("#UnClamp", "StateUnClampToolChanger");
        }
        return listStateToolChanger;
      }
    }

    private Dictionary<string, string> listControlToolChanger;
    private Dictionary<string, string> ListControlToolChanger
    {
      get
      {
        if (listControlToolChanger == null)
        {
          listControlToolChanger = new Dictionary<string, string>();
          listControlToolChanger.Add("#ControlStatic", "ControlControlStatic");
          listControlToolChanger.Add("#ControlDynamic", "ControlControlDynamic");
          listControlToolChanger.Add("#UnControlled", "ControlUnControlled");
          listControlToolChanger.Add("#Simulation", "ControlSimulation");
        }
        return listControlToolChanger;
      }
    }

    private Dictionary<string, string> listTriggerDistanceToolChanger;
    private Dictionary<string, string> ListTriggerDistanceToolChanger
    {
      get
      {
        if (listTriggerDistanceToolChanger == null)
        {
          listTriggerDistanceToolChanger = new Dictionary<string, string>();
          // These keys are parsed with double.Parse when a trigger is generated, so they must stay
          // numeric.
          listTriggerDistanceToolChanger.Add("0", "TriggerDistanceStart");
          listTriggerDistanceToolChanger.Add("1", "TriggerDistanceEnd");
        }
        return listTriggerDistanceToolChanger;
      }
    }



    /// <summary>
    /// Keys must match the field lists, because GenerateFoldComment indexes these dictionaries with
    /// the field values.
    /// </summary>
    private Dictionary<string, string> textActionsToolChanger;
    private Dictionary<string, string> TextActionsToolChanger
    {
      get
      {
        if (textActionsToolChanger == null)
        {
          textActionsToolChanger = new Dictionary<string, string>();
          textActionsToolChanger.Add("#Clamp", "Clamp ToolChanger");
          textActionsToolChanger.Add("#UnClamp", "UnClamp ToolChanger");
        }
        return textActionsToolChanger;
      }
    }

    private Dictionary<string, string> textStatesToolChanger;
    private Dictionary<string, string> TextStatesToolChanger
    {
      get
      {
        if (textStatesToolChanger == null)
        {
          textStatesToolChanger = new Dictionary<string, string>();
          textStatesToolChanger.Add("#Clamp", "ToolChanger Clamped");
          textStatesToolChanger.Add("#UnClamp", "ToolChanger UnClamped");
        }
        return textStatesToolChanger;
      }
    }

    private Dictionary<string, string> textControlsToolChanger;
    private Dictionary<string, string> TextControlsToolChanger
    {
      get
      {
        if (textControlsToolChanger == null)
        {
          textControlsToolChanger = new Dictionary<string, string>();
          textControlsToolChanger.Add("#ControlStatic", "Static");
          textControlsToolChanger.Add("#ControlDynamic", "Static Dynamic");
          textControlsToolChanger.Add("#UnControlled", "UnControlled");
          textControlsToolChanger.Add("#Simulation", "Simuled");
        }
        return textControlsToolChanger;
      }
    }

    private Dictionary<string, string> textTriggerDistancesToolChanger;
    private Dictionary<string, string> TextTriggerDistancesToolChanger
    {
      get
      {
        if (textTriggerDistancesToolChanger == null)
        {
          textTriggerDistancesToolChanger = new Dictionary<string, string>();
          textTriggerDistancesToolChanger.Add("0", "Start");
          textTriggerDistancesToolChanger.Add("1", "End");
        }
        return textTriggerDistancesToolChanger;
      }
    }
    #endregion Dictionary for Fields
  }

  /// <summary>
  /// Steering is also the fallback whenever a type text cannot be parsed.
  /// </summary>
  public enum FormType
  {
    Steering = 0,
    Control = 1
  }
}
