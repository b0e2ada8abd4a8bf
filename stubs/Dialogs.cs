// Stand-in for the host SDK's dialogs (BelneVel.Common.ApplicationServices.Dialogs / .Interfaces.Dialogs):
// the stand-in shows a question on its output and takes the answer from its input (a test gives the input).
using System;
using System.IO;
using System.Linq;
using BelneVel.Common.ApplicationServices.Dialogs;
using BelneVel.Common.ApplicationServices.Interfaces.Dialogs;
using BelneVel.Common.ResourceAccess;

namespace BelneVel.Common.ApplicationServices.Dialogs
{
  public enum MessageBoxSymbol
  {
    Information,
    Question,
    Warning,
    Error
  }

  [Flags]
  public enum MessageBoxButtons { None = 0, OK = 1, Yes = 2, No = 4, Cancel = 8, YesNo = Yes | No }

  public interface IDialogService
  {
    DialogAnswer ModalMessageBox(IResourceAccessor resources, string captionKey, MessageBoxSymbol symbol, DialogAnswer[] answers, string messageKey, params object[] messageParams);
    MessageBoxButtons ModalMessageBox(IResourceAccessor resources, string captionKey, MessageBoxSymbol symbol, MessageBoxButtons buttons, string messageKey, params object[] messageParams);
    void BeginBusy(bool cancelable);
    void EndBusy();
  }

  /// <summary>The host's dialog service in the stand-in: question on the console, answer (number, key or text) from Input.</summary>
  public class ConsoleDialogService : IDialogService
  {
    public TextReader Input { get; set; } = Console.In;

    /// <summary>Open busy indications (BeginBusy without its EndBusy yet).</summary>
    public int BusyCount { get; private set; }

    public void BeginBusy(bool cancelable) => BusyCount++;

    public void EndBusy() => BusyCount--;

    /// <summary>A message box with standard buttons, asked like the one with answers.</summary>
    public MessageBoxButtons ModalMessageBox(IResourceAccessor resources, string captionKey, MessageBoxSymbol symbol, MessageBoxButtons buttons, string messageKey, params object[] messageParams)
    {
      var answers = new[] { MessageBoxButtons.OK, MessageBoxButtons.Yes, MessageBoxButtons.No, MessageBoxButtons.Cancel }
        .Where(b => (buttons & b) != 0).Select(b => new DialogAnswer(b.ToString(), b.ToString())).ToArray();
      var answer = ModalMessageBox(resources, captionKey, symbol, answers, messageKey, messageParams);
      return answer.Key == null ? MessageBoxButtons.None : (MessageBoxButtons)Enum.Parse(typeof(MessageBoxButtons), answer.Key);
    }

    public DialogAnswer ModalMessageBox(IResourceAccessor resources, string captionKey, MessageBoxSymbol symbol, DialogAnswer[] answers, string messageKey, params object[] messageParams)
    {
      string message = resources.GetString(null, messageKey);
      try
      {
        message = string.Format(message, messageParams ?? new object[0]);
      }
      catch (FormatException)
      {
      }
      Console.WriteLine("[{0}] {1}: {2}", symbol, resources.GetString(null, captionKey), message);
      for (int i = 0; i < answers.Length; i++) Console.WriteLine("  {0}) {1}", i + 1, answers[i].Text);
      string line = Input.ReadLine()?.Trim();
      int n;
      if (int.TryParse(line, out n) && n >= 1 && n <= answers.Length) return answers[n - 1];
      // No answer given (end of input or an unknown one): the dialog is closed without any of its answers.
      return answers.FirstOrDefault(a => a.Key == line || a.Text == line) ?? new DialogAnswer(null, null);
    }
  }
}

namespace BelneVel.Common.ApplicationServices.Interfaces.Dialogs
{
  public class DialogAnswer
  {
    public DialogAnswer(string key, string text)
    {
      Key = key;
      Text = text;
    }

    public string Key { get; }
    public string Text { get; }
  }
}
