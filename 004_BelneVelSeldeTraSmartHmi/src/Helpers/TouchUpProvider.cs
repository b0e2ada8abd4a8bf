/*
 * Drives point touch-up for an inline form: it registers touch-up commands and soft-key bars on
 * the form provider, reads the motion, tool, base and scope parameters, and decides whether a
 * named position must be created, retyped, moved between local and global scope, or retaught from
 * the robot. ModePosOn (soft keys) and ExternalTouchUp (called from outside the form) both funnel
 * into CheckorChangeorCreatePointWithMessage, which questions the user through message boxes and
 * returns a CheckFeedback that tells the caller whether to write FDAT values back. Declarations
 * are rewritten directly in .dat files by Redeclare and changeDeclarationScope, which find the old
 * line with REGEX_VARIABLE_DECL_FORMAT. Every method reaches the controller through the Provider
 * given to the constructor, and Initialize must run before ShowSoftKeyBar because the bars are
 * looked up by the names it registers.
 */
using BelneVel.KrcFileLib;
using BelneVel.KrcFileLib.Implementation;
using BelneVel.KRCModel.Robot;
using BelneVel.Common.Model.VarAccessors.Variables;
using BelneVel.Common.Technology.DataModel;
using BelneVel.Common.Technology.Krl;
using BelneVel.Common.Technology.MovementBasics;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Common.Tracing;
using BelneVel.CoreUtil;
using BelneVel.Krc.Model;
using BelneVel.Krc.Model.Variables;
using BelneVel.SeldeTra.SmartHmi.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BelneVel.SeldeTra.SmartHmi.Helpers
{
    /// <summary>
    /// Classe utilitaire
    /// </summary>
    public class TouchUpProvider
    {
        /// <summary>
        /// Name of a KRL variable used as the status output of the FORWARD and INVERSE calls in
        /// changePointType; it is set to "0" before a conversion and read back afterwards, and only
        /// a 0 lets the converted value into the new structure.
        /// </summary>
        private const string KrlVarErrorStatus = "CS_CoordinatesConvertion";

        // Name of $GLOBAL.DAT file
        private const string GLOBALPOINTS_FILE_NAME_FROM_VARPATH = "$GLOBAL.DAT";

        // Name of GLOBAL_POINTS.DAT file
        private const string GLOBALPOINTS_FILE_NAME = "GLOBAL_POINTS.DAT";

        // Path of GLOBAL_POINTS.DAT file
        private const string GlobalPointsDatFileName = "KRC:\\R1\\System\\GLOBAL_POINTS.DAT";

        /// <summary>
        /// {0} is the type pattern and {1} the escaped variable name, which must not run on into a
        /// longer name.
        /// </summary>
        private const string REGEX_VARIABLE_DECL_FORMAT = "^(?!\\s*;.*)\\s*(DECL)?\\s*(GLOBAL)?\\s*({0}\\s+){1}(?!\\w)";

        #region Property
        private WopInlineFormBase provider = null;
        public WopInlineFormBase Provider
        {
            get { return this.provider; }
            set { this.provider = value; }
        }

        #endregion // Property

        #region Tracing
        /// <summary>
        /// Trace source for warnings from the touch-up entry points and for exceptions caught
        /// around touch-up, tool validation and declaration changes.
        /// </summary>
        private readonly PrettyTraceSource trace = TraceSourceFactory.GetSource("Wop.TouchupProvider");
        #endregion // Tracing

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="provider">Provider pour les différentes méthodes de la fenêtre</param>
        public TouchUpProvider(WopInlineFormBase provider)
        {
            // Only stores the provider; commands and soft-key bars are registered later by
            // Initialize.
            this.Provider = provider;
        }

        /// <summary>
        /// Methode d'initialisation des SoftKeys et le souscription des commandes
        /// </summary>
        public void Initialize()
        {
            // Both the plain "TouchUp" command and "WopMovement.TouchUpTargetPoint" call
            // OnTouchUpEndPoint, so the end point can be taught from either bar, while only the
            // help/target bar offers OnTouchUpHelpPoint.
            this.InitializeSoftKeyBar();
        }

        /// <summary>
        /// Methode d'initialisation des SoftKeys
        /// </summary>
        private void InitializeSoftKeyBar()
        {
            // commande Touchup
            this.Provider.Commands.AddCommand("TouchUp", "TouchUp", this.OnTouchUpEndPoint);

            // barre de boutons "Fct" avec soft key 1 "TouchUp"
            this.Provider.SoftKeyBars.AddSoftKeyBar("WopMovement.TouchUpSoftKeyBar", null, null, null, null, "TouchUp");

            // commande Touchup help point
            this.Provider.Commands.AddCommand("WopMovement.TouchUpHelpPoint", "TouchUpHelp", this.OnTouchUpHelpPoint);

            // commande Touchup target point
            this.Provider.Commands.AddCommand("WopMovement.TouchUpTargetPoint", "TouchUpEndPoint", this.OnTouchUpEndPoint);

            // barre de boutons "Fct" avec soft key 1 "TouchUp HelpPoint" et key 2 "TouchUp endPoint"
            this.Provider.SoftKeyBars.AddSoftKeyBar("WopMovement.TouchUpHelpTargetSoftKeyBar", null, null, null, "WopMovement.TouchUpHelpPoint", "WopMovement.TouchUpTargetPoint");
        }

        /// <summary>
        /// Methode d'affichage de la barre d'outil
        /// </summary>
        /// <param name="withHelpPoint">true si on est uniquement dans le mode point d'aide, false si on est juste dans le mode point d'arrive</param>
        public void ShowSoftKeyBar(bool withHelpPoint)
        {
            // true shows the two-key bar (help point and target point); false shows the one-key
            // bar that only touches up the end point.
            if (withHelpPoint == true)
            {
                this.Provider.SoftKeyBars["WopMovement.TouchUpHelpTargetSoftKeyBar"].Show();
            }
            else
            {
                this.Provider.SoftKeyBars["WopMovement.TouchUpSoftKeyBar"].Show();
            }
        }

        /// <summary>
        /// Methode appelee lors de l'appui sur la touche correspondante (point d'arrivée)
        /// </summary>
        /// <param name="args">parametre de la commande (non utilise)</param>
        private void OnTouchUpEndPoint(object[] args)
        {
            // Arguments are ignored; the end-point flag alone makes ModePosOn use the EndPoint
            // parameter.
            this.ModePosOn(true, false);
        }

        /// <summary>
        /// Methode appelee lors de l'appui sur la touche correspondante (point d'aide)
        /// </summary>
        /// <param name="args">parametre de la commande (non utilise)</param>
        private void OnTouchUpHelpPoint(object[] args)
        {
            // Arguments are ignored; the help-point flag alone makes ModePosOn use the HelpPoint
            // parameter, which it accepts only for a circular motion.
            this.ModePosOn(false, true);
        }

        /// <summary>
        /// Méthode de prise de point depuis la fenêtre
        /// </summary>
        /// <param name="onEndPoint">mode point d'arrivé</param>
        /// <param name="onHelpPoint">mode point d'aide</param>
        private void ModePosOn(bool onEndPoint, bool onHelpPoint)
        {
            // Runs before the parameters are read, so ReadParamForModePos sees whatever this
            // update writes.
            this.Provider.InlineFormGenerator.UpdatePendingInputs();

            MotionType motion = MotionType.TYP_PTP;          // cf enum MotionType
            string toolNumText = "-1";             //  numero d'outil ou nom de la variable
            string baseNumText = "-1";
            PositionType typePose = PositionType.TYP_E6POS;        // cf enum TYP_E6POS;

            bool externalTcp = false;
            bool isGlobal = false;

            // All six values are out parameters, so the defaults assigned above are overwritten
            // here; when this returns false they are not used and only a warning is traced.
            bool readParamOk = provider.ReadParamForModePos(out motion, out baseNumText, out toolNumText, out typePose, out externalTcp, out isGlobal);

            bool endPointPresent = this.Provider.Parameters.ContainsKey("EndPoint");
            bool helpPointPresent = this.Provider.Parameters.ContainsKey("HelpPoint");

            // Get info for iteration        
            if (readParamOk)
            {
                string passedPointName = string.Empty;
                PointTargetType pt = PointTargetType.EndPoint;
                // The end point wins when requested and present; a help point is taken only for a
                // TYP_CIRC motion whose form carries a HelpPoint name. Any other combination, such
                // as a help point on a PTP motion, traces a warning and returns without touching
                // anything.
                if (onEndPoint & endPointPresent)
                {
                    pt = PointTargetType.EndPoint;
                    passedPointName = this.Provider.Parameters.GetValue<string>("EndPoint");
                }
                else if (onHelpPoint & helpPointPresent && motion == MotionType.TYP_CIRC)
                {
                    pt = PointTargetType.HelpPoint;
                    passedPointName = this.Provider.Parameters.GetValue<string>("HelpPoint");
                }
                else
                {
                    this.trace.WriteLine(TraceEventType.Warning, "[ModePos] no exisiting points name in params");
                    return;
                }

                // The form's tool and base text is passed as both the old and the new values, so
                // the point keeps the frame numbers the form already names; ForceTouchUp true
                // sends an existing point of the same type and scope to the Yes/Cancel
                // confirmation rather than the Yes/No/Cancel choice of an FDAT-only update.
                var checkFeedback = this.CheckorChangeorCreatePointWithMessage(
                    pt,
                    passedPointName,
                    typePose,
                    toolNumText,
                    baseNumText,
                    toolNumText,
                    baseNumText,
                    externalTcp,
                    isGlobal,
                    true
                );

                // Update the parameters from the 'point' values
                if (checkFeedback == CheckFeedback.RetouchedUp)
                {
                    // Only a touch-up writes back: FDAT gets the form's tool and base text, and
                    // ParametersOnOpening receives the controller's current $ACT_TOOL, $ACT_BASE
                    // and the point name, so a later non-forced check sees the form as already
                    // opened on this point.
                    this.Provider.UpdateFDatValues(passedPointName, toolNumText, baseNumText, externalTcp, isGlobal);
                    this.Provider.ParametersOnOpening.AddOrChange("Tool", this.GetCurrentTool().ToString());
                    this.Provider.ParametersOnOpening.AddOrChange("Base", this.GetCurrentBase().ToString());
                    if (onEndPoint)
                    {
                        this.Provider.ParametersOnOpening.AddOrChange("EndPoint", passedPointName);
                    }
                    else if (onHelpPoint)
                    {
                        this.Provider.ParametersOnOpening.AddOrChange("HelpPoint", passedPointName);
                    }
                }
            }
            else
            {
                this.trace.WriteLine(TraceEventType.Warning, "[ModePos] relecture de parametre non valid");
            }
        }

        /// <summary>
        /// Methode declenchant la prise de point par YES sans passer par la fenetre iLF
        /// </summary>
        /// <param name="parameters">Ensemble de clefs injectées par la fenêtre iLF contenant le nom du point à traiter</param>
        public void ExternalTouchUp(InlineFormParameters parameters)
        {
            // Same setup as ModePosOn, but the parameters come from the caller instead of the
            // form's own Parameters, and on success only the FDAT values are written back.
            MotionType motion = MotionType.TYP_PTP;          // cf enum MotionType
            string toolNumText = "-1";             //  numero d'outil ou nom de la variable
            string baseNumText = "-1";
            PositionType typePose = PositionType.TYP_E6POS;        // cf enum TYP_E6POS;

            bool externalTcp = false;
            bool isGlobal = false;

            bool readParamOk = provider.ReadParamForTouchUp(parameters, out motion, out baseNumText, out toolNumText, out typePose, out externalTcp, out isGlobal);

            bool endPointPresent = parameters.ContainsKey("EndPoint");
            bool helpPointPresent = parameters.ContainsKey("HelpPoint");

            // Get info for iteration        
            if (readParamOk)
            {
                string passedPointName = string.Empty;
                PointTargetType pt = PointTargetType.EndPoint;
                // A circular move carrying both names asks the user which one to reteach, and
                // Cancel returns at once. Otherwise the end point is used when present, with pt
                // left at its EndPoint default; with no EndPoint name a warning is traced and
                // nothing happens.
                if ((motion == MotionType.TYP_CIRC) & endPointPresent & helpPointPresent)
                {
                    // DialogAskForHelpOrTargetPoint throws NotSupportedException for an unknown
                    // answer, and this method does not catch it.
                    switch (this.DialogAskForHelpOrTargetPoint())
                    {
                        case MessageHelper.PointQuestionResult.Cancel:
                            passedPointName = string.Empty;
                            return;

                        case MessageHelper.PointQuestionResult.TargetPoint:
                            passedPointName = parameters["EndPoint"];
                            pt = PointTargetType.EndPoint;
                            break;

                        case MessageHelper.PointQuestionResult.HelpPoint:
                            passedPointName = parameters["HelpPoint"];
                            pt = PointTargetType.HelpPoint;
                            break;
                    }
                }
                else if (endPointPresent)
                {
                    passedPointName = parameters["EndPoint"];
                }
                else
                {
                    this.trace.WriteLine(TraceEventType.Warning, "[ExternalTouchUp] no exisiting points name in params");
                    return;
                }

                // Forced like ModePosOn: the user still sees the confirmation inside, but not the
                // choice of an FDAT-only update.
                var checkFeedback = this.CheckorChangeorCreatePointWithMessage(
                    pt,
                    passedPointName,
                    typePose,
                    toolNumText,
                    baseNumText,
                    toolNumText,
                    baseNumText,
                    externalTcp,
                    isGlobal,
                    true
                );

                // Update the parameters from the 'point' values
                if (checkFeedback == CheckFeedback.RetouchedUp)
                {
                    // CancelByUser and NotChanged leave the FDAT values as they were.
                    this.Provider.UpdateFDatValues(passedPointName, toolNumText, baseNumText, externalTcp, isGlobal);
                }
            }
            else
            {
                this.trace.WriteLine(TraceEventType.Warning, "[ExternalTouchUp] relecture de parametre non valid");
            }
        }

        private void TouchUpCore(string pointName)
        {
            this.TouchUpCore(pointName, this.GetCurrentTool(), this.GetCurrentBase(), IpoMode.Base);
        }

        /// <summary>
        /// Teaches only when CheckTouchUpAndWriteErrors answers Ok, passing false as its second
        /// argument (PrepareTypeOfDeclarePoint passes true); any other answer returns silently.
        /// Exceptions from either jogging call are traced and shown in an error box with the point,
        /// tool, base and interpolation mode as message arguments, and are not rethrown.
        /// </summary>
        private void TouchUpCore(string pointName, int toolIndex, int baseIndex, IpoMode ipoMode)
        {
            try
            {
                var touchupAnswer = this.Provider.Jogging.CheckTouchUpAndWriteErrors(pointName, false);
                if (touchupAnswer == CheckTouchUpAnswer.Ok)
                {
                    this.Provider.Jogging.TouchUpUsingDefaultCorrectionFramesIfEnabled(pointName, baseIndex, toolIndex, ipoMode);
                }
            }
            catch (Exception exc)
            {
                this.trace.WriteException(exc, true);
                var answer = provider.Messages.ShowMessageBox("SeldeTraName"
                                          , "MessageTouchupError"     // Message sur erreur Touchup
                                          , MessageBoxButtons.Ok
                                          , MessageBoxSymbols.Error
                                          , pointName
                                          , toolIndex
                                          , baseIndex
                                          , ipoMode);
            }
        }

        /// <summary>
        /// Returns the integer literal, or the value of a declared Int variable with that name; any
        /// other text gives 0 (TryParse's value), and only an exception gives -1.
        /// </summary>
        internal int getNumOrVarValue(string text)
        {
            // Example: " 5 " trims and parses to 5; "ABC" fails TryParse, which sets num to 0, and
            // stays 0 unless ABC is a declared Int. A null text throws at Trim and lands in the
            // catch, giving -1.
            int num = -1;

            try
            {
                string trimmedText = text.Trim();
                if (int.TryParse(trimmedText, out num) == false)
                {
                    VariableType varType = Helper.GetFieldValueType(this.Provider.Variables, trimmedText);
                    if (Helper.IsVariableDeclaredLocalOrGlobal(varType))
                    {
                        if (Helper.Is(varType, VariableType.Int))
                        {
                            num = this.Provider.Variables.GetIntVariable(trimmedText);
                        }
                    }
                }
            }
            catch (Exception)
            {
                num = -1;
            }

            return num;
        }

        internal MessageHelper.PointQuestionResult DialogAskForHelpOrTargetPoint()
        {
            // Shows a question box with three button keys and maps the returned key to a
            // PointQuestionResult; any key not listed below reaches default and throws
            // NotSupportedException.
            switch (this.Provider.Messages.ShowMessageBox(MessageBoxSymbols.Question
                                                        , "SeldeTraName"
                                                        , new string[] 
                                                        { 
                                                          "BpMsgTouchUpOnEndPoint"                   // bouton TargetPoint
                                                        , "BpMsgTouchUpOnHelpPoint"                 // bouton HelpPoint
                                                        , "BpMsgTouchUpCancel"                        // bouton Cancel
                                                        }
                                                        , "MessageTouchUpOnEndPointOrHelpPoint"      // TouchUp on target point or help point ?  {0}
                                                        , null))
            {
                // Both the "Cancel" answer and the Cancel button key cancel.
                case "Cancel":
                case "BpMsgTouchUpCancel":
                    return MessageHelper.PointQuestionResult.Cancel;

                case "BpMsgTouchUpOnHelpPoint":
                    return MessageHelper.PointQuestionResult.HelpPoint;

                case "BpMsgTouchUpOnEndPoint":
                    return MessageHelper.PointQuestionResult.TargetPoint;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// returns the currently used tool
        /// </summary>
        public int GetCurrentTool()
        {
            return this.provider.Variables.GetIntVariable("$ACT_TOOL");
        }

        /// <summary>
        /// returns the currently used base
        /// </summary>
        public int GetCurrentBase()
        {
            return this.provider.Variables.GetIntVariable("$ACT_BASE");
        }

        /// <summary>
        /// returns the max tool number
        /// </summary>
        public int GetMaxTool()
        {
            // MAX_TOOL is the upper bound in IsValidToolWithMessage, which accepts tools from 0 up
            // to this value inclusive.
            return this.provider.Variables.GetIntVariable("MAX_TOOL");
        }

        /// <summary>
        /// returns the max base number
        /// </summary>
        public int GetMaxBase()
        {
            // MAX_BASE is the upper bound in IsValidBaseWithMessage, which accepts bases from 0 up
            // to this value inclusive.
            return this.provider.Variables.GetIntVariable("MAX_BASE");
        }

        /// <summary>
        /// returns the base comment (= user's name) or the name of the base structure  
        /// </summary>
        public string GetBaseName(string baseNum)
        {
            // baseNum may be a literal or a variable name, resolved by Helper.GetValue; 0 maps to
            // "WORLD" and any other index reads BASE_NAME[i,], so "3" reads BASE_NAME[3,]. When
            // the text cannot be resolved the result stays empty, and surrounding double quotes of
            // the KRL string are trimmed before return.
            int baseIndex = 0;
            string baseName = "";

            if (Helper.GetValue<int>(baseNum, this.provider.Variables, out baseIndex))
            {
                if (baseIndex == 0)
                {
                    baseName = "WORLD";
                }
                else
                {
                    string varName = "BASE_NAME[{0},]";
                    baseName = this.provider.Variables.GetLocalVariable<string>(string.Format(varName, baseIndex));
                }
            }
            return baseName.Trim(new char[] { '"' });
        }

        /// <summary>
        /// returns the tool comment (= user's name) or the name of the tool structure  
        /// </summary>
        public string GetToolName(string toolNum)
        {
            // Same lookup as GetBaseName: 0 maps to "Flange", another index reads TOOL_NAME[i,],
            // unresolved text gives an empty name, and double quotes are trimmed.
            int toolIndex = 0;
            string toolName = "";

            if (Helper.GetValue<int>(toolNum, this.provider.Variables, out toolIndex))
            {
                if (toolIndex == 0)
                {
                    toolName = "Flange";
                }
                else
                {
                    string varName = "TOOL_NAME[{0},]";
                    toolName = this.provider.Variables.GetLocalVariable<string>(string.Format(varName, toolIndex));
                }
            }
            return toolName.Trim(new char[] { '"' });
        }

        /// <summary>
        /// utilitary function
        /// </summary>
        public int GetVelPtpFromVelCp(string velCp)
        {
            // Starts from DEF_VEL_PTP, which is returned when velCp can't be resolved or a read
            // inside the try throws. Otherwise the CP velocity becomes a percentage of DEF_VEL_CP:
            // with DEF_VEL_CP 2 and velCp "0.5", 0.5 * 100 / 2 = 25. The int cast truncates, so
            // 25.9 gives 25.
            double velPtp = this.Provider.Variables.GetDoubleVariable("DEF_VEL_PTP");
            try
            {

                double d;
                if (Helper.GetValue<double>(velCp, this.Provider.Variables, out d))
                {
                    //Update velPtp
                    velPtp = d * 100.0 / this.Provider.Variables.GetDoubleVariable("DEF_VEL_CP");
                }
            }
            catch (Exception)
            {
            }

            return (int)velPtp;
        }

        /// <summary>
        /// utilitary function
        /// </summary>
        public double GetVelCpFromVelPtp(string velPtp)
        {
            // Inverse of GetVelPtpFromVelCp: a PTP percentage becomes a CP velocity, "25" with
            // DEF_VEL_CP 2 giving 25 * 2 / 100 = 0.5, rounded to two decimals. Unresolved input
            // returns DEF_VEL_CP, rounded the same way.
            double velCp = this.Provider.Variables.GetDoubleVariable("DEF_VEL_CP");
            try
            {
                double d;
                if (Helper.GetValue<double>(velPtp, this.Provider.Variables, out d))
                {
                    //Update velCp
                    velCp = d * this.Provider.Variables.GetDoubleVariable("DEF_VEL_CP") / 100.0;
                }
            }
            catch (Exception)
            {
            }

            return Math.Round(velCp, 2);
        }

        /// <summary>
        /// Same percentage conversion as the velocity pair, with DEF_ACC_PTP as fallback and
        /// DEF_ACC_CP as the 100 % reference: accCp "1.5" with DEF_ACC_CP 3 gives 50, truncated to
        /// int.
        /// </summary>
        public int GetAccPtpFromAccCp(string accCp)
        {
            double accPtp = this.Provider.Variables.GetDoubleVariable("DEF_ACC_PTP");
            try
            {

                double d;
                if (Helper.GetValue<double>(accCp, this.Provider.Variables, out d))
                {
                    //Update accPtp
                    accPtp = d * 100.0 / this.Provider.Variables.GetDoubleVariable("DEF_ACC_CP");
                }
            }
            catch (Exception)
            {
            }

            return (int)accPtp;
        }

        /// <summary>
        /// Back from a PTP percentage to a CP acceleration: "50" with DEF_ACC_CP 3 gives 1.5,
        /// rounded to two decimals; unresolved input returns DEF_ACC_CP.
        /// </summary>
        public double GetAccCpFromAccPtp(string accPtp)
        {
            double accCp = this.Provider.Variables.GetDoubleVariable("DEF_ACC_CP");
            try
            {
                double d;
                if (Helper.GetValue<double>(accPtp, this.Provider.Variables, out d))
                {
                    //Update accCp
                    accCp = d * this.Provider.Variables.GetDoubleVariable("DEF_ACC_CP") / 100.0;
                }
            }
            catch (Exception)
            {
            }

            return Math.Round(accCp, 2);
        }

        /// <summary>
        /// check if tool number exists compared with max_tool and generate error message
        /// </summary>        
        public bool IsValidToolWithMessage(string toolText)
        {
            // Each failure (empty text, text that resolves to no integer, a negative number, or
            // one above MAX_TOOL) is raised as an Exception whose message comes from Resources, so
            // the single catch both traces it and shows it; ex.Message is passed as the box text.
            // With MAX_TOOL 16, "16" is accepted and "17" shows MessageToolUpperThanMax.
            try
            {
                int toolNum = this.TryGetToolNumValue(toolText);
                int maxTool = this.GetMaxTool();
                if (toolNum < 0)
                {
                    throw new Exception(this.Provider.Resources.GetString("MessageToolCannotBeNegative"));
                }
                else if (toolNum > maxTool)
                {
                    throw new Exception(this.Provider.Resources.GetString("MessageToolUpperThanMax", maxTool));
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.trace.WriteException(ex, true);
                MessageBoxButtons answer = provider.Messages.ShowMessageBox("SeldeTraName"
                                          , ex.Message
                                          , MessageBoxButtons.Ok
                                          , MessageBoxSymbols.Error);
                return false;
            }
        }

        /// <summary>
        /// check if base number exists compared with max_base and generate error message
        /// </summary>        
        public bool IsValidBaseWithMessage(string baseText)
        {
            // Same checks as IsValidToolWithMessage against MAX_BASE; here the exception message
            // is shown but not traced.
            try
            {
                int baseNum = this.TryGetBaseNumValue(baseText);
                int maxBase = this.GetMaxBase();
                if (baseNum < 0)
                {
                    throw new Exception(this.Provider.Resources.GetString("MessageBaseCannotBeNegative"));
                }
                else if (baseNum > maxBase)
                {
                    throw new Exception(this.Provider.Resources.GetString("MessageBaseUpperThanMax", maxBase));
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBoxButtons answer = provider.Messages.ShowMessageBox("SeldeTraName"
                                          , ex.Message
                                          , MessageBoxButtons.Ok
                                          , MessageBoxSymbols.Error);
                return false;
            }
        }

        /// <param name="target">nom du paramètre</param>
        /// <param name="isExternalTcp">externalTCP to true if "EXT" is selected from the parameters </param>
        public CheckFeedback CheckorChangeorCreatePointWithMessage(PointTargetType target,
                                                                string pointName,
                                                                PositionType newPointType,
                                                                string oldToolText,
                                                                string oldBaseText,
                                                                string toolText,
                                                                string baseText,
                                                                bool isExternalTcp = false,
                                                                bool isGlobal = false,
                                                                bool ForceTouchUp = false)
        {
            // Array names are resolved first: Helper.RealParamTable rewrites the name or returns
            // one of two sentinel strings, "ErreurParam!" and "ErreurVar!", each of which ends in
            // a warning and CancelByUser.
            if (pointName.Contains('[') && pointName.Contains(']'))
            {
                pointName = Helper.RealParamTable(provider.Variables, pointName);
                if (pointName == "ErreurParam!")
                {
                    provider.Messages.ShowMessageBox("SeldeTraName"
                                                    , "MessageErrorIndexTableName"      // Nom de la table incorect
                                                    , MessageBoxButtons.Ok
                                                    , MessageBoxSymbols.Warning);
                    return CheckFeedback.CancelByUser;
                }
                else if (pointName == "ErreurVar!")
                {
                    provider.Messages.ShowMessageBox("SeldeTraName"
                                                    , "MessageUsingFalseTabl"           // Erreur la variable n'est pas une table
                                                    , MessageBoxButtons.Ok
                                                    , MessageBoxSymbols.Warning);
                    return CheckFeedback.CancelByUser;
                }
                string fieldName;
                // The position data sits in the X-prefixed variable: a plain P1 gives XP1, and a
                // structure member S.P1 gets the X after the dot, S.XP1. A value equal to "{E6POS:
                // }" is refused with MessageErrorPointName.
                if (pointName.Contains('.')) fieldName = pointName.Insert(pointName.IndexOf(".") + 1, "X");
                else fieldName = "X" + pointName;

                if (provider.Variables.GetVariable<string>(fieldName) == "{E6POS: }")
                {
                    provider.Messages.ShowMessageBox("SeldeTraName"
                                            , "MessageErrorPointName"
                                            , MessageBoxButtons.Ok, MessageBoxSymbols.Warning, "X" + pointName);

                    return CheckFeedback.CancelByUser;
                }
            }
            else if (pointName.Contains('.'))
            {
                // Structure members without an index: the X-prefixed member must be declared
                // (otherwise MessageUsingFalseTabl) and must not hold "{E6POS: }".
                string fieldName = pointName.Insert(pointName.IndexOf(".") + 1, "X");

                VariableType varType = Helper.GetFieldValueType(provider.Variables, fieldName);
                if (Helper.Is(varType, VariableType.Undeclared))
                {
                    provider.Messages.ShowMessageBox("SeldeTraName"
                                                    , "MessageUsingFalseTabl"       // Le nom de table n'existe pas
                                                    , MessageBoxButtons.Ok
                                                    , MessageBoxSymbols.Warning);
                    return CheckFeedback.CancelByUser;
                }
                if (provider.Variables.GetVariable<string>(fieldName) == "{E6POS: }")
                {
                    provider.Messages.ShowMessageBox("SeldeTraName"
                                            , "MessageErrorPointName"
                                            , MessageBoxButtons.Ok
                                            , MessageBoxSymbols.Warning, pointName);
                    return CheckFeedback.CancelByUser;
                }
            }

            // Plain names come straight here. The old tool/base text is stored on the point and
            // the new text passed separately, so the overload below can tell a frame change from
            // an unchanged one; isExternalTcp selects IpoMode.Tcp, otherwise IpoMode.Base.
            PointModel point = new PointModel(pointName, target);

            point.toolName = oldToolText;
            point.baseName = oldBaseText;
            point.ipoMode = isExternalTcp ? IpoMode.Tcp : IpoMode.Base;
            point.isGlobal = isGlobal;

            return this.CheckorChangeorCreatePointWithMessage(point, newPointType, toolText, baseText, ForceTouchUp);
        }

        /// <summary>
        /// Core decision, returning CancelByUser, RetouchedUp or NotChanged. It rejects a name
        /// already declared with a non-position type, offers to create an undeclared plain name,
        /// then for an existing point handles a type or scope change, and otherwise either confirms
        /// a touch-up or offers an FDAT-only update.
        /// </summary>
        public CheckFeedback CheckorChangeorCreatePointWithMessage(PointModel point,
                                                                   PositionType newPointType,
                                                                   string newToolName,
                                                                   string newBaseName,
                                                                   bool ForceTouchUp = false)
        {
            // Empty or unresolvable text gives -1 from these helpers. The default text "-1" used
            // by ModePosOn also parses to -1, so the next lines turn it into tool 1 and base 0.
            int toolNum = GetToolNumValue(point.toolName);
            int toolVarEltNum = GetToolNumValue(newToolName);
            int baseNum = GetBaseNumValue(point.baseName);
            int baseVarEltNum = GetBaseNumValue(newBaseName);

            // -1 = Can't use 0 because sometimes we need the $IPO_MODE with BTOOL[0]
            if (toolVarEltNum == -1) toolVarEltNum = 1;
            if (baseVarEltNum == -1) baseVarEltNum = 0;

            // Type currently declared for point.xName, compared below with newVarType, the type
            // the form asks for.
            VariableType oldVarType = Helper.GetFieldValueType(provider.Variables, point.xName);
            VariableType newVarType = Helper.ToVariableType(newPointType);

            // Test if the variable already exist and if its type is a point or PointGroup type or undeclared
            if (!Helper.IsPoint(oldVarType) && !Helper.Is(oldVarType, VariableType.Undeclared))
            {
                var answer = provider.Messages.ShowMessageBox("SeldeTraName"
                                           , "MessageConflictDeclaration"       // Le nom que vous avez choisi correspond à une déclaration existante
                                           , MessageBoxButtons.Ok
                                           , MessageBoxSymbols.Warning, point.name, oldVarType.ToString());
                return CheckFeedback.CancelByUser;
            }

            // Create the point if this position doesn't exist
            if (!Helper.IsPoint(oldVarType) && Helper.Is(oldVarType, VariableType.Undeclared))    // not a point
            {
                // Only a plain name may be created; table elements and structure members must
                // already be declared, and get MessageUsingFalseTabl or MessageUsingFalseStruct
                // instead.
                if (!point.name.Contains("[") && !point.name.Contains("]") && !point.name.Contains("."))
                {
                    // Pas de "table" ou de "structure" alors on crée la Frame
                    if (point.name.Length < 24) // names shorter than 24 characters (23 at most)
                    {
                        MessageBoxButtons answer = provider.Messages.ShowMessageBox("SeldeTraName"
                                                     , "MessageCreatePoint"             // le nom ... n'existe pas, voulez-vous le créer ?
                                                     , MessageBoxButtons.YesNo
                                                     , MessageBoxSymbols.Question, point.name);
                        // Yes declares the point through PrepareTypeOfDeclarePoint and then
                        // teaches it at once with the new frame numbers; No, or a failed
                        // declaration, drops through to the CancelByUser at the end of this
                        // branch.
                        if (answer == MessageBoxButtons.Yes)
                        {
                            if (this.PrepareTypeOfDeclarePoint(point.xName, newVarType, point.isGlobal))
                            {
                                this.TouchUpCore(point.xName, toolVarEltNum, baseVarEltNum, point.ipoMode);
                                return CheckFeedback.RetouchedUp;
                            }
                        }
                    }
                    else
                    {
                        provider.Messages.ShowMessageBox("SeldeTraName"
                                                    , "MessageVarToLong"                      // La longueur du nom de la variable est trop grande (24 car max)
                                                    , MessageBoxButtons.Ok
                                                    , MessageBoxSymbols.Warning);
                        return CheckFeedback.CancelByUser;
                    }
                }
                else if (point.name.Contains("[") && point.name.Contains("]"))
                {
                    MessageBoxButtons answer = provider.Messages.ShowMessageBox("SeldeTraName"
                                                 , "MessageUsingFalseTabl"       // Erreur la variable n'est pas une table
                                                 , MessageBoxButtons.Ok
                                                 , MessageBoxSymbols.Warning);
                    return CheckFeedback.CancelByUser;
                }
                else if (point.name.Contains("."))
                {
                    MessageBoxButtons answer = provider.Messages.ShowMessageBox("SeldeTraName"
                                                 , "MessageUsingFalseStruct"     // Erreur la variable n'est pas une structure
                                                 , MessageBoxButtons.Ok
                                                 , MessageBoxSymbols.Warning);
                    return CheckFeedback.CancelByUser;
                }

                return CheckFeedback.CancelByUser;
            }

            // Strips the other flag bits of oldVarType so that only the position kind is compared
            // with newVarType.
            VariableType oldVarEltType = oldVarType & VariableType.MaskPoint;

            // The point already exists, we now have to check if the point type and the coordinates system already exist, or change the
            // point type and/or coordinates system
            if (Helper.IsPoint(oldVarType))
            {
                // Scope the data variable has now; point.isGlobal is the scope requested by the
                // form.
                bool goalIsGlobal = Helper.isGlobalVariable(provider.Variables, point.xName);

                // change type Point
                if ((goalIsGlobal != point.isGlobal) || (oldVarEltType != newVarType))
                {
                    // Starts at Yes so a scope-only change skips the type question and goes
                    // straight to the scope question; Cancel on the type question also skips the
                    // scope question.
                    MessageBoxButtons answer = MessageBoxButtons.Yes;

                    if (oldVarEltType != newVarType)
                    {
                        answer = provider.Messages.ShowMessageBox("SeldeTraName"
                                         , "MessageChangeCoordsType"        // ce point ... existe en {0}. Voulez-vous le changer en {1} basé en {2} ?
                                         , MessageBoxButtons.Yes | MessageBoxButtons.Cancel
                                         , MessageBoxSymbols.Warning, oldVarEltType.ToString(), newVarType.ToString(), point.name);
                    }

                    if (goalIsGlobal != point.isGlobal && answer == MessageBoxButtons.Yes)
                    {
                        string message = (point.isGlobal ? "MessageChangeLocalToGlobal" : "MessageChangeGlobalToLocal");
                        answer = provider.Messages.ShowMessageBox("SeldeTraName"
                                        , message             // "Le point ... existe en {0}, voulez-vous changer son type en {1} ?"
                                        , MessageBoxButtons.Yes | MessageBoxButtons.Cancel
                                        , MessageBoxSymbols.Warning, point.name);
                    }

                    // The type change rewrites the declaration in the file of its current scope
                    // and reteaches it; the scope change then moves both the X and the F
                    // declarations. Either step failing shows an error box and returns
                    // CancelByUser, and RetouchedUp is returned even when only the scope moved.
                    if (answer == MessageBoxButtons.Yes)
                    {
                        if (oldVarEltType != newVarType)
                        {
                            try
                            {
                                this.changePointType(point.xName, oldVarEltType, newVarType, goalIsGlobal);
                                this.TouchUpCore(point.xName, toolVarEltNum, baseVarEltNum, point.ipoMode);
                            }
                            catch (Exception ex)
                            {
                                this.trace.WriteException(ex, true);
                                provider.Messages.ShowMessageBox("SeldeTraName"
                                                            , "MessageChangePointTypeError"       // Erreur de changement du type de point
                                                            , MessageBoxButtons.Ok
                                                            , MessageBoxSymbols.Error);
                                return CheckFeedback.CancelByUser;
                            }
                        }

                        if (goalIsGlobal != point.isGlobal)
                        {
                            try
                            {
                                // The F variable's declaration is matched with the type text FDAT,
                                // while the one-argument overload reads the X variable's type from
                                // the controller.
                                this.changeDeclarationScope(point.xName);
                                this.changeDeclarationScope(point.fName, "FDAT");
                            }
                            catch (Exception ex)
                            {
                                this.trace.WriteException(ex, true);
                                provider.Messages.ShowMessageBox("SeldeTraName"
                                                            , "MessageChangePointTypeError"       // Erreur de changement du type de point
                                                            , MessageBoxButtons.Ok
                                                            , MessageBoxSymbols.Error);
                                return CheckFeedback.CancelByUser;
                            }
                        }
                        return CheckFeedback.RetouchedUp;
                    }
                    return CheckFeedback.CancelByUser;
                }
                else if (!ForceTouchUp)
                {
                    // prendre ou pas de point

                    var parameterName = "";
                    // Maps the point target to the form parameter that names it, for the
                    // comparison with ParametersOnOpening below.
                    switch (point.PointTarget)
                    {
                        case PointTargetType.EndPoint:
                            parameterName = "EndPoint";
                            break;

                        case PointTargetType.HelpPoint:
                            parameterName = "HelpPoint";
                            break;
                    }


                    // The question is skipped when the form opened on this very point (or the
                    // variable is not declared local or global) and neither tool nor base changed,
                    // -1 on the old side counting as no change. Example: old tool 2 and new tool
                    // 2, old base -1 and new base 5 on the opened point: no question, and
                    // NotChanged is returned.
                    if (((provider.ParametersOnOpening.ContainsKey(parameterName) &&
                        string.Equals(provider.ParametersOnOpening[parameterName], point.name)) ||
                        !Helper.IsVariableDeclaredLocalOrGlobal(oldVarType))
                        && ((toolNum == -1 || toolNum == toolVarEltNum) && (baseNum == -1 || baseNum == baseVarEltNum))
                        )
                    {
                        // Parameters already contain all informations and no changeTool and no changeBase
                    }
                    else
                    {
                        // Message arguments: tool and base as display text from getToolText and
                        // getBaseText, and the mode as "#BASE" or the localized external-TCP
                        // label.
                        string messageId = goalIsGlobal ? "MessageTouchupGlobalCoords" : "MessageTouchupCoords";

                        string newToolText = this.getToolText(toolVarEltNum.ToString());
                        string newbaseText = this.getBaseText(baseVarEltNum.ToString());

                        string mode = (point.ipoMode == IpoMode.Base) ? "#BASE" : provider.Resources.GetString("IlfExternalTcpLabel");

                        MessageBoxButtons result = MessageBoxButtons.No;
                        result = provider.Messages.ShowMessageBox("SeldeTraName"
                                                            , messageId                   // "La prise de point {0} en {1} et {2} coordonnées {3} ?"
                                                            , MessageBoxButtons.YesNoCancel
                                                            , MessageBoxSymbols.Warning
                                                            , point.name, newToolText, newbaseText, mode);
                        // Yes sets ForceTouchUp so the touch-up below runs; No rewrites only the
                        // FDAT tool/base values and ends in NotChanged; Cancel returns
                        // CancelByUser.
                        switch (result)
                        {
                            case MessageBoxButtons.Yes:
                                ForceTouchUp = true;      // yes in touchup to go take a point
                                break;

                            case MessageBoxButtons.No:
                                this.UpdateFDatWithConstantValues(newToolName, newBaseName, point, goalIsGlobal);
                                break;

                            case MessageBoxButtons.Cancel:
                                return CheckFeedback.CancelByUser;    // not change, not touchup                             
                        }
                    }
                }
                else
                {
                    // Forced path: the user can still refuse with Cancel, but cannot choose an
                    // FDAT-only update.
                    string messageId = goalIsGlobal ? "MessageTouchupGlobalCoords" : "MessageTouchupCoords";

                    string newToolText = this.getToolText(toolVarEltNum.ToString());
                    string newbaseText = this.getBaseText(baseVarEltNum.ToString());

                    string mode = (point.ipoMode == IpoMode.Base) ? "#BASE" : provider.Resources.GetString("IlfExternalTcpLabel");

                    MessageBoxButtons result = provider.Messages.ShowMessageBox("SeldeTraName"
                                                        , messageId                   // "La prise de point {0} en {1} et {2} coordonnées {3} ?"
                                                        , MessageBoxButtons.Yes | MessageBoxButtons.Cancel
                                                        , MessageBoxSymbols.Warning
                                                        , point.name, newToolText, newbaseText, mode);
                    if (result == MessageBoxButtons.Cancel)
                    {
                        return CheckFeedback.CancelByUser;
                    }
                }

                if (ForceTouchUp)
                {
                    // Teaches the X variable with the new tool and base numbers and the chosen
                    // interpolation mode.
                    this.TouchUpCore(point.xName, toolVarEltNum, baseVarEltNum, point.ipoMode);
                    return CheckFeedback.RetouchedUp;
                }
            }
            // Reached when the user chose No, or when no question was needed.
            return CheckFeedback.NotChanged;
        }

        /// <summary>
        /// When the new tool or base text names a variable, the value read through
        /// point.toolEltName or point.baseEltName is written as a number in its place; literal text
        /// passes through unchanged. The external-TCP flag given to UpdateFDatValues is true only
        /// for IpoMode.Tcp.
        /// </summary>
        private void UpdateFDatWithConstantValues(string newToolName, string newBaseName, PointModel point, bool isGlobal)
        {

            VariableType toolVarType = Helper.GetFieldValueType(provider.Variables, newToolName);

            string toolNewValue = newToolName;
            if (Helper.Is(toolVarType, VariableType.Variable))
            {
                int toolNum;
                if (Helper.GetValue<int>(point.toolEltName, provider.Variables, out toolNum))
                {
                    toolNewValue = toolNum.ToString();
                }
            }

            VariableType baseVarType = Helper.GetFieldValueType(provider.Variables, newBaseName);

            string baseNewValue = newBaseName;
            if (Helper.Is(baseVarType, VariableType.Variable))
            {
                int baseNum;
                if (Helper.GetValue<int>(point.baseEltName, provider.Variables, out baseNum))
                {
                    baseNewValue = baseNum.ToString();
                }
            }

            provider.UpdateFDatValues(point.name, toolNewValue, baseNewValue, (point.ipoMode == IpoMode.Tcp), isGlobal);
        }

        private PositionStructureBase GetPositionVariable(string variableName)
        {
            VariableType type = Helper.GetFieldValueType(this.Provider.Variables, variableName);
            PositionStructureBase res = null;

            if (Helper.IsPoint(type))
            {
                string positionValue = this.Provider.Variables.GetLocalVariable<string>(variableName);

                switch (type & VariableType.MaskPoint)
                {
                    case VariableType.Frame:
                        res = new FrameStructure(this.Provider, variableName);
                        break;

                    case VariableType.Pos:
                        res = new PosStructure(this.Provider, variableName);
                        break;

                    case VariableType.E6Pos:
                        res = new E6PosStructure(this.Provider, variableName);
                        break;

                    case VariableType.Axis:
                        res = new AxisStructure(this.Provider, variableName);
                        break;

                    case VariableType.E6Axis:
                        res = new E6AxisStructure(this.Provider, variableName);
                        break;
                }

                if (res != null)
                {
                    res.InitFromVariablesProvider(this.Provider.Variables);
                }
            }

            return res;
        }

        /// <summary>
        /// Converts the stored value between axis and Cartesian form on the controller and writes a
        /// fresh declaration of the new type in the file chosen by isGlobal. Axis to Cartesian uses
        /// FORWARD; Cartesian to axis uses INVERSE with $AXIS_ACT as the reference axis position;
        /// two Cartesian or two axis kinds keep the text as it is.
        /// </summary>
        private void changePointType(string pointName, VariableType oldPoint_Type, VariableType newPoint_Type, bool isGlobal)
        {
            string positionValue = this.Provider.Variables.GetVariable<string>(pointName);
            string newPositionValue = positionValue;

            // Reset before either conversion so a status left by an earlier call is not read
            // below.
            RobotImpl.Instance.KRLVariables.SetVar("", KrlVarErrorStatus, "0");
            if (Helper.IsArticularPoint(oldPoint_Type) && Helper.IsCartesianPoint(newPoint_Type))
            {
                newPositionValue = RobotImpl.Instance.KRLVariables.ShowExpression("FORWARD (" + positionValue + ",CS_CoordinatesConvertion)");
            }

            if (Helper.IsCartesianPoint(oldPoint_Type) && Helper.IsArticularPoint(newPoint_Type))
            {
                newPositionValue = RobotImpl.Instance.KRLVariables.ShowExpression("INVERSE (" + positionValue + ",$AXIS_ACT,CS_CoordinatesConvertion)");
            }

            PositionStructureBase position = GetPositionStructureFor(pointName, newPoint_Type);

            // Read after both possible conversions; when neither ran it still holds the 0 written
            // above, so the unchanged value fills the structure. A nonzero status redeclares the
            // structure without the converted values.
            int res = RobotImpl.Instance.KRLVariables.ShowVar<int>("", KrlVarErrorStatus);

            if (res == 0)
            {
                position.InitFromKrlValue(newPositionValue);
            }

            this.Redeclare(pointName, newPoint_Type.ToString(), position.ToKrl(), isGlobal);
        }

        /// <summary>
        /// Declares an undeclared point with the requested type, through GlobalRedeclare when
        /// global is true and the module's Redeclare otherwise. It returns true only when a
        /// structure exists for the type and the declaration call doesn't throw; an exception from
        /// the touch-up check returns false before anything is declared.
        /// </summary>
        private bool PrepareTypeOfDeclarePoint(string pointName, VariableType type, bool global)
        {
            // Test if we can declare the point with the $POS_ACT, or if it's safer to use the $AXIS_ACT.
            // Reason : When standing upon a singularity, it can occur to want for instance to declare
            // the point in cartesian coordinates, while the current axis coordinates gives us indirectly
            // several forms of possible positions.
            CheckTouchUpAnswer checkTouchUpResult = CheckTouchUpAnswer.CancelledByUser;

            try
            {
                checkTouchUpResult = this.Provider.Jogging.CheckTouchUpAndWriteErrors(pointName, true);
            }
            catch (Exception ex)
            {
                return false;
            }

            // Types other than Frame, Pos, E6Pos, Axis and E6Axis give null here, and the method
            // returns false without declaring.
            PositionStructureBase position = GetPositionStructureFor(pointName, type);

            if (position != null)
            {
                try
                {
                    if (global)
                    {
                        // Receives the new structure, not filled from the robot here; the teaching
                        // happens afterwards in TouchUpCore.
                        this.Provider.Module.GlobalRedeclare(position);
                    }
                    else
                    {
                        this.Provider.Module.Redeclare(position);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    string e = ex.Message;
                }
            }
            return false;
        }

        /// <summary>
        /// Empty text and text that resolves to no integer both throw with a message from
        /// Resources; the catch rethrows, so IsValidToolWithMessage shows that same message.
        /// </summary>
        private int TryGetToolNumValue(string textValue)
        {
            if (string.IsNullOrEmpty(textValue))
            {
                throw new Exception(this.Provider.Resources.GetString("MessageToolVarNameEmpty"));
            }

            int toolNum = -1;
            try
            {
                if (false == Helper.GetValue<int>(textValue, this.Provider.Variables, out toolNum))
                {
                    throw new Exception(this.Provider.Resources.GetString("MessageRegexError", "Tool", textValue));
                }
                return toolNum;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Non-throwing form used by the touch-up check: any failure becomes -1, which
        /// CheckorChangeorCreatePointWithMessage treats as no known value.
        /// </summary>
        private int GetToolNumValue(string textValue)
        {
            try
            {
                return TryGetToolNumValue(textValue);
            }
            catch
            {
                // ignore
            }
            return -1;
        }

        /// <summary>
        /// Same rules as TryGetToolNumValue, with the base message keys.
        /// </summary>
        private int TryGetBaseNumValue(string textValue)
        {
            if (string.IsNullOrEmpty(textValue))
            {
                throw new Exception(this.Provider.Resources.GetString("MessageBaseVarNameEmpty"));
            }

            int baseNum = -1;
            try
            {
                if (false == Helper.GetValue<int>(textValue, this.Provider.Variables, out baseNum))
                {
                    throw new Exception(this.Provider.Resources.GetString("MessageRegexError", "Base", textValue));
                }
                return baseNum;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Any failure becomes -1, as in GetToolNumValue.
        /// </summary>
        private int GetBaseNumValue(string textValue)
        {
            try
            {
                return TryGetBaseNumValue(textValue);
            }
            catch
            {
                // ignore
            }
            return -1;
        }

        /// <summary>
        /// Display text for the confirmation message. Example: toolNum "3" with TOOL_NAME[3,]
        /// holding "Gripper" gives "Tool[3]:Gripper", with an empty name "Tool[3]"; if the text
        /// itself names a variable, "Tool=" followed by that name.
        /// </summary>
        private string getToolText(string toolNum)
        {
            string toolName = GetToolName(toolNum);
            VariableType varToolType = Helper.GetFieldValueType(provider.Variables, toolNum);

            if (Helper.Is(varToolType, VariableType.Variable))
            {
                return "Tool=" + toolNum;
            }
            else if (string.IsNullOrWhiteSpace(toolName))
            {
                return "Tool[" + toolNum + "]";
            }
            else
            {
                return "Tool[" + toolNum + "]" + ":" + toolName;
            }
        }

        /// <summary>
        /// Same layout as getToolText with "Base", so "0" gives "Base[0]:WORLD".
        /// </summary>
        private string getBaseText(string baseNum)
        {
            string baseName = GetBaseName(baseNum);
            VariableType varBaseType = Helper.GetFieldValueType(provider.Variables, baseNum);

            if (Helper.Is(varBaseType, VariableType.Variable))
            {
                return "Base=" + baseNum;
            }
            else if (string.IsNullOrWhiteSpace(baseName))
            {
                return "Base[" + baseNum + "]";
            }
            else
            {
                return "Base[" + baseNum + "]" + ":" + baseName;
            }
        }

        /// <summary>
        /// Give the frame names to use to correct the base <br/>
        /// If the correction is disable this returns null string at each frame
        /// </summary>
        /// <param name="baseCorrection">BASE_CORR name</param>
        /// <param name="baseCorrection2">M_BASE_CORR name</param>
        private void GetBaseCorrectionIfEnabled(out string baseCorrection, out string baseCorrection2)
        {
            baseCorrection = null;
            baseCorrection2 = null;

            if (this.Provider.Variables.GetBoolVariable("BASE_CORR_ON") == true)
            {
                baseCorrection = "BASE_CORR";
            }

            if (this.Provider.Variables.GetBoolVariable("M_BAS_COR_ON") == true)
            {
                baseCorrection2 = "M_BASE_CORR";
            }
        }

        /// <summary>
        /// Give the frame names to use to correct the tool <br/>
        /// If the correction is disable this returns null string at each frame
        /// </summary>
        /// <param name="toolCorrection">TOOL_CORR_W name</param>
        /// <param name="toolCorrection2">TOOL_CORR name</param>
        private void GetToolCorrectionIfEnabled(out string toolCorrection, out string toolCorrection2)
        {
            toolCorrection = null;
            toolCorrection2 = null;

            if (this.Provider.Variables.GetBoolVariable("TOOL_CORR_W_ON") == true)
            {
                toolCorrection = "TOOL_CORR_W";
            }

            if (this.Provider.Variables.GetBoolVariable("TOOL_CORR_ON") == true)
            {
                toolCorrection2 = "TOOL_CORR";
            }
        }

        private PositionStructureBase ChangePointType(string pointName, VariableType point_Type, VariableType newPoint_VarType)
        {
            PositionStructureBase position = null;

            switch (point_Type & VariableType.MaskPoint)
            {
                case VariableType.Frame:
                    position = new FrameStructure(this.Provider, pointName);
                    break;

                case VariableType.Pos:
                    position = new PosStructure(this.Provider, pointName);
                    break;

                case VariableType.E6Pos:
                    position = new E6PosStructure(this.Provider, pointName);
                    break;

                case VariableType.Axis:
                    position = new AxisStructure(this.Provider, pointName);
                    break;

                case VariableType.E6Axis:
                    position = new E6AxisStructure(this.Provider, pointName);
                    break;
            }

            if (position != null)
            {
                position.InitFromVariablesProvider(this.Provider.Variables);
            }

            return null;
        }

        /// <summary>
        /// Compares the whole type value, with no MaskPoint applied, and returns null for anything
        /// but the five position kinds.
        /// </summary>
        private PositionStructureBase GetPositionStructureFor(string pointName, VariableType type)
        {
            PositionStructureBase position = null;
            switch (type)
            {
                case VariableType.Frame:
                    position = new FrameStructure(this.Provider, pointName);
                    break;

                case VariableType.Pos:
                    position = new PosStructure(this.Provider, pointName);
                    break;

                case VariableType.E6Pos:
                    position = new E6PosStructure(this.Provider, pointName);
                    break;

                case VariableType.Axis:
                    position = new AxisStructure(this.Provider, pointName);
                    break;

                case VariableType.E6Axis:
                    position = new E6AxisStructure(this.Provider, pointName);
                    break;
            }

            return position;
        }

        /// <summary>
        /// Redeclares a variable of a existing type.
        /// </summary>
        /// <param name="pointName">name of the variable</param>
        /// <param name="type">type of the new declared point</param>
        /// <param name="strValue">new value</param>
        private void Redeclare(string pointName, string type, string strValue, bool global)
        {
            // Rewrites or adds one declaration line: GLOBAL_POINTS.DAT for a global declaration,
            // otherwise the module file with its extension changed to .dat. Example: global, type
            // FDAT, name FP1 gives the line "DECL GLOBAL FDAT FP1 = " followed by strValue.
            KRCFileContent f = null;

            try
            {
                var filePath = global ? TouchUpProvider.GlobalPointsDatFileName : Path.ChangeExtension(this.Provider.Module.FileName, ".dat");

                string varName = pointName;
                string typeDecl = (global ? "DECL GLOBAL " : "DECL ") + type;
                string value = strValue;

                string lineToAdd = typeDecl + " " + varName + " = " + value;

                // Any word of 1 to 24 characters is accepted as the type, so an existing
                // declaration of the same name is replaced whatever its old type. The pattern
                // skips lines starting with a semicolon and, through (?!\w), does not see XP1
                // inside XP10.
                string pattern = string.Format(REGEX_VARIABLE_DECL_FORMAT, @"\w{1,24}", Regex.Escape(varName));

                f = new KRCFileContent(filePath, OpenModes.ReadWrite, EditModes.Auto);
                var oldDeclaration = f.GetLines().Select((l, i) => new { Text = l, Line = i })
                    .Where(a => Regex.IsMatch(a.Text, pattern, RegexOptions.IgnoreCase));

                // Exactly one match is replaced; zero or several matches fall back to inserting at
                // the ENDDAT line, which again needs exactly one such line, or nothing is written.
                if (oldDeclaration != null && oldDeclaration.Count() == 1)
                {
                    int oldDeclarationLine = oldDeclaration.First().Line;
                    f.ReplaceLines(oldDeclarationLine, lineToAdd);
                }
                else
                {
                    int nbLineMax = f.GetLines().Length;
                    oldDeclaration = f.GetLines().Select((l, i) => new { Text = l, Line = i })
                        .Where(a => a.Text.Trim().ToLower().StartsWith("enddat"));

                    if (oldDeclaration != null && oldDeclaration.Count() == 1)
                    {
                        int oldDeclarationLine = oldDeclaration.First().Line;
                        // Inserts at the ENDDAT line found above, so the declaration lands before it.
                        f.InsertLines(oldDeclarationLine, lineToAdd);
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure, including a file that cannot be opened; the finally block
                // still closes (with true) and disposes the file whenever it was opened.
                throw new Exception("Redeclare manipulation", ex);
            }
            finally
            {
                if (f != null)
                {
                    f.Close(true);
                    f.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the KRC path of the file declaring a variable, or an empty string for an
        /// undeclared one; a path ending in $GLOBAL.DAT is redirected to /R1/GLOBAL_POINTS.DAT
        /// before expansion.
        /// </summary>
        private string getKRCPath(string variableName)
        {
            try
            {
                if (provider.Variables.IsVariableDeclared(variableName))
                {
                    string variablePath = provider.Variables.GetPathOfVariable(variableName);

                    // redirect $GLOBAL.DAT to GLOBAL_POINTS.DAT
                    if (variablePath.EndsWith(GLOBALPOINTS_FILE_NAME_FROM_VARPATH, StringComparison.InvariantCultureIgnoreCase))
                    {
                        variablePath = "/R1/" + GLOBALPOINTS_FILE_NAME;
                    }
                    return SystemInfo.ExpandToKRCPath(variablePath);
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("getVariablePath", ex);
            }
        }

        /// <summary>
        /// Uses the variable's declared type name from the controller as the type text in the
        /// declaration pattern; any failure is wrapped again.
        /// </summary>
        private bool changeDeclarationScope(string variableName)
        {
            try
            {
                return changeDeclarationScope(variableName, provider.Variables.GetTypeOfVariable(variableName).ToString());
            }
            catch (Exception ex)
            {
                throw new Exception("changeDeclarationScope manipulation", ex);
            }
        }

        /// <summary>
        /// Moves one declaration to the other scope: the single matching line is found in the
        /// variable's current file, its value is read from the controller, a declaration with the
        /// opposite scope is written by Redeclare, and only then is the old line deleted. When the
        /// pattern matches zero or several lines nothing changes and false is returned.
        /// </summary>
        private bool changeDeclarationScope(string variableName, string variableType)
        {
            KRCFileContent f = null;
            try
            {
                string filePath = getKRCPath(variableName);

                String pattern = string.Format(REGEX_VARIABLE_DECL_FORMAT, variableType, Regex.Escape(variableName));

                f = new KRCFileContent(filePath, OpenModes.ReadWrite, EditModes.Auto);
                var oldDeclaration = f.GetLines().Select((l, i) => new { Text = l, Line = i })
                    .Where(a => Regex.IsMatch(a.Text, pattern, RegexOptions.IgnoreCase));

                if (oldDeclaration != null && oldDeclaration.Count() == 1)
                {
                    // Scope and value are read before any file is changed, so they describe the
                    // declaration being moved.
                    bool global = !Helper.isGlobalVariable(this.Provider.Variables, variableName);

                    string value = RobotImpl.Instance.KRLVariables.ShowVar<string>(filePath, variableName);

                    int line = oldDeclaration.First().Line;

                    // The new declaration is written first; when Redeclare throws, DeleteLines is
                    // not reached and the old line is not deleted.
                    this.Redeclare(variableName, variableType, value, global);
                    f.DeleteLines(line);

                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("changeDeclarationScope manipulation", ex);
            }
            finally
            {
                if (f != null)
                {
                    f.Close(true);
                    f.Dispose();
                }
            }
        }
    }
}
