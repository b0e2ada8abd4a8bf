using System;
using System.ComponentModel;
using BelneVel.Common.XmlResources.Model;
using BelneVel.WopCore.Common.Utils;
using BelneVel.WopCore.SmartHmi.HelperClass;
using BelneVel.WopCore.SmartHmi.ViewModels;

namespace BelneVel.WopCore.Contracts
{
    /// <summary>
    /// One text of the user's message module in one language, as the message view shows and edits it.
    /// </summary>
    public class MessageFormBase : NotifyPropertyChanged, IEditableObject
    {
        private readonly TextElement text;
        private string message;

        protected MessageFormBase(TextElement text)
        {
            this.text = text;
            message = text.Content;
            InitialMessage = message;
        }

        /// <summary>
        /// Fault messages (keys of the Sub part) get a <see cref="MessageSub"/>, every other text a plain form.
        /// </summary>
        internal static MessageFormBase Create(TextElement text, WopMessageViewModel viewModel)
        {
            string subKey = MessageHelper.KeyMessageBase + MessageHelper.KeyPartSub;
            if (text.Parent.Key.StartsWith(subKey, StringComparison.InvariantCultureIgnoreCase))
                return new MessageSub(text);
            return new MessageFormBase(text);
        }

        public string Key => text.Parent.Key;

        public string LanguageCode => text.LanguageCode;

        public string Message
        {
            get { return message; }
            set
            {
                if (message == value) return;
                message = value;
                FirePropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// The text as it was when the edit began.
        /// </summary>
        public string InitialMessage { get; private set; }

        public virtual bool IsValid => true;

        public virtual void BeginEdit()
        {
            InitialMessage = Message;
        }

        /// <summary>
        /// Stores the edited text in the module; the view model writes the module file.
        /// </summary>
        public virtual void EndEdit()
        {
            text.Content = Message;
        }

        public virtual void CancelEdit()
        {
            Message = InitialMessage;
        }
    }
}
