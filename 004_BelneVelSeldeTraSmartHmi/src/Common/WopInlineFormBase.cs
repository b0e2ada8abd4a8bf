/*
 * Base class for inline forms that each write one fold of a KRL module. OnFirstUsing creates the
 * parameter bag and the touch-up provider. Each display runs InitializeAllParameters, keeps the
 * opening parameters, calls the display, soft-key, field-creation and field-fill hooks in that
 * order, and then builds the control. On an accepted close, Generate assembles a fold from the
 * abstract parts, and the text goes into the module according to how the form was opened.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using BelneVel.Common.Tracing;
using BelneVel.Common.Technology.InlineFormGeneration.Attributes;
using BelneVel.Common.Technology.TechHandler2.FileWork;
using BelneVel.SeldeTra.SmartHmi.Helpers;

using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Common.Technology.Krl;
using BelneVel.Krl;



namespace BelneVel.SeldeTra.SmartHmi.Common
{
    public abstract class WopInlineFormBase : InlineFormProviderBase
    {
        /// <summary>
        /// Holds the parameters passed to the latest OnDisplayInlineForm, after
        /// InitializeAllParameters has worked on them.
        /// </summary>
        private InlineFormParameters parametersOnOpening;
        private TouchUpProvider touchup;
        private ParametersValue parameters;
        private readonly PrettyTraceSource trace = TraceSourceFactory.GetSource("Wop.InlineFormBase");

        protected abstract void InitializeAllParameters(InlineFormParameters parameters);
        protected abstract string GenerateFoldComment();
        protected abstract InlineFormParameters GenerateParamFold();
        protected abstract StatementList GenerateBody();


        protected override bool CanChangeInlineForm()
        {
            return base.CanChangeInlineForm();
        }

        protected override bool CanOpenInlineForm()
        {
            return base.CanOpenInlineForm();
        }

        public InlineFormParameters ParametersOnOpening
        {
            get { return parametersOnOpening; }
        }

        public virtual string DisplayName
        {
            get { return string.Empty; }
        }

        public TouchUpProvider WopTouchUp
        {
            get { return touchup; }
        }

        public ParametersValue Parameters
        {
            get { return parameters; }
        }

        protected override void OnFirstUsing()
        {
            base.OnFirstUsing();

            // parameters and touchup stay null until this runs, so Parameters, WopTouchUp and
            // OnExternalTouchUp depend on it.
            parameters = new ParametersValue(this);

            touchup = new TouchUpProvider(this);
            touchup.Initialize();
        }

        protected override Control OnDisplayInlineForm(InlineFormParameters parameters, object[] transferParameters)
        {
            InitializeAllParameters(parameters);

            parametersOnOpening = parameters;

            InitializeOnDisplay();
            InitializeSoftKeyBar();
            InitializeCreateFields();
            InitFieldsFromParameters();


            return InlineFormGenerator.GenerateControl(DisplayName);
        }

        protected virtual void InitializeOnDisplay()
        {
            // Shows the "Default" soft key bar; an override that does not call base leaves it
            // unshown.
            SoftKeyBars["Default"].Show();
        }

        protected virtual void InitializeSoftKeyBar() { }
        protected virtual void InitializeCreateFields() { }
        protected virtual void InitFieldsFromParameters() { }
        /// <summary>
        /// Nothing is written when accept is false, and in that case the host's close is not called
        /// either.
        /// </summary>
        protected override void OnCloseInlineForm(bool accept)
        {
            if (accept)
            {
                // The KRL text is built before the host's close runs, and the module is edited
                // only after that close.
                StatementList statements = Generate();
                string krlTextToWrite = statements.ToKrl();
                base.OnCloseInlineForm(accept);
                if (OpenReason.OpenAction == OpenActions.ChangeEdit)
                {
                    // When an existing form is edited, the whole top-level fold under the cursor
                    // is replaced with the new text.
                    Module.ReplaceCurrentTopLevelFold(krlTextToWrite);
                }
                else if (OpenReason.OpenAction == OpenActions.Retouchup)
                {
                    //delete orginal fold and save it on same position
                    FoldModelFold fold = ((FoldModelFold)Module.FoldModel).GetFoldByLineNumber(Module.LineCursorWasOnOpening);
                    Module.DeleteLines(Module.LineCursorWasOnOpening, fold.Lines.Count());
                    Module.InsertLines(Module.LineCursorWasOnOpening - 1, krlTextToWrite);
                }
                else if (Module.CursorWasOnClosedFoldOnOpening)
                {
                    // On a closed fold the block goes after that fold and the cursor moves to the
                    // first inserted line, just after the fold's last line.
                    int endLine = Module.InsertLinesAfterCurrentFold(krlTextToWrite);
                    Module.LineCursorIsOn = endLine + 1;
                }
                else
                {
                    Module.InsertLines(Module.LineCursorWasOnOpening, krlTextToWrite);
                    Module.LineCursorIsOn = Module.LineCursorWasOnOpening + 1;
                }

            }
        }

        /// <summary>
        /// The host's close alone, for the forms that write their own fold: the fold of
        /// OnCloseInlineForm above would stand twice.
        /// </summary>
        protected void CloseWithoutBaseFold(bool accept)
        {
            base.OnCloseInlineForm(accept);
        }

        /// <summary>
        /// The output is a fold whose comment comes from GenerateFoldComment, then the parameter
        /// fold added with the markers "Start" and "End", then the body, then the closing FoldEnd.
        /// OnCloseInlineForm writes this whole list as one block.
        /// </summary>
        protected virtual StatementList Generate()
        {
            var result = new StatementList();
            result.Add(new Fold { Value = GenerateFoldComment() });
            result.Add(GenerateParamFold(), "Start","End");
            result.AddRange(GenerateBody());
            result.Add(new FoldEnd());
            return result;
        }

        protected override void OnExternalTouchUp(InlineFormParameters parameters)
        {
            WopTouchUp.ExternalTouchUp(parameters);
        }

        /// <summary>
        /// The base version gives fixed defaults and returns false: TYP_PTP, "-1" for both index
        /// strings, TYP_E6POS, and both flags false. Derived forms can override it to read their
        /// own parameters.
        /// </summary>
        public virtual bool ReadParamForTouchUp(InlineFormParameters parameters, out MotionType motionType, out string baseIndex, out string toolIndex, out PositionType pointType, out bool isExternalTcp, out bool isGlobal)
        {
            motionType = MotionType.TYP_PTP;
            baseIndex = "-1";
            toolIndex = "-1";
            isGlobal = false;
            isExternalTcp = false;
            pointType = PositionType.TYP_E6POS;
            return false;
        }

        /// <summary>
        /// Gives the same defaults and false result as ReadParamForTouchUp, but has no parameters
        /// to read from.
        /// </summary>
        public virtual bool ReadParamForModePos(out MotionType motionType, out string baseIndex, out string toolIndex, out PositionType pointType, out bool isExternalTcp, out bool isGlobal)
        {
            motionType = MotionType.TYP_PTP;
            baseIndex = "-1";
            toolIndex = "-1";
            isGlobal = false;
            isExternalTcp = false;
            pointType = PositionType.TYP_E6POS;
            return false;
        }

        /// <summary>
        /// The base version does nothing and returns true; the string overloads below end here once
        /// they have resolved their indices.
        /// </summary>
        public virtual bool UpdateFDatValues(string pointName, int newTool, int newBase, Ipo_Mode ipoMode, bool isGlobal)
        {
            return true;
        }

        /// <summary>
        /// Resolves the base and then the tool through Helper.GetValue against Variables. If the
        /// base fails, the tool is not resolved, and either failure returns false. Any exception is
        /// written to this class's trace source and reported as false instead of being thrown.
        /// </summary>
        public bool UpdateFDatValues(string pointName, string newTool, string newBase, Ipo_Mode ipoMode, bool isGlobal)
        {
            try
            {
                int newBase1, newTool1;

                if (Helper.GetValue(newBase, Variables, out newBase1) && Helper.GetValue(newTool, Variables, out newTool1))
                    return UpdateFDatValues(pointName, newTool1, newBase1, ipoMode, isGlobal);
                else
                    return false;                  
            }
            catch (Exception exception)
            {
                trace.WriteException(exception, true);
                return false;
            }
        }


        public bool UpdateFDatValues(string pointName, string newTool, string newBase, bool isExternal, bool isGlobal)
        {
            // An external TCP maps to Ipo_Mode.TCP and anything else to BASE; None is never chosen
            // here.
            Ipo_Mode ipoMode = isExternal ? Ipo_Mode.TCP : Ipo_Mode.BASE;

            return UpdateFDatValues(pointName, newTool, newBase, ipoMode, isGlobal);
        }
    }
}
