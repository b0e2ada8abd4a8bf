/*
 * Holds the text being edited by a popup keyboard and its caret. Keys call FunctionInsert with
 * their value, function keys call SendFunctions with a name, and each change to Text or CaretIndex
 * raises PropertyChanged, which ExtendedPopupAdapter uses to copy both back into the text box.
 */
using System;
using BelneVel.Common.ResourceAccess;
using BelneVel.WopCore.Common.Utils;

namespace BelneVel.WopCore.SmartHmi.Extended
{
    /// <summary>
    /// Model behind a popup keyboard: the text being edited and its caret. Keys insert text at the
    /// caret; function keys (Back, Delete, Clear, Left, Right) edit or move it.
    /// </summary>
    public class ExtendedViewModel : NotifyPropertyChanged
    {
        private string text;
        private int caretIndex;

        public ExtendedViewModel(IIndexedResourceAccessor resources, string text)
        {
            Resources = resources;
            this.text = text ?? "";
            // The caret starts after the last character, so the first key pressed appends to the
            // existing text.
            caretIndex = this.text.Length;
        }

        public IIndexedResourceAccessor Resources { get; }

        public string Text
        {
            get { return text; }
            private set
            {
                if (text != value)
                {
                    text = value;
                    FirePropertyChanged(nameof(Text));
                }
            }
        }

        public int CaretIndex
        {
            get { return caretIndex; }
            set
            {
                // Kept within the text, e.g. 9 on "abc" gives 3.
                value = Math.Max(0, Math.Min(value, text.Length));
                if (caretIndex != value)
                {
                    caretIndex = value;
                    FirePropertyChanged(nameof(CaretIndex));
                }
            }
        }

        public void FunctionInsert(string value)
        {
            // The caret is saved before Text changes; for example, "ab" with the caret at 1 plus
            // "xy" gives "axyb" with the caret at 3.
            int caret = CaretIndex;
            Text = Text.Insert(caret, value);
            CaretIndex = caret + value.Length;
        }

        public void SendFunctions(string function)
        {
            int caret = CaretIndex;
            switch (function)
            {
                case "Back":
                    if (caret > 0)
                    {
                        // Back removes the character before the caret and moves the caret back:
                        // "abc" with the caret at 2 gives "ac" with the caret at 1. At 0 nothing
                        // changes.
                        Text = Text.Remove(caret - 1, 1);
                        CaretIndex = caret - 1;
                    }
                    break;
                case "Delete":
                    // Delete removes the character after the caret and leaves the caret where it
                    // is. At the end of the text nothing changes.
                    if (caret < Text.Length)
                        Text = Text.Remove(caret, 1);
                    break;
                case "Clear":
                    Text = "";
                    CaretIndex = 0;
                    break;
                case "Left":
                    // Left and Right rely on the clamp in CaretIndex, so at either end of the text
                    // they change nothing. An unknown function name falls through the switch with
                    // no effect.
                    CaretIndex = caret - 1;
                    break;
                case "Right":
                    CaretIndex = caret + 1;
                    break;
            }
        }
    }
}
