using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.Common.Technology.Krl;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Common.Technology.TechHandler2.FileWork;
using BelneVel.Krl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace BelneVel.WopLoadData.SmartHmi.InlineForms
{
    /// <summary>
    /// Inline form provider: the operator picks a payload data set and a tool, and on accept a fold
    /// calling FctSetLoadData is written into the module.
    /// </summary>
    public class WopLoadDataInlineForm : InlineFormProviderBase
    {
        #region fields
        private InlineFormListField FieldSelectNumber; // Liste der Werklzeugnummern
        private InlineFormListField FieldSelectTool; // Liste der Toolnummern
        #endregion

        #region constants
        private const string FieldSelectNumberKey = "FieldSelectKey";   // Schluessel der Werkzeugnummernliste
        private const string FieldSelectToolKey = "FieldToolKey";       // Schluessel der Toolliste
        private const string NumberKey = "Load";               // Schluessel fuer den losn-Parameter
        private const string ToolKey = "Tool";                 // Schluessel fuer den Tool parameter
        #endregion

        #region member variables
        private Dictionary<string, string> listLoadData; // Liste der Werkzeugnummern als Dictionary
        private Dictionary<string, string> listToolData; // Liste der Toolnummern als Dictionary
        #endregion

        #region overrides
        protected override void OnFirstUsing()
        {
            base.OnFirstUsing();
        }

        // wird angestossen, wenn das Inline Formular angezeigt werden soll.
        // - Initalisierung der Softkeys
        // - Erstellung der Eingabefelder
        // - bereitgestellte Parameter auf die Eingabefelder geben (fuer die Bearbeitung)
        // - ueberlagertes inline Formular (Popup) erzeugen und zurueckgeben 
        protected override Control OnDisplayInlineForm(InlineFormParameters parameters, object[] transferParameters)
        {
            InitializeSoftKeyBar();
            CreateFields();
            InitFieldsFromParameters(parameters);

            // "LoadData" names the form layout that the generator builds from the fields added
            // above.
            return InlineFormGenerator.GenerateControl("LoadData");
        }

        // wird ausgefuehrt, wenn das Inline Formular geschlossen werden soll.
        // - wenn akzeptiert wird, Werte abfragen, KRL Code generieren und in das Modul eintragen
        protected override void OnCloseInlineForm(bool accept)
        {
            if (accept)
            {
                StatementList statements = new StatementList();
                // Zeile mit Folds fuer Einfuegesteuerung und dem Kommentar
                statements.Add(new Fold() { Value = GenerateFoldComment() });
                // Zeile mit Parametern und DefFct
                statements.AddRange(GenerateParamFold());
                // Zeilen fuer den Anwendungsteil der Funktion
                statements.AddRange(GenerateBody());
                // Zeile mit Endfolds fuer Einfuegesteuerung
                statements.Add(new FoldEnd());
                string krlcode = statements.ToKrl();
                
                // The code is generated before the base close runs, because it reads the field
                // values first.
                base.OnCloseInlineForm(accept);

                if (OpenReason.OpenAction == OpenActions.EditFold)
                {
                    // Fold editieren
                    Module.ReplaceCurrentTopLevelFold(krlcode);
                }
                else if (OpenReason.OpenAction == OpenActions.EditFoldLines)
                {
                    // Zeilen des Fold editieren. Zeilen muessen neu eingefuegt werden, da Foldkopf nicht geaendert werden kann, wenn nur ein Teil des Folds geaendert wird
                    FoldModelFold Fold = ((FoldModelFold)Module.FoldModel).GetFoldByLineNumber(Module.LineCursorWasOnOpening);
                    // alle Zeilen des zu aendernden Fold auf einmal loeschen, da Erstellung des Foldmodels zeitintensiv ist
                    Module.DeleteLines(Module.LineCursorWasOnOpening, Fold.Lines.Count());
                    // Inserting at one line above the deleted range puts the new fold back at its
                    // old position.
                    Module.InsertLines(Module.LineCursorWasOnOpening - 1, krlcode);
                }
                else
                {
                    if (Module.CursorWasOnClosedFoldOnOpening)
                    {
                        // Fold verschieben, wenn Methode auf geschlossenem Fold ausgeführt wird
                        int endLine = Module.InsertLinesAfterCurrentFold(krlcode);
                        // The cursor is placed one line past the line index that
                        // InsertLinesAfterCurrentFold returns.
                        Module.LineCursorIsOn = endLine + 1;
                    }
                    else
                    {
                        Module.InsertLines(Module.LineCursorWasOnOpening, krlcode);
                        // The cursor moves onto the first line after the insertion point.
                        Module.LineCursorIsOn = Module.LineCursorWasOnOpening + 1;
                    }
                }
            }
            // The lists are cleared even when the form is cancelled, so the next opening rebuilds
            // them from the controller.
            listLoadData = null;    // da die Liste der verfuegbaren Werkzeuge nicht statisch ist, muss sie bei jedem Aufruf neu erstellt werden
            listToolData = null;    // da die Liste der verfuegbaren Toolnummern nicht statisch ist, muss sie bei jedem Aufruf neu erstellt werden
        }

        #endregion
        #region initialisation
        // Eingabefelder erstellen
        private void CreateFields()
        {
            FieldSelectNumber = InlineFormGenerator.AddListField(FieldSelectNumberKey,
                ListLoadData,
                OnNumberFieldChanged);
            FieldSelectNumber.Label = "IlfNumberLabel";
            FieldSelectTool = InlineFormGenerator.AddListField(FieldSelectToolKey,
                ListToolData,
                OnToolFieldChanged);
            FieldSelectTool.Label = "IlfToolLabel";
        }

        // Softkeyleiste initiallisieren
        private void InitializeSoftKeyBar()
        {
            // Show is called on the bar with key "Default", so that bar must exist in the package.
            SoftKeyBars["Default"].Show();         // die Leiste ist im Package als Default markiert
        }

        // Eingabebereit mit Werten aus bereitgestellten Parametern belegen (fuer die Bearbeitung)
        private void InitFieldsFromParameters(InlineFormParameters parameters)
        {
            //Werkzeugnummer
            if (parameters.ContainsKey(NumberKey))
            {
                FieldSelectNumber.Value = parameters[NumberKey].ToString();
            }
            else
            {
                // Without a stored parameter the form starts at entry 1, which is a key in both
                // lists.
                FieldSelectNumber.Value = "1";    // Voreinstellung der Werkzeugnummer
            }

            //Toolnummer
            if (parameters.ContainsKey(ToolKey))
            {
                FieldSelectTool.Value = parameters[ToolKey].ToString();
            }
            else
            {
                FieldSelectTool.Value = "1";    // Voreinstellung der Toolnummer
            }
        }
        #endregion

        #region event handlers
        // wenn die Werkzeugnummerliste umgeschaltet wird, darauf reagieren
        private void OnNumberFieldChanged(BelneVel.Common.Technology.InlineFormGeneration.ChildBase field,
            string oldValue, string newValue)
        {
        }

        // wenn die Toolnummerliste umgeschaltet wird, darauf reagieren
        private void OnToolFieldChanged(BelneVel.Common.Technology.InlineFormGeneration.ChildBase field,
            string oldValue, string newValue)
        {
        }
        #endregion

        #region code generation
        // Code fuer die Parameterzeile
        private StatementList GenerateParamFold()
        {
            StatementList statements = new StatementList();
            InlineFormParameters parameters = new InlineFormParameters();

            // dies sind die angezeigte Operation und die beiden Schliessfolds, die Parameterfold wird in der Box des Toplevelfold eingetragen
            parameters.Add("IlfProvider", ProviderName);
            parameters.Add(NumberKey, FieldSelectNumber.Value);
            parameters.Add(ToolKey, FieldSelectTool.Value);
            // The parameter set holds IlfProvider, Load and Tool. Its keys must match NumberKey
            // and ToolKey, because InitFieldsFromParameters reads them back when the fold is
            // edited.
            statements.Add(parameters, "LoadDataStart", "LoadDataEnd");
            return statements;
        }

        // Code fuer die Kommentarzeile
        private string GenerateFoldComment()
        {
            string comment = "";

            string instr = "SetLoadData";
            string nameLoadData = GetLoadDataName(FieldSelectNumber.Value);
            string nameToolData = GetToolDataName(FieldSelectTool.Value);
            StringBuilder sb = new StringBuilder();
            // Only placeholders {0}, {2} and {4} are used, so the numbers themselves do not appear
            // in the comment. The result looks like "SetLoadData Load:'name' Tool:'name' ".
            sb.AppendFormat("{0} Load:'{2}' Tool:'{4}' " , instr, FieldSelectNumber.Value, nameLoadData, FieldSelectTool.Value,nameToolData);
            comment = sb.ToString();
            return comment;
        }

        // Code fuer die Anwendungszeilen
        private StatementList GenerateBody()
        {
            StatementList statements = new StatementList();
            statements.Add(GenerateSimpleBody());
            return statements;
        }

        // Code fuer einfachen Aufruf der Funktion
        private Call GenerateSimpleBody()
        {
            object[] parameters = new object[2];

            // Nummer des Werkzeug in den Parameter eintragen (Umwandlung in Ganzzahl (int), da die Funktion eine Ganzzahl als Parameter erwartet)
            parameters[0] = Int32.Parse(FieldSelectNumber.Value);
            parameters[1] = Int32.Parse(FieldSelectTool.Value);     // Nummer des Toolkoordinatensystems
            Call call = new Call("FctSetLoadData", parameters);
            return call;
        }
        #endregion

        #region gets and sets

        // Liefert Dictionary der verfuegbaren Werkzeugnummern. Der Inhalt ist vom Roboter abhaengig und daher dynamisch.
        Dictionary<string, string> ListLoadData
        {
            get
            {
                // The list is built only once for each form opening. OnCloseInlineForm resets the
                // field to null, so the next opening reads fresh names.
                if (listLoadData == null)
                {
                    listLoadData = new Dictionary<string, string>();
                    // Keys run from "1" to "100", and each display text is "n - name". One
                    // controller read per entry means the first display of the form costs 100
                    // variable reads.
                    for (int i = 0; i < 100; i++)
                    {
                        listLoadData.Add((i + 1).ToString(), (i + 1).ToString()+" - "+GetLoadDataName(i + 1));
                    }

                }
                return listLoadData;
            }
        }

        // Liefert Dictionary der verfuegbaren Toolnummern. Der Inhalt ist vom Roboter abhaengig und daher dynamisch.
        Dictionary<string, string> ListToolData
        {
            get
            {
                if (listToolData == null)
                {
                    listToolData = new Dictionary<string, string>();
                    // Keys run from "1" to "16", for example "3 - Gripper" when tool 3 is named
                    // Gripper.
                    for (int i = 0; i < 16; i++)
                    {
                        listToolData.Add((i + 1).ToString(), (i + 1).ToString() + " - " + GetToolDataName(i + 1));
                    }

                }
                return listToolData;
            }
        }

        // die Lastdatennamen des Roboters holen (Wurzel von M_USER)
        private String GetLoadDataName(int numLoadData)
        {
            return GetLoadDataName(numLoadData.ToString());
        }

        // die Toolnamen des Roboters holen
        private String GetToolDataName(int numToolData)
        {
            return GetToolDataName(numToolData.ToString());
        }

        // die Lastdatennamen des Roboters holen (Wurzel von M_USER)
        private String GetLoadDataName(string numLoadData)
        {
            string nameLoadData = "";
            try
            {
                // The controller returns the name with its surrounding double quotes, and Trim
                // removes them. Any failure in the read yields "Error", so a bad index never
                // breaks list building.
                nameLoadData = Variables.GetVariable<string>("", "M_User_LoadData[" + numLoadData + "].Name[]").Trim(new char[] { '"' });
            }
            catch (Exception) { nameLoadData = "Error"; }
            return nameLoadData;
        }

        // die Toolnamen des Roboters holen
        private String GetToolDataName(string numToolData)
        {
            string nameToolData = "";
            try
            {
                // TOOL_NAME is read as a whole row with "[n,]", which gives the full name string
                // of tool n.
                nameToolData = Variables.GetVariable<string>("", "TOOL_NAME[" + numToolData + ",]").Trim(new char[] { '"' });
            }
            catch (Exception) { nameToolData = "Error"; }
            return nameToolData;
        }
        #endregion

    }
}
