/*
 * Provides an inline form that inserts or edits a message instruction (dialog, notify, state, quit
 * or delete-state) in a program module, and keeps the message texts in a shared KXR text module.
 * On display, InitFormInitialParameters fills a MessParamClass from the stored fold keys, the
 * fields are created, and InitFieldsFromParameters loads the texts for the chosen number and
 * language. Change handlers copy values between the fields and that parameters object while
 * refresh is suspended. On accept, the texts are written back and saved, then a fold holding a
 * comment, a parameter fold and the KRL calls is generated and placed according to how the form
 * was opened. The parameters object and LangFullCode are shared state that every read and write
 * goes through.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using BelneVel.Common.ResourceAccess;
using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.Common.Technology.Krl;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Common.Technology.TechHandler2.FileWork;
using BelneVel.Krl;
using BelneVel.SmartHMI.UIFramework.Configuration;
using BelneVel.WopCore.SmartHmi.ViewModels;
using BelneVel.Common.XmlResources.RuntimeClient;
using BelneVel.Common.XmlResources.Model;
using BelneVel.WopCore.SmartHmi.HelperClass;

namespace BelneVel.WopCore.SmartHmi.InlineForms
{
    /// <summary>
    /// Form provider whose ProviderCommand string names a FormType value, which selects the kind of
    /// message instruction being edited.
    /// </summary>
    public class WopMessageInlineForm  : InlineFormProviderBase
    {
        #region Private fields

        InlineFormListField FieldMessageType;
        InlineFormIntField FieldMessageNum;
        /// <summary>
        /// Number picker listing 1 to 100 with a preview of each text; it is only made visible for
        /// DelStateMessage, where it replaces the plain number field.
        /// </summary>
        InlineFormListField FieldMessageNumList;
        InlineFormListField FieldLanguageList;
        InlineFormTextField FieldMessageText;
        InlineFormParameterListButton FieldMessageParams;
        InlineFormParameterListButton FieldMessageSks;
        /// <summary>
        /// IETF language tag, for example "en-US", used for every text read from or written to the
        /// KXR module; it starts as the current UI culture and changes only through the language
        /// list.
        /// </summary>
        string LangFullCode;

        const string FieldMessageTypeKey = "FieldMessageTypeKey";
        const string FieldMessageNumKey = "FieldMessageNumKey";
        const string FieldMessageNumListKey = "FieldMessageNumListKey";
        const string FieldLanguageListKey = "FieldLanguageListKey";
        const string FieldMessageTextKey = "FieldMessageTextKey";
        const string FieldMessageSksKey = "FieldMessageSksKey";
        const string GroupDialogSksKey = "GroupDialogSksKey";
        /// <summary>
        /// Prefixes get the slot number appended to name the answer and parameter fields, for
        /// example FieldDialogSkKey3 or FieldMessageParamKey2.
        /// </summary>
        const string FieldDialogSkPrefixKey = "FieldDialogSkKey";
        const string LabelDialogSkPrefixKey = "LabelDialogSkPrefix";
        const string FieldMessageParametersKey = "FieldMessageParametersKey";
        const string GroupMessageParametersKey = "GroupMessageParametersKey";
        const string FieldMessageParameterPrefixKey = "FieldMessageParamKey";
        const string LabelMessageParameterPrefixKey = "LabelMessageParameterPrefix";
        /// <summary>
        /// Working copy of the instruction's settings, created anew on each display; fields and KXR
        /// texts are synchronised only through this object.
        /// </summary>
        MessParamClass parameters;

        /// <summary>
        /// Lazily built static lookups shared by every instance of the form; keys are FormType
        /// names or IETF tags.
        /// </summary>
        private static Dictionary<string,string> listTypeField;
        private static Dictionary<string,string> listFunctionsField;
        private static Dictionary<string, string> listLanguageField;

        #endregion

        #region Override Base Class methods
        /// <summary>
        /// Refuses a dialog message form when a program is selected and the form is opened through
        /// a select action, showing a stop message box instead; every other case defers to the base
        /// check. ProviderCommand must parse as a FormType name or Enum.Parse throws.
        /// </summary>
        protected override bool CanOpenInlineForm()
        {
            FormType type = (FormType)Enum.Parse(typeof(FormType), ProviderCommand);
            if (Module.IsProgramSelected && OpenReason.OpenAction == OpenActions.Select)
            {
                if (type == FormType.DialogMessage)
                {
                    Messages.ShowMessageBoxFromModule("WopCore","ILFWopCoreMessage", "ILFCantOpenDialInSelectText", MessageBoxButtons.Ok,MessageBoxSymbols.Stop);
                    return false;
                }   
            }

            return base.CanOpenInlineForm();
        }

        protected override Control OnDisplayInlineForm(InlineFormParameters parameters, params object[] transferParameters)
        {
            // The parameters must exist first, because the field change handlers and
            // InitFieldsFromParameters read them; all fields must then exist before
            // InitFieldsFromParameters sets their values and visibility.
            InitFormInitialParameters(parameters);

            // on affiche la barre de softkey
            SoftKeyBars["Default"].Show();

            FieldMessageType = InlineFormGenerator.AddListField(FieldMessageTypeKey, ListTypeField, OnTypeFieldChanged);

            // InitFieldsFromParameters later overwrites this value with the chosen number and sets
            // Max to 99 for dialog messages.
            FieldMessageNum = InlineFormGenerator.AddIntField(FieldMessageNumKey,1,100,0, OnNumberFieldChanged);
            FieldMessageNum.Label = "MessageNumberLabel";

            FieldLanguageList = InlineFormGenerator.AddListField(FieldLanguageListKey, ListLanguageField, OnLanguageFieldChanged);
            FieldLanguageList.Label = "MessageLangLabel";

            // The preview list is read from the KXR texts in the current language at this moment,
            // one entry per number from "1" to "100".
            FieldMessageNumList = InlineFormGenerator.AddListField(FieldMessageNumListKey, BuildNumAndTextList(), OnNumberListFieldChanged);
            FieldMessageNumList.Label = "MessageNumberLabel";

            FieldMessageText = InlineFormGenerator.AddTextField(FieldMessageTextKey, "");
            FieldMessageText.Label = "MessageTextLabel";

            FieldMessageSks = InlineFormGenerator.AddParameterListButton(FieldMessageSksKey);
            FieldMessageSks.Value = "Answers";

            // Seven answer fields named FieldDialogSkKey1 to FieldDialogSkKey7, each capped at 88
            // characters, with labels such as "<prefix> 3:".
            var groupSks = FieldMessageSks.ParameterList.AddGroup(GroupDialogSksKey);
            groupSks.Label = "GroupAnswersMessage";
            for (int i = 1; i <= 7; i++)
            {
                InlineFormTextField fieldSk = groupSks.AddTextField(string.Format("{0}{1}", FieldDialogSkPrefixKey, i), "", Resources.GetString("WopCore#LabelDialogSkPrefix" ) + string.Format(" {0}:", i));
                fieldSk.MaxLength = 88;
            }

            FieldMessageParams = InlineFormGenerator.AddParameterListButton(FieldMessageParametersKey);
            FieldMessageParams.Value = "Parameters";

            var groupPara = FieldMessageParams.ParameterList.AddGroup(GroupMessageParametersKey);
            groupPara.Label = "GroupMessageParameters";
            // Three parameter fields named FieldMessageParamKey1 to FieldMessageParamKey3, with
            // translation turned off.
            for (int i = 1; i <= 3; i++)
            {
                InlineFormTextField fieldPara = groupPara.AddTextField(string.Format("{0}{1}", FieldMessageParameterPrefixKey, i), "", Resources.GetString("WopCore#LabelMessageParameterPrefix") + string.Format(" {0}:",  i));
                fieldPara.Translate = false;
            }

            InitFieldsFromParameters();

            // The title resource key is built from the type name, so QuitMessage gives
            // "WopCore#QuitMessageTitle".
            return InlineFormGenerator.GenerateControl(this.Resources.GetString("WopCore#"+this.parameters.MessageType.ToString()+"Title"));
        }

        

        /// <summary>
        /// On accept the steps run in a fixed order: fields are copied into the parameters, a
        /// dialog without answers gets "Ok" as its first answer, the texts are saved to the KXR
        /// module, and only then is the KRL built, so the fold comment and the calls see the final
        /// values.
        /// </summary>
        protected override void OnCloseInlineForm(bool accept)
        {
            // Annulation User
            if (!accept)
                return;

            // Sauvegarde des champs pour metrre a jour les listes et afficher les resultats s il y a eu changement
            UpdateParametersFromFields();

            // Verification de conformite (pour pas perdre de message)
            CheckConform();

            // On sauvegarde le message
            WriteKxrText();

            // The result is one fold: the comment header, a parameter fold holding the settings so
            // the form can be reopened with them, the body calls, then the fold end.
            StatementList toGenerate = new StatementList();
            toGenerate.Add(new Fold { Value = GenerateFoldComment() });
            toGenerate.AddRange(GenerateParamFold());
            toGenerate.AddRange(GenerateBody());
            toGenerate.Add(new FoldEnd());
            // The answer SWITCH is placed after the fold end and is only added for a select action
            // on a dialog, never for Change or RepeatLast.
            if (OpenReason.OpenAction == OpenActions.Select && parameters.MessageType == FormType.DialogMessage)
            {
                toGenerate.AddRange(GenerateSwitchCaseUserForDialog());
            }
          
            // The KRL text is produced before the base close runs, and inserted into the module
            // afterwards.
            string text = toGenerate.ToKrl();

            base.OnCloseInlineForm(accept);

            if (OpenReason.OpenAction == OpenActions.RepeatLast)
            {
                // RepeatLast swaps the current top-level fold for the newly built text.
                Module.ReplaceCurrentTopLevelFold(text);
            }
            else if (OpenReason.OpenAction == OpenActions.Change)
            {
                // on recupere l'instruction pour supprimer son texte
                var fold = (FoldModelFold)Module.FoldModel.GetFoldByLineNumber(Module.LineCursorWasOnOpening);
                // Change removes the old fold's lines starting at the line the cursor was on, then
                // inserts the new text at the position one above so it takes the old fold's place.
                Module.DeleteLines(Module.LineCursorWasOnOpening, fold.Lines.Count());

                // on écrit le résultat du formulaire
                Module.InsertLines(Module.LineCursorWasOnOpening - 1, text);
            }
            else if (Module.CursorWasOnClosedFoldOnOpening)
            {
                // When the cursor sat on a closed fold, the text goes after that fold and the
                // cursor moves to the line past the returned end line.
                int endLine = Module.InsertLinesAfterCurrentFold(text);
                Module.LineCursorIsOn = endLine + 1;
            }
            else
            {
                // Otherwise the text goes in at the opening line and the cursor moves one line
                // down.
                Module.InsertLines(Module.LineCursorWasOnOpening, text);
                Module.LineCursorIsOn = Module.LineCursorWasOnOpening + 1;
            }
        }
        #endregion

        #region Field Controls Event

        /// <summary>
        /// Empty values and the type already set are ignored; any other value is parsed as a
        /// FormType name and the field visibility is switched to match.
        /// </summary>
        private void OnTypeFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            if (!string.IsNullOrEmpty(newValue) && newValue != parameters.MessageType.ToString())
            {
                parameters.MessageType = (FormType)Enum.Parse(typeof(FormType), newValue);
                ShowMaskByType();
            }
        }

        /// <summary>
        /// Only a real change of number reloads the texts, which stops the field writes inside
        /// OnNumChange from looping back through this handler.
        /// </summary>
        private void OnNumberFieldChanged(ChildBase field, int oldValue, int newValue)
        {
            if (parameters.MessageNumber != newValue)
            {
                parameters.MessageNumber = newValue;
                OnNumChange();
            }
        }

        /// <summary>
        /// The list value is the number as a string, for example "12"; it is parsed, the texts for
        /// that number are reloaded, and the plain number field is set to match.
        /// </summary>
        private void OnNumberListFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            if (parameters.MessageNumber.ToString() != newValue)
            {
                parameters.MessageNumber = int.Parse(newValue);
                OnNumChange();
                FieldMessageNum.Value = int.Parse(newValue);
            }
        }

        /// <summary>
        /// Before the language switches, the texts typed so far are saved under the old language
        /// and any open parameter list is closed; then LangFullCode changes and the new language's
        /// texts are loaded. With this order an edit is always stored under the language it was
        /// typed in.
        /// </summary>
        private void OnLanguageFieldChanged(ChildBase field, string oldValue, string newValue)
        {
            if (LangFullCode != newValue)
            {
                UpdateParametersFromFields();
                WriteKxrText();
                InlineFormGenerator.CloseVisibleParameterList();

                LangFullCode = newValue;
                
                InlineFormGenerator.SuspendRefreshInlineForm();
                ReadKxrText();
                UpdateFieldsFromParameters();
                InlineFormGenerator.ResumeRefreshInlineForm();
            }
        }

        /// <summary>
        /// Keeps both number fields equal to parameters.MessageNumber, reloads that number's texts
        /// into the fields, then enables the text, answer and parameter fields only for numbers
        /// above 0.
        /// </summary>
        private void OnNumChange()
        {
            // Ca vient de la liste deroulante on met à jour l'int value souhaitée    
            try
            {
                // on a besoin de ces valeurs pour afficher le radio button et les interdire mais on ne veut pas de recursion infinie
                InlineFormGenerator.SuspendRefreshInlineForm();
                FieldMessageNumList.Value = parameters.MessageNumber.ToString();
                FieldMessageNum.Value = parameters.MessageNumber;
                ReadKxrText();
                UpdateFieldsFromParameters();
                InlineFormGenerator.ResumeRefreshInlineForm();
            }
            catch (Exception)
            {
            }

            // These lines run even when the block above fails; a number of 0 disables all three
            // fields.
            FieldMessageText.IsEnabled = (parameters.MessageNumber > 0);
            FieldMessageSks.IsEnabled = (parameters.MessageNumber > 0);
            FieldMessageParams.IsEnabled = (parameters.MessageNumber > 0);
        }
        #endregion

        #region Forms Parameters methods

        /// <summary>
        /// Fills the parameters from the stored fold keys: MsgType (else ProviderCommand, else
        /// NotifyMessage), MsgNumber (else the first free KXR number), MsgDlgSk1 to MsgDlgSk7 and
        /// MsgParam1 to MsgParam3.
        /// </summary>
        private void InitFormInitialParameters(InlineFormParameters initialParameters)
        {
            parameters = new MessParamClass(this);
            // Set before any GetUiText call below, because every text lookup uses this language.
            LangFullCode = CultureSwitch.CurrentCulture.IetfLanguageTag;
            
            
            if (initialParameters.ContainsKey("MsgType"))
            {
                // A stored type that is not a FormType name makes Enum.Parse throw.
                parameters.MessageType = (FormType)Enum.Parse(typeof(FormType), initialParameters["MsgType"]);
            }
            else
            {
                if (string.IsNullOrEmpty(ProviderCommand))
                    parameters.MessageType = FormType.NotifyMessage;
                else
                    parameters.MessageType = (FormType)Enum.Parse(typeof(FormType), ProviderCommand);
            }

            if (initialParameters.ContainsKey("MsgNumber"))
            {
                int i = 0;
                // A MsgNumber that is not an integer, such as "abc", falls back to the first free
                // number just like a missing key.
                if (int.TryParse(initialParameters["MsgNumber"], out i))
                {
                    parameters.MessageNumber = i;
                }
                else
                {
                    parameters.MessageNumber = GetFirstEmptyKxr();
                }
            }
            else
            {
                parameters.MessageNumber = GetFirstEmptyKxr();
            }

            for (int i = 1; i <= 7; i++)
            {
                // A stored answer key of "_" marks an empty answer; any other key causes that
                // slot's text to be read from the KXR module under the slot's own SksKey in the
                // current language. Answer slots without a stored key are left as MessParamClass
                // set them.
                if (initialParameters.ContainsKey(string.Format("{0}{1}" , "MsgDlgSk", i)))
                {
                    string SkSrcKey = initialParameters[string.Format("{0}{1}", "MsgDlgSk", i)];
                    if (SkSrcKey == "_")
                    {
                        parameters.SksValue[i - 1] = "";
                    }
                    else
                    {
                        parameters.SksValue[i - 1] = GetUiText(parameters.SksKey[i - 1]);
                    }
                }
            }

            // Every parameter slot is assigned, missing ones as empty strings, so ParamsValue
            // holds no nulls after this loop.
            for (int i = 1; i <= 3; i++)
            {
                if (initialParameters.ContainsKey(string.Format("{0}{1}", "MsgParam", i)))
                {
                    parameters.ParamsValue[i - 1] = initialParameters[string.Format("{0}{1}", "MsgParam", i)];
                }
                else
                {
                    parameters.ParamsValue[i - 1] = "";
                }
            }
        }

        private void InitFieldsFromParameters()
        {
            FieldMessageType.Value = parameters.MessageType.ToString();
            FieldMessageType.IsVisible = false; // pas de liste deroulante, elle sert juste de container
            FieldMessageNum.Value = parameters.MessageNumber;
            // Dialog messages cap the number at 99; all other types keep the field's initial
            // maximum.
            if (parameters.MessageType == FormType.DialogMessage)
                FieldMessageNum.Max = 99;
            FieldMessageNumList.Value = parameters.MessageNumber.ToString();
            FieldLanguageList.Value = LangFullCode;
            // ReadKxrText loads the texts into the parameters before UpdateFieldsFromParameters
            // shows them, and ShowMaskByType then sets visibility for the type.
            ReadKxrText();
            UpdateFieldsFromParameters();
            ShowMaskByType();

        }

        /// <summary>
        /// Copies the parameters into the fields; delete-state forms have no text to show, answer
        /// fields are only filled for dialogs, and parameter fields for all other types.
        /// </summary>
        private void UpdateFieldsFromParameters()
        {

            if (parameters.MessageType == FormType.DelStateMessage)
                return;

            FieldMessageText.Value = parameters.MessageText;
            if (parameters.MessageType == FormType.DialogMessage)
            {
                for (int i = 1; i <= 7; i++)
                {
                    // Each field is found by group key and prefixed name; the as cast gives null
                    // if the child is not a text field.
                    var fieldSk = FieldMessageSks.ParameterList.GetGroup(GroupDialogSksKey).GetChildByName(string.Format("{0}{1}", FieldDialogSkPrefixKey, i)) as InlineFormTextField;
                    fieldSk.Value = parameters.SksValue[i - 1];
                }
            }

            for (int i = 1; i <= 3; i++)
            {
                var fieldPara = FieldMessageParams.ParameterList.GetGroup(GroupMessageParametersKey).GetChildByName(string.Format("{0}{1}", FieldMessageParameterPrefixKey, i)) as InlineFormTextField;
                fieldPara.Value = parameters.ParamsValue[i - 1];
            }
        }

        /// <summary>
        /// Reads the text, all seven answers and all three parameters whatever the type, trimming
        /// each so that "  Ok " is stored as "Ok".
        /// </summary>
        private void UpdateParametersFromFields()
        {
            // Pas d'update sur aucune liste
            parameters.MessageText = FieldMessageText.Value;
            for (int i = 1; i <= 7; i++)
            {
                var fieldSk = FieldMessageSks.ParameterList.GetGroup(GroupDialogSksKey).GetChildByName(string.Format("{0}{1}", FieldDialogSkPrefixKey, i)) as InlineFormTextField;
                var toto = fieldSk.Value.Trim();
                parameters.SksValue[i - 1] = toto;
            }

            for (int i = 1; i <= 3; i++)
            {
                var fieldPara = FieldMessageParams.ParameterList.GetGroup(GroupMessageParametersKey).GetChildByName(string.Format("{0}{1}", FieldMessageParameterPrefixKey, i)) as InlineFormTextField;
                var toto = fieldPara.Value.Trim();
                parameters.ParamsValue[i - 1] = toto;
            }
        }

        /// <summary>
        /// Shows or hides fields per type with refresh suspended so the form redraws once: dialogs
        /// show everything except the number list, notify, state and quit also hide the answers,
        /// and delete-state shows only the number list.
        /// </summary>
        private void ShowMaskByType()
        {
            InlineFormGenerator.SuspendRefreshInlineForm();
            switch (parameters.MessageType)
            {
                case FormType.DialogMessage:
                    FieldMessageSks.IsVisible = true;
                    FieldMessageParams.IsVisible = true;
                    FieldMessageText.IsVisible = true;
                    FieldMessageNum.IsVisible = true;
                    FieldLanguageList.IsVisible = true;
                    FieldMessageNumList.IsVisible = false;
                    break;

                case FormType.NotifyMessage:
                case FormType.StateMessage:
                case FormType.QuitMessage:
                    FieldMessageParams.IsVisible = true;
                    FieldMessageText.IsVisible = true;
                    FieldMessageNum.IsVisible = true;
                    FieldLanguageList.IsVisible = true;
                    FieldMessageSks.IsVisible = false;
                    FieldMessageNumList.IsVisible = false;
                    break;

                case FormType.DelStateMessage:
                    FieldMessageNumList.IsVisible = true;
                    FieldLanguageList.IsVisible = false;
                    FieldMessageNum.IsVisible = false;
                    FieldMessageSks.IsVisible = false;
                    FieldMessageText.IsVisible = false;
                    FieldMessageParams.IsVisible = false;
                    break;
            }
            InlineFormGenerator.ResumeRefreshInlineForm();
        }

        #endregion

        #region AddText Methods

        /// <summary>
        /// Loads the current number's text in LangFullCode, or empty for a number of 0 or below,
        /// and for dialogs also reloads all seven answers from their keys; delete-state forms read
        /// nothing.
        /// </summary>
        private void ReadKxrText()
        {
            if (parameters.MessageType == FormType.DelStateMessage)
                return;

            // on change uniquement ce qui concerne le message actuel
            if (parameters.MessageNumber > 0)
            {
                // A number with no stored element or no text in this language gives "Free".
                parameters.MessageText = GetMessageText (parameters.MessageNumber);
            }
            else
            {
                parameters.MessageText = "";
            }
            if (parameters.MessageType == FormType.DialogMessage)
            {
                var tab = parameters.SksKey;
                for (int i = 1; i <= 7; i++)
                {
                    parameters.SksValue[i - 1] = GetUiText(tab[i - 1]);
                }
            }
        }

        /// <summary>
        /// Writes the message text and type for the current number and language, then the answers
        /// for dialogs, then saves the whole module in one call.
        /// </summary>
        private void WriteKxrText()
        {
            if (parameters.MessageType == FormType.DelStateMessage)
                return;

            // ecriture du Content pour le message et les SK
            AddMessageText(parameters.MessageNumber, parameters.MessageText,ConvertMessageType(parameters.MessageType));
            // Non-empty answers are written; clearing an answer empties its stored text in
            // the current language.
            if (parameters.MessageType == FormType.DialogMessage)
            {
                // A cleared answer is only rewritten when it currently has text, so an answer that
                // was never stored does not get a new empty element.
                for (int i = 1; i <= 7; i++)
                {
                    if(!string.IsNullOrEmpty(parameters.SksValue[i-1]))
                        AddUiText(parameters.SksKey[i - 1], parameters.SksValue[i - 1]);
                    else if (!string.IsNullOrEmpty(GetUiText(parameters.SksKey[i - 1])))
                        AddUiText(parameters.SksKey[i - 1], "");
                }
            }

            SaveKxr();
          }

        /// <summary>
        /// Runs before WriteKxrText, so the added "Ok" answer is stored in the module and appears
        /// in the call, the fold keys and the SWITCH.
        /// </summary>
        private void CheckConform()
        {
            if (parameters.MessageType == FormType.DialogMessage)
            {
                // Dial sans Sk, on en ajoute un genre "Ok"         
                bool dialNoSK = parameters.SksValue.All(skval => string.IsNullOrEmpty(skval));
                if (dialNoSK)
                    parameters.SksValue[0] = "Ok";
            }
        }

        #endregion

        #region Build Lists methods

        /// <summary>
        /// Builds 100 entries keyed "1" to "100", each valued like "7- Free", with texts over 26
        /// characters cut and followed by "...".
        /// </summary>
        private Dictionary<string, string> BuildNumAndTextList()
        {
            var numAndText = new Dictionary<string, string>();
            for (int i = 1; i <= 100; i++)
            {
                numAndText.Add(i.ToString(), string.Format("{0}- ", i)+ LimitCommentText(GetMessageText(i),26));
            }
            return numAndText;
        }
        #endregion

        #region Generate Krl

        /// <summary>
        /// Builds the parameter fold that stores the settings as key-value pairs between
        /// MessParamStart and MessParamEnd; InitFormInitialParameters reads the same keys when the
        /// form is reopened. Only filled parameters are stored, and missing parameter keys are read
        /// back as empty.
        /// </summary>
        private StatementList GenerateParamFold()
        {
            StatementList foldStatements = new StatementList();

            InlineFormParameters paramFold = new InlineFormParameters();
            paramFold.Add("IlfProvider", ProviderName);
            paramFold.Add("MsgType", parameters.MessageType.ToString());
            paramFold.Add("MsgNumber", parameters.MessageNumber.ToString());

            if (parameters.MessageType != FormType.DelStateMessage)
            {
                if (parameters.MessageType == FormType.DialogMessage)
                {
                    // on met des machins bidon si il y en pas rempli dans le body
                    for (int i = 1; i <= 7; i++)
                    {
                        string skKey = "_";
                        if (!string.IsNullOrEmpty(parameters.SksValue[i - 1]))
                        {
                            // A filled answer stores its SksKey rather than its text; on reopen
                            // the text is looked up again in the KXR module.
                            skKey = parameters.SksKey[i - 1];
                            paramFold.Add(string.Format("{0}{1}", "MsgDlgSk", i), skKey);
                        }
                    }
                }

                if (parameters.HasParams)
                {
                    for (int i = 1; i <= 3; i++)
                    {
                        if (!string.IsNullOrEmpty(parameters.ParamsValue[i - 1]))
                        {
                            paramFold.Add(string.Format("{0}{1}", "MsgParam", i), parameters.ParamsValue[i - 1]);
                        }
                    }
                }
            }

            foldStatements.Add(paramFold, "MessParamStart","MessParamEnd");
          
            return foldStatements;
        }
     
        /// <summary>
        /// Builds the fold's header line from the type's summary and, when HasParams is set and a
        /// parameter is filled, appends a part such as " Param 1: 'abc'"; delete-state never gets
        /// parameters appended.
        /// </summary>
        private string GenerateFoldComment()
        {
            var foldComment = "";
           
            switch (parameters.MessageType)
            {
                case FormType.DialogMessage:
                    foldComment = GenerateFoldCommentDialog();
                    break;

                case FormType.NotifyMessage:
                    foldComment = GenerateFoldCommentNotify();
                    break;

                case FormType.StateMessage:
                    foldComment = GenerateFoldCommentState();
                    break;

                case FormType.QuitMessage:
                    foldComment =GenerateFoldCommentQuit();
                    break;

                case FormType.DelStateMessage:
                    foldComment = GenerateFoldCommentDeleteState();
                    break;
            }

            if (parameters.MessageType != FormType.DelStateMessage)
            {
                if (parameters.HasParams)
                {
                    var paramFoldComment = GenerateFoldCommentParameters().Trim();
                    if (!string.IsNullOrEmpty(paramFoldComment))
                    {
                        foldComment = foldComment + " " + paramFoldComment;
                    }
                }
            }
            return foldComment;
        }

        /// <summary>
        /// Emits the parameter setup calls first when HasParams is set, then the call for the
        /// message type, so parameters are in place before the message routine runs.
        /// </summary>
        private StatementList GenerateBody()
        {
            StatementList bodyStatements = new StatementList();

            if (parameters.HasParams)
            {
                bodyStatements.AddRange(GenerateMessParametersBody());
            }

            switch (parameters.MessageType)
            {
                case FormType.DialogMessage:
                    bodyStatements.AddRange(GenerateBodyDialog());
                    break;

                case FormType.NotifyMessage:
                    bodyStatements.AddRange(GenerateBodyNotify());
                    break;

                case FormType.StateMessage:
                    bodyStatements.AddRange(GenerateBodyState());
                    break;

                case FormType.QuitMessage:
                    bodyStatements.AddRange(GenerateBodyQuit());
                    break;

                case FormType.DelStateMessage:
                    bodyStatements.AddRange(GenerateBodyDeleteState());
                    break;
            }

            return bodyStatements;
        }

        /// <summary>
        /// Gives a summary such as "DialogMessage N°4 Text:'Door open' Answers:1:'Yes'2:'No'",
        /// skipping empty answers and cutting texts over 26 characters with "...".
        /// </summary>
        private string GenerateFoldCommentDialog()
        {
            StringBuilder sbcomment = new StringBuilder();
            sbcomment.AppendFormat("DialogMessage N°{0}", parameters.MessageNumber);
            sbcomment.AppendFormat(" Text:'{0}'",LimitCommentText(parameters.MessageText,26));
            sbcomment.AppendFormat(" Answers:" ,LimitCommentText(parameters.MessageText,26));
            for (int i = 1; i <= 7; i++)
            {
                if (!string.IsNullOrEmpty(parameters.SksValue[i - 1]))
                {
                    sbcomment.AppendFormat("{0}:'{1}'",i, GetCommentSk(parameters.SksValue[i-1]));
                }
            }

            return sbcomment.ToString();
        }

        /// <summary>
        /// The notify, state and quit summaries differ only in their leading type word, for example
        /// "NotifyMessage N°3 Text:'Part missing'".
        /// </summary>
        private string GenerateFoldCommentNotify()
        {
            return string.Format("NotifyMessage N°{0} Text:'{1}'", parameters.MessageNumber,LimitCommentText(parameters.MessageText,26));
        }

        private string GenerateFoldCommentState()
        {
            return string.Format("StateMessage N°{0} Text:'{1}'", parameters.MessageNumber, LimitCommentText(parameters.MessageText,26));
        }

        private string GenerateFoldCommentQuit()
        {
            return string.Format("QuitMessage N°{0} Text:'{1}'", parameters.MessageNumber, LimitCommentText(parameters.MessageText, 26));
        }
        
        /// <summary>
        /// The text comes from a freshly built number list, so it includes the number prefix, as in
        /// "7- Free"; the lookup expects a number from 1 to 100, the keys of that list.
        /// </summary>
        private string GenerateFoldCommentDeleteState()
        {
            return string.Format("DeleteStateMessage N°{0} Text: '{1}'", parameters.MessageNumber, BuildNumAndTextList()[parameters.MessageNumber.ToString()]);
        }

        /// <summary>
        /// Joins the filled parameters as "Param 1: 'x' Param 3: 'y'", numbering by slot so a gap
        /// keeps later slots at their positions, each value cut at 26 characters.
        /// </summary>
        private string GenerateFoldCommentParameters()
        {
            string retourValPa = "";

            for (int i = 0; i < 3; i++)
            {
                if (!string.IsNullOrEmpty(parameters.ParamsValue[i]))
                {
                    retourValPa += string.Format("Param {0}: '{1}' ", i + 1, LimitCommentText( parameters.ParamsValue[i]));
                }
            }

            return retourValPa.Trim();
        }

        /// <summary>
        /// Resets the answer variable to 0, then calls the dialog routine with the number, seven
        /// answer keys where empty answers pass "_", and "WopUser"; the answer variable is what the
        /// SWITCH added on select tests.
        /// </summary>
        private StatementList GenerateBodyDialog()
        {
            StatementList statements = new StatementList();
            statements.Add(new Assignment(new Id("M_Answer_DialogMessage"), new Expression(0)));
            statements.AddCall("WopCoreDispDlgMessage", parameters.MessageNumber, (string.IsNullOrEmpty(parameters.SksValue[0])? "_":parameters.SksKey[0]),
                                                        (string.IsNullOrEmpty(parameters.SksValue[1]) ? "_" : parameters.SksKey[1]),
                                                        (string.IsNullOrEmpty(parameters.SksValue[2]) ? "_" : parameters.SksKey[2]),
                                                        (string.IsNullOrEmpty(parameters.SksValue[3]) ? "_" : parameters.SksKey[3]),
                                                        (string.IsNullOrEmpty(parameters.SksValue[4]) ? "_" : parameters.SksKey[4]),
                                                        (string.IsNullOrEmpty(parameters.SksValue[5]) ? "_" : parameters.SksKey[5]),
                                                        (string.IsNullOrEmpty(parameters.SksValue[6]) ? "_" : parameters.SksKey[6]),
                                                        "WopUser");
            
            return statements;
        }

        /// <summary>
        /// Notify, state and quit use the same display routine, told apart by the enum literal
        /// passed as first argument.
        /// </summary>
        private StatementList GenerateBodyNotify()
        {
            StatementList statements = new StatementList();
            statements.AddCall("WopCoreDispMessage", new Id("#Notify"), parameters.MessageNumber, "WopUser");
            return statements;
        }

        private StatementList GenerateBodyState()
        {
            StatementList statements = new StatementList();
            statements.AddCall("WopCoreDispMessage", new Id("#State"), parameters.MessageNumber, "WopUser");
            return statements;
        }

        private StatementList GenerateBodyQuit()
        {
            StatementList statements = new StatementList();
            statements.AddCall("WopCoreDispMessage", new Id("#Quit"), parameters.MessageNumber, "WopUser");
            return statements;
        }

        /// <summary>
        /// Deleting a state message needs only its number and the module name.
        /// </summary>
        private StatementList GenerateBodyDeleteState()
        {
            StatementList statements = new StatementList();
            statements.AddCall("WopCoreDeleteMessage", parameters.MessageNumber, "WopUser");
            return statements;
        }

        /// <summary>
        /// Resets the message parameters first, then adds one line per filled, typed parameter,
        /// built by MessageHelper.ParamsTypeToKrl from the slot number, type and value.
        /// </summary>
        private StatementList GenerateMessParametersBody()
        {
            var statements = new StatementList();

            statements.AddCall("WopCoreResetParamMessage");

            // boucle sur tous les paramstype
            for (int i = 1; i <= 3; i++)
            {
                // A parameter is emitted only if it has a value and its type is not Unknow. A
                // value with type Unknow still appears in the fold and comment but not in the
                // code.
                if (!string.IsNullOrEmpty(parameters.ParamsValue[i - 1]) && parameters.ParamsType[i - 1] != Utils.ExpressionBaseTypeFlags.Unknow)
                {
                    string parametreKrl = MessageHelper.ParamsTypeToKrl(i, parameters.ParamsType[i - 1], parameters.ParamsValue[i - 1]);
                    statements.Add(new StatementGeneral { Stuff = parametreKrl }); 
                }
            }
            return statements;
        }
        
        /// <summary>
        /// Adds a folded SWITCH on M_Answer_DialogMessage with one CASE per filled answer, each
        /// commented with its text; answers "Yes", "" and "No" give CASE 1 and CASE 3, followed by
        /// an empty DEFAULT.
        /// </summary>
        private StatementList GenerateSwitchCaseUserForDialog()
        {
            StatementList statements = new StatementList();
            statements.Add(new StatementGeneral { Stuff = ";FOLD Actions On user's answer" });
            statements.Add(new StatementGeneral { Stuff = "SWITCH M_Answer_DialogMessage" });

            // une ligne pour chaque sk dispo
            int i = 1;
            // i counts every slot, empty ones too, so CASE numbers match the answer positions
            // passed to the dialog call.
            foreach (var sk in parameters.SksValue)
            {
                if (!string.IsNullOrEmpty(sk))
                    statements.Add(new StatementGeneral { Stuff = string.Format("  CASE {0}",i), Comment = sk ?? "" });
                i++;
            }

            statements.Add(new StatementGeneral { Stuff = "  DEFAULT" });
            statements.Add(new StatementGeneral { Stuff = "ENDSWITCH" });
            statements.Add(new StatementGeneral { Stuff = ";ENDFOLD" });
            return statements;
        }
        #endregion

        #region Lists

        /// <summary>
        /// Maps each FormType name to a short display label, built on first access and kept for the
        /// life of the type.
        /// </summary>
        private static Dictionary<string, string> ListTypeField
        {
            get
            {
                if (listTypeField == null)
                {
                    listTypeField = new Dictionary<string, string>();
                    listTypeField.Add(FormType.DialogMessage.ToString(), "Dialog");
                    listTypeField.Add(FormType.NotifyMessage.ToString(), "Notify");
                    listTypeField.Add(FormType.StateMessage.ToString(), "State");
                    listTypeField.Add(FormType.QuitMessage.ToString(), "Quit");
                    listTypeField.Add(FormType.DelStateMessage.ToString(), "DelState");
                }
                return listTypeField;
            }
        }

        private static Dictionary<string, string> ListFunctionsField
        {
            get
            {
                if (listFunctionsField == null)
                {
                    listFunctionsField = new Dictionary<string, string>();
                    listFunctionsField.Add(FormType.DialogMessage.ToString(), "Dialog");
                    listFunctionsField.Add(FormType.NotifyMessage.ToString(), "Notify");
                    listFunctionsField.Add(FormType.StateMessage.ToString(), "State");
                    listFunctionsField.Add(FormType.QuitMessage.ToString(), "Quit");
                    listFunctionsField.Add(FormType.DelStateMessage.ToString(), "DelState");
                }
                return listFunctionsField;
            }
        }

        /// <summary>
        /// Lists the languages configured in the UI framework, keyed and labelled by IETF tag; if
        /// reading the configuration fails the result stays null and the next access tries again.
        /// </summary>
        static Dictionary<string, string> ListLanguageField
        {
            get
            {
                if (listLanguageField == null)
                {
                    try
                    {
                        UIFrameworkConfiguration uiframConfig = UIFrameworkConfiguration.Read();
                        var cultures = uiframConfig.Languages.Select(l => l.CultureInfo).ToArray();

                        listLanguageField = new Dictionary<string, string>();
                        foreach (CultureInfo c in cultures)
                        {
                            listLanguageField.Add(c.IetfLanguageTag, c.IetfLanguageTag);
                        }
                    }
                    catch (Exception)
                    {
                        listLanguageField = null;
                    }
                }
                return listLanguageField;
            }
        }
        #endregion
        /// <summary>
        /// A service to manage user defined global texts for messages
        /// </summary>
        WopMessageViewModel WopMessage
        {
            get
            {
                // The service is fetched once and cached in wopMessage; a null result leads to a
                // new fetch on the next access.
                if (wopMessage == null)
                {
                    wopMessage = GetService<WopMessageViewModel>();
                }
                return wopMessage;
            }
        }
        WopMessageViewModel wopMessage;

        /// <summary>
        /// Gives access to the KXR module that contains all text elements for the WopUser module
        /// </summary>
        public ModuleElement WopUserModuleKxr
        {
            get
            {
                // The null-conditional access gives null when no service was found.
                return WopMessage?.WopUserModuleElement;
            }
        }

        string GetMessageSrcKey(int messageNumber)
        {
            // Joins the base and source parts from MessageHelper with the number, so message 12
            // ends in "12".
            string FullKey = String.Format("{0}{1}{2}", HelperClass.MessageHelper.KeyMessageBase , HelperClass.MessageHelper.KeyPartSrc , messageNumber);
            return FullKey;
        }

        /// <summary>
        /// Cherc le premier elt dans le Kxr vide dans le style "Free" ou "libre"
        /// </summary>
        private int GetFirstEmptyKxr()
        {
            // A message counts as free when it has no stored element, or when every language
            // text is "libre" or "free", ignoring case. If nothing is free, 1 is used.
            if (WopUserModuleKxr.HasElements)
            {
                // Checks numbers 1 to 100 in order and returns the first free one; an element with
                // no text elements also counts as free, because All is true for an empty sequence.
                for (int i = 1; i <= 100; i++)
                {
                    var messageKeyToCheck = GetMessageSrcKey(i);
                    var elementToCheck = WopUserModuleKxr.GetElementByKey(messageKeyToCheck);
                    if (elementToCheck == null)
                        return i;
                    else
                    {
                        bool vide = elementToCheck.TextElements.Select(txtelem => txtelem.Content.ToLower()).All(content => (content == "libre" || content == "free"));

                        if (vide)
                            return i;
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// Returns the message text in LangFullCode, or "Free" if the element or that language's
        /// text is missing; elements that are not a MessageElement count as missing.
        /// </summary>
        string GetMessageText(int messageNumber)
        {
            string FullKey = GetMessageSrcKey(messageNumber);        
            var messageElement = WopUserModuleKxr.GetElementByKey(FullKey) as MessageElement;
            if (messageElement != null)
            {
                var text = messageElement.GetTextByLanguage(LangFullCode);
                if (text != null)
                {
                    return text.Content;
                }
            }
            return "Free";
        }
    
        /// <summary>
        /// Creates the message element on the first write, sets its type on every write, and adds a
        /// text for LangFullCode if none exists before setting its content; texts in other
        /// languages stay as they are.
        /// </summary>
        void AddMessageText(int messageNumber, string text, MessageType type)
        {
            string FullKey = GetMessageSrcKey(messageNumber);
            var messageElement = WopUserModuleKxr.GetElementByKey(FullKey) as MessageElement;
            if (messageElement == null)
            {
                // first write, create elements
                messageElement = new MessageElement(FullKey);
                messageElement.MessageNumber = messageNumber;
                WopUserModuleKxr.AddElement(messageElement);
            }

            messageElement.MessageType = type; // on change le type que on l ecrase completement on change le TYpe du message

            // toujours pas de texte existant pour ce message dans cette langue, on la cree
            var languageText = messageElement.GetTextByLanguage(LangFullCode);
            if (languageText == null)
            {
                languageText = new TextElement(LangFullCode);
                messageElement.AddTextElement(languageText);
            }

            languageText.Content = text;
        }

        /// <summary>
        /// Follows the same lookup as GetMessageText for answer texts keyed by SksKey, but gives
        /// empty instead of "Free" when nothing is stored.
        /// </summary>
        string GetUiText(string key)
        {
            var textElement = WopUserModuleKxr.GetElementByKey(key) as UiTextElement;
            if (textElement != null)
            {
                var languageText = textElement.GetTextByLanguage(LangFullCode);
                if (languageText != null)
                {
                    return languageText.Content;
                }
            }

            return "";
        }

        /// <summary>
        /// Updates or creates the LangFullCode text of a UI text element; a new element is added to
        /// the module before its text is attached.
        /// </summary>
        void AddUiText(string key, string text)
        {
            try
            {
                var textElement = WopUserModuleKxr.GetElementByKey(key) as UiTextElement;
                if (textElement != null)
                {
                    // mise à jour
                    var txtele = textElement.GetTextByLanguage(LangFullCode);
                    if (txtele == null)
                    {
                        txtele = new TextElement(LangFullCode);
                        textElement.AddTextElement(txtele);
                    }
                    txtele.Content = text;
                }
                else
                {
                    // creation Sk, pas d'existant
                    var txtele = new UiTextElement(key);
                    WopUserModuleKxr.AddElement(txtele);
                    txtele.AddTextElement(new TextElement(LangFullCode) { Content = text });
                }
            }
            catch (Exception)
            {
            }
          }

        /// <summary>
        /// Saves through the view model, then clears the runtime client's KXR cache so later text
        /// reads are not served from the cache.
        /// </summary>
        void SaveKxr()
        {
            WopMessage.SaveKxr();

            // clear the kxr cache
            RuntimeClient.Instance.ClearKxrCache();
        }

        #region Internal helper

        /// <summary>
        /// Gives "_" for an empty answer, otherwise the answer cut at 26 characters.
        /// </summary>
        private string GetCommentSk(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "_";
            }
            return LimitCommentText(value);
        }
        #endregion

        /// <summary>
        /// Cuts text longer than count to its first count characters plus "...", so a 30-character
        /// text becomes 26 characters and "..."; null or empty input gives an empty string.
        /// </summary>
        private string LimitCommentText(string value, int count=26)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            else if (value.Length > count)
            {
                return value.Substring(0, count) + "...";
            }

            return value;
        }

        /// <summary>
        /// Maps the form type to the stored message type; delete-state and any other value map to
        /// Notify, though WriteKxrText returns before writing anything for delete-state.
        /// </summary>
        private MessageType ConvertMessageType(FormType formulaireType)
        {
            switch (formulaireType)
            {
                case FormType.DialogMessage:
                    return MessageType.Dialog;
                case FormType.StateMessage:
                    return MessageType.State;
                case FormType.QuitMessage:
                    return MessageType.Quit;
                case FormType.DelStateMessage:
                case FormType.NotifyMessage:
                default :
                    return MessageType.Notify;
            }
        }



    
    }
}
