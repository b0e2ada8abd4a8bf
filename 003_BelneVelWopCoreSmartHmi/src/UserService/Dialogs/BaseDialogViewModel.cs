/*
 * Base for dialog view models. It keeps the owning UserServiceViewModel, exposes its resources, a
 * caption and a close callback, and provides a cancel command that calls the overridable onCancel.
 * By default onCancel only runs CloseAction.
 */
using System;
using System.Windows.Input;
using BelneVel.CoreUtil.Windows;
using BelneVel.WopCore.Common.Utils;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.Common.ResourceAccess;

namespace BelneVel.WopCore.SmartHmi.UserService.Dialogs
{
    /// <summary>
    /// Base dialog
    /// </summary>
    public class BaseDialogViewModel : NotifyPropertyChanged
    {
        private RelayCommand commandCancel;

        /// <summary>
        /// Protected, so only derived dialogs can be built.
        /// </summary>
        protected BaseDialogViewModel(UserServiceViewModel userServiceModel)
        {
            this.UserServiceModel = userServiceModel;
        }
        public UserServiceViewModel UserServiceModel
        {
            get;
        }

        public IIndexedResourceAccessor Resources
        {
            // Gives null when no owning model was supplied.
            get { return this.UserServiceModel?.Resources; }
        }

        #region ICancel

        public string Caption { get; set; }

        public Action CloseAction { get; set; }

        public ICommand CommandCancel
        {
            get
            {
                // Created on the first read and reused, so every binding shares one command.
                if (commandCancel == null)
                    commandCancel = new RelayCommand((param) => this.onCancel());

                return commandCancel;
            }
        }

        protected virtual void onCancel()
        {
            CloseAction?.Invoke();
        }
        #endregion
    }
}
