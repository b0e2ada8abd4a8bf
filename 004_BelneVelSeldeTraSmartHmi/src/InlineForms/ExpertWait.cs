namespace BelneVel.SeldeTra.SmartHmi.InlineForms
{
    using BelneVel.Krl;
    using System;
    using System.Text;
    using System.Globalization;
    using System.Windows.Controls;
    using System.Collections.Generic;
    using BelneVel.Common.Technology.Krl;
    using BelneVel.Common.Technology.File;
    using BelneVel.Common.Technology.TechHandler2;
    using BelneVel.Common.Technology.TechHandler2.FileWork;
    using BelneVel.SeldeTra.SmartHmi.Common;
    using BelneVel.Common.Technology.IsxBitmapApi;
    using System.Reflection;
    using BelneVel.Common.Technology.InlineFormGeneration;
    using BelneVel.Common.Technology.Api.ProRobot;
    using BelneVel.Common.Core.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Clase utilizada para generar el inlineform ExpertWait.
    /// </summary>
    public class ExpertWait : WopInlineFormBase
    {
        #region Fields
        private InlineFormTextField FieldTimeout;
        private InlineFormTextField FieldMessageNum;
        private InlineFormTextField FieldEquation;

        // Keys to communicate with the inline form system
        private const string FieldMessageNumKey = "FieldMessageNumKey";
        private const string FieldEquationKey = "FieldEquationKey";
        private const string FieldTimeoutKey = "FieldTimeoutKey";
        private const string TimeoutKey = "Timeout";
        private const string EquationKey = "Equation";
        private const string MessageNumKey = "MessageNumber";

        #endregion

        #region Methods

        /// <summary>
        /// Métodos sobreescritos abstractos
        /// </summary>

        protected override void OnFirstUsing()
        {
            base.OnFirstUsing();
        }

        protected override bool CanChangeInlineForm()
        {
            return this.CanOpen();
        }

        protected override bool CanOpenInlineForm()
        {
            return this.CanOpen();
        }

        /// <summary>
        /// Comprueba que se pueda insertar el ilf depentiendo del contexto.
        /// </summary>
        private bool CanOpen()
        {
            // The form cannot be opened or changed while the module is selected as a program. A
            // message is shown and false is returned.
            if (this.Module.IsProgramSelected)
            {
                this.Messages.ShowMessage("NotAllowedIfModuleIsSelected");
                return false;
            }

            return base.CanOpenInlineForm();
        }

        /// <summary>
        /// Método que genera la parte visual del ilf.
        /// </summary>
        /// <param name="parameters">Parámetros para el formulario inline.</param>
        /// <param name="transferParameters">Parámetros para la parte visual del ilf.</param>
        /// <returns>Un objeto control, correspondiente a la parte visual del ilf correspondiente.</returns>
        protected override Control OnDisplayInlineForm(InlineFormParameters parameters, object[] transferParameters)
        {
            this.SoftKeyBars["Default"].Show();   // abrimos la barra de opciones

			// crear campos
            this.CreateFields();

            // iniciar campos con parámetros del fold
            this.InitFieldsFromParameters(parameters);

            return this.InlineFormGenerator.GenerateControl("");
        }

        /// <summary>
        /// Comprueba que se pueda cerrar el ilf depentiendo del contexto.
        /// </summary>
        protected override bool CanCloseInlineForm()
        {
            // The checks run in this order: empty fields first, then each value as a number or a
            // variable. Only the first failure is shown, and the form stays open while this
            // returns false.
            if (string.IsNullOrEmpty(this.FieldEquation.Value))
            {
                MessageBoxButtons message = this.Messages.ShowMessageBox("SeldeTraName", "MessageEquationEmpty", MessageBoxButtons.OK,
                    MessageBoxSymbols.Warning);
                return false;
            }
            if (string.IsNullOrEmpty(this.FieldTimeout.Value))
            {
                MessageBoxButtons message = this.Messages.ShowMessageBox("SeldeTraName", "MessageTimeoutEmpty", MessageBoxButtons.OK,
                    MessageBoxSymbols.Warning);
                return false;
            }
            if (string.IsNullOrEmpty(this.FieldMessageNum.Value))
            {
                MessageBoxButtons message = this.Messages.ShowMessageBox("SeldeTraName", "MessageMessageNumEmpty", MessageBoxButtons.OK,
                    MessageBoxSymbols.Warning);
                return false;
            }

            if (this.IsFloatTimeout())
            {
                // A numeric timeout must be strictly positive, so "0" and "-1" are refused. This
                // check is not reached when the field is empty, because that case returns earlier.
                if (Convert.ToSingle(this.FieldTimeout.Value) <= 0)
                {
                    MessageBoxButtons message = this.Messages.ShowMessageBox("SeldeTraName", "MessageTimeoutFalse", MessageBoxButtons.OK,
                        MessageBoxSymbols.Warning);
                    return false;
                }
            }
            else
            {
                // A timeout that is not a number is accepted only if GetVariable resolves it as a
                // variable. Any exception counts as a wrong entry.
                try
                {
                    this.Variables.GetVariable<string>(this.FieldTimeout.Value);
                }
                catch
                {
                    MessageBoxButtons message = this.Messages.ShowMessageBox("SeldeTraName", "MessageTimeoutFalse", MessageBoxButtons.OK,
                    MessageBoxSymbols.Warning);
                    return false;
                }
            }

            if (this.IsFloatNumMess())
            {
                // The message number must be a whole number from 1 to 100. "2.5" fails the % 1
                // test, and "0" and "101" fail the range test. Each check converts the text again
                // with the current culture.
                if (Convert.ToSingle(this.FieldMessageNum.Value) % 1 != 0 || Convert.ToSingle(this.FieldMessageNum.Value) < 1 || Convert.ToSingle(this.FieldMessageNum.Value) > 100)
                {
                    MessageBoxButtons message = this.Messages.ShowMessageBox("SeldeTraName", "MessageMessageNumFalse", MessageBoxButtons.OK,
                        MessageBoxSymbols.Warning);
                    return false;
                }
            }
            else
            {
                try
                {
                    this.Variables.GetVariable<string>(this.FieldMessageNum.Value);
                }
                catch
                {
                    MessageBoxButtons message = this.Messages.ShowMessageBox("SeldeTraName", "MessageMessageNumFalse", MessageBoxButtons.OK,
                    MessageBoxSymbols.Warning);
                    return false;
                }
            }

            // The equation is never parsed as a number. It passes only if GetVariable resolves the
            // whole text without throwing.
            try
            {
                this.Variables.GetVariable<string>(this.FieldEquation.Value);
            }
            catch
            {
                MessageBoxButtons message3 = this.Messages.ShowMessageBox("SeldeTraName", "MessageEquationFalse", MessageBoxButtons.OK,
                        MessageBoxSymbols.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when Convert.ToSingle accepts the text in the current culture. Anything
        /// else, including a variable name, returns false and is then checked as a variable.
        /// </summary>
        protected bool IsFloatNumMess()
        {
            try
            {
                Convert.ToSingle(this.FieldMessageNum.Value);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same test as IsFloatNumMess, applied to the timeout field.
        /// </summary>
        protected bool IsFloatTimeout()
        {
            try
            {
                Convert.ToSingle(this.FieldTimeout.Value);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Acciones a realizar al cerrar el ilf.
        /// </summary>
        /// <param name="accept">Si se acepta o no el ilf.</param>
        protected override void OnCloseInlineForm(bool accept)
        {
            // si se acepta crear el codigo con los datos rellenos en los valores del ilf
            if (accept)
            {
                // The generated text is one fold: a comment line from GenerateFoldComment, the
                // stored form parameters between the ExpertWaitStart and ExpertWaitEnd markers,
                // then the body. InitFieldsFromParameters reads these parameters back when the
                // form is opened again.
                BelneVel.Common.Technology.Krl.StatementList list = new BelneVel.Common.Technology.Krl.StatementList();
                list.Add(new BelneVel.Krl.Fold { Value = this.GenerateFoldComment() });
                list.Add(this.GenerateParamFold(), "ExpertWaitStart", "ExpertWaitEnd");
                list.AddRange(this.GenerateBody());
                list.Add(new BelneVel.Krl.FoldEnd());

                string text = list.ToKrl();

                // The program text is built before the base close runs. The module is changed only
                // after it.
                CloseWithoutBaseFold(accept);



               // On Add, the new fold replaces the current top-level fold.
               if (base.OpenReason.OpenAction == OpenActions.Add)
                {
                    base.Module.ReplaceCurrentTopLevelFold(text);
                }
                else if (base.OpenReason.OpenAction == OpenActions.Edit)
                {
                    // On Edit, the existing fold under the opening cursor line is deleted by its
                    // line count. The new text is then inserted at the line before it, so it lands
                    // where the old fold was.
                    FoldModelFold fold = ((FoldModelFold)base.Module.FoldModel).GetFoldByLineNumber(base.Module.LineCursorWasOnOpening);
                    base.Module.DeleteLines(base.Module.LineCursorWasOnOpening, fold.Lines.Count());
                    base.Module.InsertLines(base.Module.LineCursorWasOnOpening - 1, text);
                }
                else if (base.Module.CursorWasOnClosedFoldOnOpening)
                {
                    // When the cursor was on a closed fold, the text goes after that fold, and the
                    // cursor moves to the line after the returned number.
                    int endLine = base.Module.InsertLinesAfterCurrentFold(text);
                    base.Module.LineCursorIsOn = endLine + 1;
                }
                else
                {
                    // Otherwise the text goes at the opening cursor line, and the cursor moves one
                    // line down.
                    base.Module.InsertLines(base.Module.LineCursorWasOnOpening, text);
                    base.Module.LineCursorIsOn = base.Module.LineCursorWasOnOpening + 1;
                }
            }
        }
        #endregion
        #region Other methods

        /// <summary>
        /// Método en el que creamos los campos del ilf.
        /// </summary>
        private void CreateFields()
        {

            this.FieldEquation = this.InlineFormGenerator.AddTextField(FieldEquationKey, "", "IlfEquationCheckLabel", this.OnFieldChanged);
            // The equation may be up to 100 characters. Message number and timeout are limited to
            // 24.
            this.FieldEquation.MaxLength = 100;

            this.FieldMessageNum = this.InlineFormGenerator.AddTextField(FieldMessageNumKey, "", "IlfMessageNumLabel", this.OnFieldChanged);
            this.FieldMessageNum.MaxLength = 24;

            this.FieldTimeout = this.InlineFormGenerator.AddTextField(FieldTimeoutKey, "", "IlfTimeOutExpertWaitLabel", this.OnFieldChanged);
            this.FieldTimeout.MaxLength = 24;
            this.FieldTimeout.Unit = "s";
        }

        /// <summary>
        /// Método para iniciar los campos del ilf con los valores del parámetro recibido.
        /// </summary>
        /// <param name="parameters">Parámetros con los que está realizado el fold de la instrucción.</param>
        private void InitFieldsFromParameters(InlineFormParameters parameters)
        {
            // MessageNum
            if (parameters.ContainsKey(MessageNumKey))
            {
                this.FieldMessageNum.Value = parameters[MessageNumKey];
            }
            else
            {
                // A new form starts with message number 1, equation TRUE and timeout "0". The
                // timeout must be changed to a positive value or a variable before the form can
                // close.
                this.FieldMessageNum.Value = "1";
            }            

            // Equation
            if (parameters.ContainsKey(EquationKey))
            {
                // Stored equations have every "=" written as "&eq/" (see GenerateParamFold), so
                // this turns them back for display. For example, "$IN[1]&eq/&eq/TRUE" is shown as
                // "$IN[1]==TRUE".
                this.FieldEquation.Value = parameters[EquationKey].Replace("&eq/", "=");

            }
            else
            {
                this.FieldEquation.Value = "TRUE";
            }

            // Timeout
            if (parameters.ContainsKey(TimeoutKey))
            {
                this.FieldTimeout.Value = parameters[TimeoutKey];

            }
            else
            {
                this.FieldTimeout.Value = "0";
            }
        }

        /// <summary>
        /// Método que se ejecuta cuando se detecta un cambio en algún campo del ilf.
        /// </summary>
        /// <param name="field">Campo que ha cambiado.</param>
        /// <param name="oldValue">Valor anterior.</param>
        /// <param name="newValue">Nuevo valor.</param>
        private void OnFieldChanged(ChildBase field, string oldValue, string newValue)
        {
        }

        /// <summary>
        /// Método para generar los parámetros con los que se generará el fold.
        /// </summary>
        /// <returns>Un objeto InlineFormParameters.</returns>
        protected override InlineFormParameters GenerateParamFold()
        {
            InlineFormParameters parameters = new InlineFormParameters();
            parameters.Add("IlfProvider", this.ProviderName);
            // Every "=" in the equation is stored as "&eq/", and InitFieldsFromParameters reverses
            // this. Both replacements must stay in step, or an edited fold reopens with a changed
            // equation.
            parameters.Add(EquationKey, this.FieldEquation.Value.Replace("=","&eq/"));
            parameters.Add(TimeoutKey, this.FieldTimeout.Value);
            parameters.Add(MessageNumKey, this.FieldMessageNum.Value);
            return parameters;
        }

        /// <summary>
        /// Método para generar el comentario del fold.
        /// </summary>
        /// <returns>El comentario del fold.</returns>
        protected override string GenerateFoldComment()
        {
            StringBuilder comment = new StringBuilder();
            // Gives one line of label and value pairs, ending with the unit "s", e.g. "<label>
            // $IN[1] <label> 3 <label> 5 s".
            comment.AppendFormat("{0} {1} {2} {3} {4} {5} {6}",
                this.Resources.GetString("IlfEquationCheckLabel"), this.FieldEquation.Value, this.Resources.GetString("IlfMessageNumLabel"),
                this.FieldMessageNum.Value, this.Resources.GetString("IlfTimeOutExpertWaitLabel"), this.FieldTimeout.Value ,"s");
            return comment.ToString();
        }

        /// <summary>
        /// Método para generar el cuerpo del fold.
        /// </summary>
        /// <returns>Un objeto StatementList.</returns>
        protected override BelneVel.Common.Technology.Krl.StatementList GenerateBody()
        {
            BelneVel.Common.Technology.Krl.StatementList list = new BelneVel.Common.Technology.Krl.StatementList();
            
           
                // The body always has four statements: the init call, then a REPEAT loop that
                // calls ExpertWait until ExpertWaitVar.IsFinish. With message 3, timeout 5 and
                // equation $IN[1], this is ExpertWaitInit(3,5,"$IN[1]") REPEAT ExpertWait($IN[1])
                // UNTIL ExpertWaitVar.IsFinish.
                list.Add(new BelneVel.Krl.StatementGeneral { Stuff = this.GenerateSb("1")});
                list.Add(new BelneVel.Krl.StatementGeneral { Stuff = "REPEAT"});
                list.Add(new BelneVel.Krl.StatementGeneral { Stuff = this.GenerateSb("2") });
                list.Add(new BelneVel.Krl.StatementGeneral { Stuff = "UNTIL ExpertWaitVar.IsFinish" });
                               
            
                return list;
        }
        private String GenerateSb(string Num)
        {
            StringBuilder sb;
            sb = new StringBuilder();

            // Any value other than "1" or "2" gives an empty string.
            switch (Num)
            {
                case "1":
                    // Message number and timeout are written unquoted, so they may be numbers or
                    // variable names; a numeric timeout is written in invariant notation. The
                    // equation appears twice: quoted here, and as a plain expression in ExpertWait.
                    sb.AppendFormat("ExpertWaitInit({0},{1},\"{2}\")", (this.FieldMessageNum.Value), (this.IsFloatTimeout() ? Convert.ToSingle(this.FieldTimeout.Value).ToString(CultureInfo.InvariantCulture) : this.FieldTimeout.Value), (this.FieldEquation.Value));
                    break;
                case "2":
                    sb.AppendFormat("ExpertWait({0})", this.FieldEquation.Value);
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// No está implementado.
        /// </summary>
        protected override void InitializeAllParameters(InlineFormParameters parameters)
        {
        }
        #endregion
    }
}
