/*
 * View model for a yes/no confirmation dialog with a caption, a message and localized button
 * labels. Yes closes the dialog through CloseAction and then runs ActionOk; No only closes.
 */
using BelneVel.CoreUtil.Windows.Input;
using System;
using System.Windows.Input;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public class YesNoViewModel : BaseDialogViewModel
    {
        public YesNoViewModel(WopProductionViewModel productionModel)
            : this(productionModel, "","")
        {
        }

        public YesNoViewModel(WopProductionViewModel productionModel, string caption) 
            : this(productionModel, caption, "")
        {

        }

        /// <summary>
        /// The two shorter constructors chain here with an empty caption and message. The button
        /// texts come from the resource strings under the Yes and No keys.
        /// </summary>
        public YesNoViewModel(WopProductionViewModel productionModel, string caption, string message) 
            : base(productionModel)
        {
            this.Caption = caption;
            this.Message = message;
            YesContentButton = Resources.Strings["WopCore#WP-BtnYes"];
            NoContentButton = Resources.Strings["WopCore#WP-BtnNo"];
        }

        

        public string Message { get; set; }

        public string YesContentButton { get; set; }

        public string NoContentButton { get; set; }

        public Action ActionOk
        {
            get;
            set;
        }
        public Action CloseAction
        {
            get;
            set;
        }

        private RelayCommand commandYes;
        public ICommand CommandYes
        {
            get
            {
                if (commandYes == null)
                    commandYes = new RelayCommand((param) => this.onYes());

                return commandYes;
            }
        }

        /// <summary>
        /// Both actions are invoked without a null check, so CloseAction and ActionOk must be set
        /// before Yes is executed; closing comes first.
        /// </summary>
        private void onYes()
        {
            CloseAction.Invoke();
            ActionOk.Invoke();
        }


        private RelayCommand commandNo;
        public ICommand CommandNo
        {
            get
            {
                if (commandNo == null)
                    commandNo = new RelayCommand((param) => this.onNo());

                return commandNo;
            }
        }

        /// <summary>
        /// CloseAction must be set before No is executed.
        /// </summary>
        private void onNo()
        {
            CloseAction.Invoke();
        }
    }
}
