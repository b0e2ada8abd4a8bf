/*
 * Defines keyboard popup views that turn key commands into calls on the view model reached through
 * ParentPopupDefinition. The base class keeps Shift and Symbol state with change notification. It
 * also exposes two lazily created commands: one forwards function names, the other inserts text
 * chosen by that state. The three sealed keyboards clear margin, padding, border thickness and
 * border brush, and NumericKeyboard adds three flags with notification. Both commands require
 * Initialize to have been called first, because they dereference the parent definition and its
 * view model.
 */
using System;
using System.Linq;
using System.Windows.Input;
using BelneVel.CoreUtil.Windows.Input;

namespace BelneVel.WopCore.SmartHmi.Extended
{

    #region KeyboardPopupBase

    public class KeyboardPopupBase : PopupViewDefinitionBase
    {
        #region Variables

        /// <summary>
        /// Together with isSymbol, this chooses which text a key inserts and in which case. Both
        /// start false.
        /// </summary>
        private bool isShift = false;
        private bool isSymbol = false;

        #endregion Variables

        #region Constructor

        public KeyboardPopupBase()
        {
        }

        #endregion Constructor

        #region Properties

        public bool IsShift
        {
            get
            {
                return isShift;
            }
            set
            {
                // Raises PropertyChanged only on a real change, so setting the same value again
                // triggers no binding update.
                if (isShift != value)
                {
                    isShift = value;
                    OnPropertyChanged("IsShift");
                }
            }
        }

        public bool IsSymbol
        {
            get
            {
                return isSymbol;
            }
            set
            {
                if (isSymbol != value)
                {
                    isSymbol = value;
                    OnPropertyChanged("IsSymbol");
                }
            }
        }

        #endregion Properties

        #region Commands

        private ICommand commandFunctions;

        public ICommand CommandFonctions
        {
            get
            {
                // Created on first read and cached, so every binding gets the same command
                // instance.
                if (commandFunctions == null)
                {
                    commandFunctions = new RelayCommand(param => this.onExecuteFunctions(param));
                }
                return commandFunctions;
            }
        }

        private void onExecuteFunctions(object param)
        {
            // Any parameter that is not a string is ignored. A string is passed unchanged to the
            // view model's SendFunctions.
            if (param != null && param is String)
            {
                this.ParentPopupDefinition.ViewModel.SendFunctions((string)param);
            }
        }

        private ICommand commandInsert;

        public ICommand CommandInsert
        {
            get
            {
                if (commandInsert == null)
                {
                    commandInsert = new RelayCommand(param => this.onExecuteInsert(param));
                }
                return commandInsert;
            }
        }

        /// <summary>
        /// Picks the text for a key and sets its case. Example: "a|@" gives "A" with Shift on and
        /// Symbol off, and "@" with Symbol on. Only the first '|' splits, so "x|y|z" gives "x" or
        /// "y|z". Text without '|' is used whole.
        /// </summary>
        private void onExecuteInsert(object param)
        {
            if (param != null && param is String)
            {
                string text = (string)param;
                string setText = text;
                if (text.Contains('|'))
                {
                    string[] splitText = text.Split(new char[] { '|' } , 2);
                    if (splitText != null && splitText.Length == 2)
                    {
                        if (isSymbol) setText = splitText[1];
                        else setText = splitText[0];
                    }
                }
                else setText = text;

                // Case is always forced: with Shift off even "AB" is inserted as "ab".
                if (IsShift) setText = setText.ToUpperInvariant();
                else setText = setText.ToLowerInvariant();

                this.ParentPopupDefinition.ViewModel.FunctionInsert(setText);
            }
        }
        #endregion Commands

    }

    #endregion

    #region Keyboard Alpa, Numeric, Diver

    /// <summary>
    /// Only clears the layout values inherited from the base class; all key behaviour comes from
    /// KeyboardPopupBase.
    /// </summary>
    public sealed class AlphanumericKeyboard : KeyboardPopupBase
    {
        public AlphanumericKeyboard()
        {
            Margin = new System.Windows.Thickness(0);
            Padding = new System.Windows.Thickness(0);
            BorderThickness = new System.Windows.Thickness(0);
            BorderBrush = null;
        }
    }

    public sealed class NumericKeyboard : KeyboardPopupBase
    {
        #region Variables
        /// <summary>
        /// Defaults: dot and sign enabled, up/down increment disabled. This class only stores the
        /// flags and raises PropertyChanged; no logic here reads them.
        /// </summary>
        private bool enableDot = true;
        private bool enableSign = true;
        private bool enableUpDownIncDec = false;
        #endregion Variables

        #region Constructor

        public NumericKeyboard()
        {
            Margin = new System.Windows.Thickness(0);
            Padding = new System.Windows.Thickness(0);
            BorderThickness = new System.Windows.Thickness(0);
            BorderBrush = null;
        }

        /// <summary>
        /// Only forwards to the base, which stores the parent definition.
        /// </summary>
        public override void Initialize(ExtendedPopupDefinition parentPopupDefinition)
        {
            base.Initialize(parentPopupDefinition);
        }

        #endregion Constructor

        #region Properties

        public bool EnableDot
        {
            get
            {
                return enableDot;
            }
            set
            {
                if (enableDot != value)
                {
                    enableDot = value;
                    OnPropertyChanged("EnableDot");
                }
            }
        }

        public bool EnableSign
        {
            get
            {
                return enableSign;
            }
            set
            {
                if (enableSign != value)
                {
                    enableSign = value;
                    OnPropertyChanged("EnableSign");
                }
            }
        }

        public bool EnableUpDownIncDec
        {
            get
            {
                return enableUpDownIncDec;
            }
            set
            {
                if (enableUpDownIncDec != value)
                {
                    enableUpDownIncDec = value;
                    OnPropertyChanged("EnableUpDownIncDec");
                }
            }
        }

        #endregion Properties

    }

    public sealed class DiversKeyboard : KeyboardPopupBase
    {
        #region Constructor

        public DiversKeyboard()
        {
            Margin = new System.Windows.Thickness(0);
            Padding = new System.Windows.Thickness(0);
            BorderThickness = new System.Windows.Thickness(0);
            BorderBrush = null;
        }

        public override void Initialize(ExtendedPopupDefinition parentPopupDefinition)
        {
            base.Initialize(parentPopupDefinition);
        }

        #endregion Constructor
    }


    #endregion

}
