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
    using BelneVel.Common.Core.Util;
    using BelneVel.Common.Technology.InlineFormGeneration;
    using BelneVel.Common.Technology.Api.ProRobot;
    using BelneVel.Common.Core.Diagnostics;

    using System.Linq;

    /// <summary>
    /// Clase utilizada para generar el inlineform AccelerationModification.
    /// </summary>
    public class AccelerationModification : WopInlineFormBase
    {
        #region Fields

        private InlineFormListField FieldMotionType;
        private InlineFormTextField FieldValueModif;

        // Keys to communicate with the inline form system
        private const string ValueKey = "Value";
        private const string MotionTypeKey = "MotionType";
        private const string ValueModifKey = "ValueModif";

        private Dictionary<string, string> listMotionType;

        #endregion
        #region Methods

        /// <summary>
        /// Métodos sobreescritos abstractos
        /// </summary>

        protected override void OnFirstUsing()
        {
            base.OnFirstUsing();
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
            if (string.IsNullOrEmpty(this.FieldValueModif.Value))
            {
                MessageBoxButtons message = this.Messages.ShowMessageBox("SeldeTraName", "MessageAccValueEmpty", MessageBoxButtons.OK,
                    MessageBoxSymbols.Warning);
                return false;
            }
            if (this.IsFloat())
            {
                // A numeric percentage must be above 0 and at most 100. "0" and "150" are refused,
                // while "0.5" and "100" pass.
                if (Convert.ToSingle(this.FieldValueModif.Value) <= 0 || Convert.ToSingle(this.FieldValueModif.Value) > 100)
                {
                    MessageBoxButtons message = this.Messages.ShowMessageBox("SeldeTraName", "MessageValueAccFalse", MessageBoxButtons.OK,
                        MessageBoxSymbols.Warning);
                    return false;
                }
            }
            else
            {
                // A value that is not a number must resolve as a variable. Any exception from
                // GetVariable rejects the entry.
                try
                {
                    this.Variables.GetVariable<string>(this.FieldValueModif.Value);
                }
                catch
                {
                    MessageBoxButtons message = this.Messages.ShowMessageBox("SeldeTraName", "MessageAccValueFalse", MessageBoxButtons.OK,
                        MessageBoxSymbols.Warning);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// True only when Convert.ToSingle accepts the text in the current culture.
        /// </summary>
        protected bool IsFloat()
        {
            try
            {
                Convert.ToSingle(this.FieldValueModif.Value);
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
                BelneVel.Common.Technology.Krl.StatementList list = new BelneVel.Common.Technology.Krl.StatementList();
                list.Add(new BelneVel.Krl.Fold { Value = this.GenerateFoldComment() });
                // The parameters are stored between the AccelerationModificationStart and
                // AccelerationModificationEnd markers. InitFieldsFromParameters reads them back on
                // reopening.
                list.Add(this.GenerateParamFold(), "AccelerationModificationStart", "AccelerationModificationEnd");
                list.AddRange(this.GenerateBody());
                list.Add(new BelneVel.Krl.FoldEnd());

                string text = list.ToKrl();

                CloseWithoutBaseFold(accept);



                if (base.OpenReason.OpenAction == OpenActions.Add)
                {
                    base.Module.ReplaceCurrentTopLevelFold(text);
                }
                else if (base.OpenReason.OpenAction == OpenActions.Edit)
                {
                    FoldModelFold fold = ((FoldModelFold)base.Module.FoldModel).GetFoldByLineNumber(base.Module.LineCursorWasOnOpening);
                    base.Module.DeleteLines(base.Module.LineCursorWasOnOpening, fold.Lines.Count());
                    base.Module.InsertLines(base.Module.LineCursorWasOnOpening - 1, text);
                }
                else if (base.Module.CursorWasOnClosedFoldOnOpening)
                {
                    int endLine = base.Module.InsertLinesAfterCurrentFold(text);
                    base.Module.LineCursorIsOn = endLine + 1;
                }
                else
                {
                    base.Module.InsertLines(base.Module.LineCursorWasOnOpening, text);
                    base.Module.LineCursorIsOn = base.Module.LineCursorWasOnOpening + 1;
                }

                // Clears the cached motion type list after an accepted close, so the
                // ListMotionType getter builds it again the next time the form is shown.
                this.listMotionType = null;
            }
        }

        #endregion
        #region Other methods

        /// <summary>
        /// Método en el que creamos los campos del ilf.
        /// </summary>
        private void CreateFields()
        {
            // The list shows the translated dictionary keys. The field value is a key such as
            // "#PTP_", and that key is what gets stored and written to the call.
            this.FieldMotionType = this.InlineFormGenerator.AddListField<string>(MotionTypeKey, this.ListMotionType, this.OnFieldChanged);
            this.FieldMotionType.Label = "IlfAccelLabel";
            this.FieldMotionType.TranslateValues = true;
            this.FieldMotionType.Translate = true;

            this.FieldValueModif = this.InlineFormGenerator.AddTextField(ValueModifKey, "", "IlfToLabel", this.OnFieldChanged);
            this.FieldValueModif.MaxLength = 24;
            this.FieldValueModif.Unit = "%";
        }

        /// <summary>
        /// Método para iniciar los campos del ilf con los valores del parámetro recibido.
        /// </summary>
        /// <param name="parameters">Parámetros con los que está realizado el fold de la instrucción.</param>
        private void InitFieldsFromParameters(InlineFormParameters parameters)
        {

            if (parameters.ContainsKey(ValueKey))
            {
                this.FieldValueModif.Value = parameters[ValueKey];
            }
            else
            {
                // A new form starts at 100 %.
                this.FieldValueModif.Value = "100";
            }

            if (parameters.ContainsKey(MotionTypeKey))
            {
                this.FieldMotionType.Value = parameters[MotionTypeKey];
            }
            else
            {
                // With no stored motion type, the first key is used. That is "#PTP_", because the
                // keys are added in that order.
                this.FieldMotionType.Value = this.ListMotionType.Keys.First();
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
            parameters.Add(MotionTypeKey, this.FieldMotionType.Value);
            parameters.Add(ValueKey, this.FieldValueModif.Value);
            return parameters;
        }

        /// <summary>
        /// Método para generar el comentario del fold.
        /// </summary>
        /// <returns>El comentario del fold.</returns>
        protected override string GenerateFoldComment()
        {
            StringBuilder comment = new StringBuilder();

            // The "%" unit is added only when the value parses as a number. A variable name is
            // shown without a unit, e.g. "... PTP ... 50 %" compared with "... PTP ... myAcc".
            try
            {
                float f = Convert.ToSingle(this.FieldValueModif.Value);

            }
            catch
            {
                comment.AppendFormat("{0} {1} {2} {3}",
                this.Resources.GetString("IlfAccelLabel"), this.FieldMotionType.Value.Trim('_').Trim('#'), this.Resources.GetString("IlfToLabel"), this.FieldValueModif.Value);
                return comment.ToString();
            }
            comment.AppendFormat("{0} {1} {2} {3} {4}",
                this.Resources.GetString("IlfAccelLabel"), this.FieldMotionType.Value.Trim('_').Trim('#'), this.Resources.GetString("IlfToLabel"), this.FieldValueModif.Value, this.FieldValueModif.Unit);
            return comment.ToString();
        }

        /// <summary>
        /// Método para generar el cuerpo del fold.
        /// </summary>
        /// <returns>Un objeto StatementList.</returns>
        protected override BelneVel.Common.Technology.Krl.StatementList GenerateBody()
        {
            BelneVel.Common.Technology.Krl.StatementList list = new BelneVel.Common.Technology.Krl.StatementList();
            list.Add(this.GenerateSimpleBody());
            
            return list;
        }

        /// <summary>
        /// Método para generar los dos parámetros del cuerpo del fold.
        /// </summary>
        /// <returns>Una instrucción KRL con los dos parámetros.</returns>
        private BelneVel.Krl.Call GenerateSimpleBody()
        {
            // Both arguments are written as identifiers; a variable name passes through unchanged
            // and a number is written with the invariant decimal separator. Value 50 with PTP
            // gives AccModif(50, #PTP_); the argument order is value first, then motion type.
            object[] parameters = new object[2];
            parameters[0] = new BelneVel.Krl.Id(this.IsFloat() ? Convert.ToSingle(this.FieldValueModif.Value).ToString(CultureInfo.InvariantCulture) : this.FieldValueModif.Value);
            parameters[1] = new BelneVel.Krl.Id(this.FieldMotionType.Value);
            BelneVel.Krl.Call statement = new BelneVel.Krl.Call("AccModif", parameters);
            return statement;
        }

        /// <summary>
        /// No está implementado.
        /// </summary>
        protected override void InitializeAllParameters(InlineFormParameters parameters)
        {
        }

        /// <summary>
        /// Diccionario de parejas string, string donde la clave se mostrará en el campo ilf y el valore será lo que se escribirá en elcampo.
        /// </summary>
        private Dictionary<string, string> ListMotionType
        {
            get
            {
                // The dictionary is built lazily and cached until an accepted close sets it back
                // to null.
                if (this.listMotionType == null)
                {
                    this.listMotionType = new Dictionary<string, string>();
                    this.listMotionType.Add("#PTP_", "TYP_PTP");
                    this.listMotionType.Add("#LIN_", "TYP_LIN");
                }

                return this.listMotionType;
            }
        }
        #endregion
    }
}
