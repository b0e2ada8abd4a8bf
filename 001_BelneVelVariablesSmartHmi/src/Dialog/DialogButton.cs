/*
 * Represents one dialog button: it pairs a DialogResult with the command it shares with its owning
 * DialogItemModel. DialogModel.ShowDialog creates one button for each result it shows.
 */
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.Variables.SmartHmi.Data;
using BelneVel.Variables.SmartHmi.Model;
using System;
using Environment = BelneVel.Variables.SmartHmi.Data.Environment;

namespace BelneVel.Variables.SmartHmi.Dialog
{
    public class DialogButton : ModelBase
    {
        private RelayCommand resultCommand;

        public DialogButton(Environment environment, RelayCommand resultCommand, DialogResult result)
            : base(environment)
        {
            this.resultCommand = resultCommand;
            Result = result;
        }

        public DialogResult Result { get; set; }

        public string DisplayText
        {
            get
            {
                // The enum name is the lookup key into the localized string table, so
                // DialogResult.Cancel shows the text stored under "Cancel".
                return Environment.Resources.Strings[Result.ToString() ?? ""];
            }
        }

        public RelayCommand ResultCommand
        {
            get
            {
                return resultCommand;
            }
        }
    }
}
