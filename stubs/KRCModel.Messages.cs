// Stand-in for the robot controller's model (BelneVel.KRCModel, .LogBook, .Messages): the user logged on, the
// commands invoked, its log book and the messages shown in the HMI's message window.
using System;
using System.Collections.Generic;
using BelneVel.KRCModel.LogBook;
using BelneVel.KRCModel.Messages;

namespace BelneVel.KRCModel
{
  public interface IKRCModel
  {
    KrcLogBook LogBook { get; }
    KrcMessages Messages { get; }
  }

  public class KRCModelImpl : IKRCModel
  {
    private int userLevel = 10;

    public event EventHandler UserModeChanged;

    /// <summary>The user level (user mode) as the controller's model shows it.</summary>
    public int UserMode => UserLevel;

    /// <summary>The controller's commands (module procedures invoked on it).</summary>
    public Commands.KrcCommands Commands { get; } = new Commands.KrcCommands();

    /// <summary>The user logged on at the controller: level 10 operator, 20 expert, 30 administrator.</summary>
    public int UserLevel
    {
      get { return userLevel; }
      set
      {
        if (userLevel == value) return;
        userLevel = value;
        UserModeChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public KrcLogBook LogBook { get; } = new KrcLogBook();
    public KrcMessages Messages { get; } = new KrcMessages();
  }
}

namespace BelneVel.KRCModel.LogBook
{
  public class LogData
  {
    public enum LogClasses { Info, Quit, State }
    public enum LogTypes { K3, K4 }

    public LogClasses LogClass { get; set; }
    public LogTypes LogType { get; set; }
    public string Source { get; set; }
    public uint Number { get; set; }
    public string Module { get; set; }
    public string Key { get; set; }
    public string[] Parameters { get; set; }
  }

  public class KrcLogBook
  {
    public List<LogData> Entries { get; } = new List<LogData>();

    public LogData CreateLog(LogData.LogClasses logClass, LogData.LogTypes logType, string source, uint number, string module, string key, params string[] parameters)
    {
      return new LogData { LogClass = logClass, LogType = logType, Source = source, Number = number, Module = module, Key = key, Parameters = parameters };
    }

    public void Add(LogData entry)
    {
      lock (Entries) Entries.Add(entry);
    }
  }
}

namespace BelneVel.KRCModel.Messages
{
  public class MessageData
  {
    public enum MessageTypes { Info, Quit, State }

    internal KrcMessages Owner { get; set; }
    public MessageTypes MessageType { get; set; }
    public string Source { get; set; }
    public int Number { get; set; }
    public string Module { get; set; }
    public string Key { get; set; }
    public string[] Parameters { get; set; }

    /// <summary>Takes the message off the message window.</summary>
    public void Remove()
    {
      Owner?.Remove(this);
    }
  }

  /// <summary>The messages in the message window.</summary>
  public class KrcMessages
  {
    public List<MessageData> Active { get; } = new List<MessageData>();

    public MessageData CreateMessage(MessageData.MessageTypes type, string source, int number, string module, string key, params string[] parameters)
    {
      return new MessageData { MessageType = type, Source = source, Number = number, Module = module, Key = key, Parameters = parameters };
    }

    public MessageData Add(MessageData message)
    {
      lock (Active) Active.Add(message);
      message.Owner = this;
      return message;
    }

    internal void Remove(MessageData message)
    {
      lock (Active) Active.Remove(message);
      message.Owner = null;
    }
  }
}
