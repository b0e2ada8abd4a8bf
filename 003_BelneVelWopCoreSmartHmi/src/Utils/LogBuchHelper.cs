/*
 * Static helper that writes WopCore entries to the controller's logbook and message list through
 * an IKRCModel set by Initialize. Each Show method adds a K4 logbook entry of one class and then
 * posts a message of the same kind, returning that message. The Create methods only build entries,
 * each tagged with the module name in ModuleKxr. Until Initialize is called, every method returns
 * null, and any exception inside a method is caught and turned into a null result.
 */
using System;
using BelneVel.KRCModel.LogBook;
using BelneVel.KRCModel.Messages;
using BelneVel.KRCModel;

namespace BelneVel.WopCore.SmartHmi.Utils
{
    public sealed class LogBuchHelper
    {
        /// <summary>
        /// Null until Initialize runs; every method checks it first and returns null while it is
        /// unset.
        /// </summary>
        private static IKRCModel KrcModel;
        private const string ModuleKxr = "WopCore";
        /// <summary>
        /// A later call replaces the model used by all methods.
        /// </summary>
        public static void Initialize (IKRCModel krcModel)
        {
            LogBuchHelper.KrcModel = krcModel;
        }

        /// <summary>
        /// Adds a Quit logbook entry, then posts a Quit message; if the message step fails, the
        /// logbook entry stays and null is returned.
        /// </summary>
        public static MessageData ShowQuitt(string pluginName, int messageNo, string key, params string[] parameter)
        {
            if (KrcModel == null)
                return null;

            try
            {
                // messageNo is cast to uint for the logbook; in an unchecked context a negative
                // number such as -1 becomes 4294967295.
                KrcModel.LogBook.Add(CreateLog(LogData.LogClasses.Quit, LogData.LogTypes.K4, pluginName, (uint)messageNo, key, parameter));

                return KrcModel.Messages.Add(CreateQuitt(pluginName, messageNo, key, parameter));
            }
            catch (Exception e)
            {
                return (MessageData)null;
            }
        }

        /// <summary>
        /// Same two steps as ShowQuitt, using the State log class and State message type.
        /// </summary>
        public static MessageData ShowState(string pluginName, int messageNo, string key, params string[] parameter)
        {
            if (KrcModel == null)
                return null;

            try
            {
                KrcModel.LogBook.Add(CreateLog(LogData.LogClasses.State, LogData.LogTypes.K4, pluginName, (uint)messageNo, key, parameter));

                return KrcModel.Messages.Add(CreateState(pluginName, messageNo, key, parameter));
            }
            catch (Exception e)
            {
                return (MessageData) null;
            }
        }

        /// <summary>
        /// Same two steps as ShowQuitt, using the Info log class and Info message type.
        /// </summary>
        public static MessageData ShowInfo(string pluginName, int messageNo, string key, params string[] parameter)
        {
            if (KrcModel == null)
                return (MessageData) null;

            try
            {
                KrcModel.LogBook.Add(CreateLog(LogData.LogClasses.Info, LogData.LogTypes.K4, pluginName, (uint)messageNo, key, parameter));

                return KrcModel.Messages.Add(CreateInfo(pluginName, messageNo, key, parameter));
            }
            catch (Exception e)
            {
                return (MessageData) null;
            }
        }

        /// <summary>
        /// Shorthand that builds an Info entry of type K3, unlike the Show methods, which log with
        /// K4.
        /// </summary>
        internal static LogData CreateLog(string pluginName, uint messageNo, string key, params string[] parameter)
        {
            return CreateLog(LogData.LogClasses.Info, LogData.LogTypes.K3, pluginName, messageNo, key, parameter);
        }

        internal static LogData CreateLog(LogData.LogClasses logClass, LogData.LogTypes logType, string pluginName, uint messageNo, string key, params string[] parameter)
        {
            if (KrcModel == null)
                return (LogData) null;

            try
            {
                return KrcModel.LogBook.CreateLog(logClass, logType, pluginName, messageNo, ModuleKxr, key, parameter);
            }
            catch (Exception e)
            {
                return (LogData) null;
            }
        }

        /// <summary>
        /// Only builds the message; nothing is shown until it is passed to Messages.Add, as the
        /// Show methods do.
        /// </summary>
        internal static MessageData CreateQuitt(string pluginName, int messageNo, string key, params string[] parameter)
        {
            if (KrcModel == null)
                return (MessageData) null;
            try
            {
                return KrcModel.Messages.CreateMessage(MessageData.MessageTypes.Quit, pluginName, messageNo, ModuleKxr, key, parameter);
            }
            catch (Exception e)
            {
                return (MessageData)null;
            }
        }

        internal static MessageData CreateState(string pluginName, int messageNo, string key, params string[] parameter)
        {
            if (KrcModel == null)
                return (MessageData)null;

            try
            {
                return KrcModel.Messages.CreateMessage(MessageData.MessageTypes.State, pluginName, messageNo, ModuleKxr, key, parameter);
            }
            catch (Exception e)
            {
                return (MessageData)null;
            }
        }

        internal static MessageData CreateInfo(string pluginName, int messageNo, string key, params string[] parameter)
        {
            if (KrcModel == null)
                return (MessageData)null;

            try
            {
                return KrcModel.Messages.CreateMessage(MessageData.MessageTypes.Info, pluginName, messageNo, ModuleKxr, key, parameter);
            }
            catch (Exception e)
            {
                return (MessageData) null;
            }
        }
    }
}
