/*
 * Base class for the views placed inside an ExtendedPopupDefinition. Initialize stores the parent
 * definition, and through it DisplayRessource can turn a "#key" Display text into a resource
 * string. The class also carries plain layout values and a PropertyChanged event that derived
 * classes raise through OnPropertyChanged. Display, Margin, Padding, BorderThickness and
 * BorderBrush are auto-properties and raise no notification.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace BelneVel.WopCore.SmartHmi.Extended
{

    #region PopupViewDefinitionBase

    public abstract class PopupViewDefinitionBase:INotifyPropertyChanged
    {
        #region Variables

        private ExtendedPopupDefinition parentPopupDefinition;

        #endregion Variables

        #region Event
         public event PropertyChangedEventHandler PropertyChanged;
        #endregion Event

        #region Constructor

        public PopupViewDefinitionBase()
        {
        }

        #endregion Constructor

        #region Property

        public string Display
        {
            get;
            set;
        }

        public virtual void Initialize(ExtendedPopupDefinition parentPopupDefinition)
        {
            // Until this runs, ParentPopupDefinition is null and DisplayRessource returns Display
            // unchanged.
            this.parentPopupDefinition = parentPopupDefinition;
        }

        public ExtendedPopupDefinition ParentPopupDefinition
        {
            get
            {
                return this.parentPopupDefinition;
            }
        }

        /// <summary>
        /// Display mit Ressourcen verwalten.
        /// Wird ein WIndows View Model mit Daten zur Verfügung gestellt dann hole
        /// die entsprechende Ressource vom View Model.
        /// Text is aus der Ressourcenm und beginnt mit ein #
        /// </summary>
        public string DisplayRessource
        {
            get
            {
                // Example: Display "#Title" with a parent set looks up "Title". Plain "Title", a
                // null or empty Display, or a missing parent all return Display as it is.
                if (!string.IsNullOrEmpty(Display) && Display.StartsWith("#") && this.ParentPopupDefinition != null)
                {
                    return this.ParentPopupDefinition.GetStringRessource(Display.Substring(1));
                }

                return Display;
            }
        }

        public Thickness Margin { get; set; }

        public Thickness Padding { get; set; }

        public Thickness BorderThickness { get; set; }

        public Brush BorderBrush { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Properties

    }

    #endregion PopupViewDefinitionBase

}
