/*
 * Couples one popup view with the view model that serves it. The ContentProperty attribute lets
 * XAML content fill PopupView. Initialize first stores the view model and then initializes the
 * view with this definition, so the view can reach the view model through ParentPopupDefinition.
 * PopupView must be set before Initialize; a view assigned later is never initialized by this
 * class.
 */
using System;
using System.Windows;

namespace BelneVel.WopCore.SmartHmi.Extended
{

    #region ExtendedPopupDefinition

    /// <summary>
    /// ExtendedPopupDefinition
    /// Abstract defines the popup objekt for the client...
    /// </summary>
    [System.Windows.Markup.ContentProperty("PopupView")]
    public class ExtendedPopupDefinition
    {

        #region Variables

        private ExtendedViewModel viewModel;
        private PopupViewDefinitionBase popupView;

        #endregion Variables

        #region Constructor

        public ExtendedPopupDefinition()
        {
        }

        #endregion Constructor


        #region Property

        /// <summary>
        /// Null until Initialize has been called.
        /// </summary>
        public ExtendedViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
        }

        #endregion Property

        #region Functions

        public virtual void Initialize(ExtendedViewModel parentmodel)
        {
            this.viewModel = parentmodel;
            if (this.popupView != null)
            {
                popupView.Initialize(this);
            }
        }
        #endregion Functions

        #region String Ressource

        /// <summary>
        /// Falls back to returning the key itself when no view model or no resources are present.
        /// When resources exist, the result is whatever the Strings indexer gives for that key.
        /// </summary>
        public string GetStringRessource(string key)
        {
            if (this.viewModel != null && this.viewModel.Resources != null)
            {
                return this.viewModel.Resources.Strings[key];
            }

            return key;
        }


        #endregion

        #region Photocontrol Property

        public PopupViewDefinitionBase PopupView
        {
            get
            {
                return this.popupView;
            }
            set
            {
                this.popupView = value;
            }
        }

        #endregion Photocontrol Property

    }

    #endregion ExtendedPopupDefinition

}
