// Stand-in for the host SDK's user-key bars (BelneVel.Common.ApplicationServices.UserkeyBar*, .GlobalState):
// bars and keys as the plug-ins build them, key activation by controller states, the host's current bar.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BelneVel.Common.ApplicationServices.Dialogs;
using BelneVel.Common.ApplicationServices.GlobalState;
using BelneVel.Common.ApplicationServices.Interfaces.Dialogs;
using BelneVel.Common.ApplicationServices.UserkeyBar.Implementation;
using BelneVel.Common.ResourceAccess;

namespace BelneVel.Common.ApplicationServices.GlobalState
{
  /// <summary>Holds while the value of the controller state State matches the pattern Result as a whole.</summary>
  public class StateCondition
  {
    public string State { get; set; }
    public string Result { get; set; }

    public bool IsMet(Func<string, string> states)
    {
      string value = states?.Invoke(State);
      return value != null && Regex.IsMatch(value, "^(?:" + Result + ")$");
    }
  }
}

namespace BelneVel.Common.ApplicationServices.UserkeyBar
{
  public enum LayoutPosition { Left, Center, CenterRight, Right, BottomRight }

  public enum LedType { Off, Green, Red, Orange, Flashing, Success, InProgress, Error }

  public enum LedSize { Normal, Large }

  public interface IUserkeyBarRepository
  {
    IEnumerable<IUserkeyBar> UserkeyBarCollection { get; }
  }

  public interface IUserkeyBar
  {
    string Name { get; }
    string BarID { get; }
    IList<IUserkey> Keys { get; }
  }

  public interface IUserkey
  {
    string Name { get; }
    int Position { get; }
    LayoutedArea View { get; }
    IUserkeyBar Bar { get; }
    ActivationConditions ActivationConditions { get; }
    bool IsCritical { get; set; }
    /// <summary>Whether the key reacts now (forced, or every state condition met).</summary>
    bool IsActive { get; }
  }

  public interface IUserkeyBarProvider
  {
    event EventHandler<CurrentUserkeyBarChangedEventArgs> CurrentUserkeyBarChanged;
  }

  public class CurrentUserkeyBarChangedEventArgs : EventArgs
  {
    public CurrentUserkeyBarChangedEventArgs(IUserkeyBar current)
    {
      Current = current;
    }

    public IUserkeyBar Current { get; }
  }

  public class KeyEventArgs : EventArgs
  {
    public KeyEventArgs(IUserkey key, bool isDown)
    {
      Key = key;
      IsDown = isDown;
    }

    public IUserkey Key { get; }
    public bool IsDown { get; }
  }

  public class ActivationConditions
  {
    public List<StateCondition> StateConditions { get; } = new List<StateCondition>();

    /// <summary>null: the key follows its state conditions; true/false: forced active/inactive.</summary>
    public bool? ActivationForced { get; set; }

    public bool IsActive(Func<string, string> states) => ActivationForced ?? StateConditions.All(c => c.IsMet(states));
  }
}

namespace BelneVel.Common.ApplicationServices.UserkeyBar.Implementation
{
  /// <summary>What a key shows: images (pack URI or picture), texts and LEDs by position.</summary>
  public class LayoutedArea
  {
    public Dictionary<LayoutPosition, object> Images { get; } = new Dictionary<LayoutPosition, object>();
    public Dictionary<LayoutPosition, string> Texts { get; } = new Dictionary<LayoutPosition, string>();
    public Dictionary<LayoutPosition, LedType> Leds { get; } = new Dictionary<LayoutPosition, LedType>();

    public void SetImage(LayoutPosition position, Uri image) => Images[position] = image;

    public void SetImage(LayoutPosition position, System.Windows.Media.ImageSource image) => Images[position] = image;

    public void SetText(LayoutPosition position, string text) => Texts[position] = text;

    public void SetLed(LayoutPosition position, LedType led, LedSize size = LedSize.Normal) => Leds[position] = led;

    public void ClearAll()
    {
      Images.Clear();
      Texts.Clear();
      Leds.Clear();
    }

    public override string ToString() =>
      string.Join(" ", Texts.Values.Where(t => !string.IsNullOrWhiteSpace(t)).Concat(Images.Values.Select(i => i.ToString().Split('/').Last()))
        .Concat(Leds.Select(l => "LED " + l.Value)));
  }

  public class Userkey : IUserkey
  {
    public string Name { get; set; }
    public int Position { get; set; }
    public LayoutedArea View { get; set; }
    public IUserkeyBar Bar { get; set; }
    public ActivationConditions ActivationConditions { get; } = new ActivationConditions();
    public bool IsCritical { get; set; }
    public bool IsActive => ActivationConditions.IsActive(((Userkeybar)Bar).States);
  }

  public class Userkeybar : IUserkeyBar
  {
    public string Name { get; set; }
    public string BarID { get; set; }
    public IList<IUserkey> Keys { get; } = new List<IUserkey>();
    public Action<KeyEventArgs> KeyEvent { get; set; }
    public Func<KeyEventArgs, string> CriticalInfo { get; set; }
    /// <summary>Controller states the keys' conditions read; set by the host when it takes the bar.</summary>
    public Func<string, string> States { get; set; }
  }

  public static class UserkeybarManager
  {
    public static IUserkeyBar CreateBar(string name, string barID, Action<KeyEventArgs> keyEvent, Func<KeyEventArgs, string> criticalInfo)
    {
      return new Userkeybar { Name = name, BarID = barID, KeyEvent = keyEvent, CriticalInfo = criticalInfo };
    }

    public static IUserkey CreateKey(string name, bool isToggle, int position, LayoutedArea view, IUserkeyBar bar)
    {
      var key = new Userkey { Name = name, Position = position, View = view, Bar = bar };
      bar.Keys.Add(key);
      return key;
    }
  }

  /// <summary>
  /// The host's user-key-bar service: takes the repositories' bars, knows the current bar, and passes presses of
  /// active keys to the bar (a critical key only after the operator confirms its critical info).
  /// </summary>
  public class UserkeyBarProvider : IUserkeyBarProvider
  {
    private readonly Func<string, string> states;
    private readonly IDialogService dialogs;

    public UserkeyBarProvider(Func<string, string> states, IDialogService dialogs)
    {
      this.states = states;
      this.dialogs = dialogs;
    }

    public List<IUserkeyBar> Bars { get; } = new List<IUserkeyBar>();

    public IUserkeyBar CurrentUserkeyBar { get; private set; }

    public event EventHandler<CurrentUserkeyBarChangedEventArgs> CurrentUserkeyBarChanged;

    public void Add(IUserkeyBarRepository repository)
    {
      foreach (var bar in repository.UserkeyBarCollection)
      {
        ((Userkeybar)bar).States = states;
        Bars.Add(bar);
      }
    }

    public void Show(string barID)
    {
      CurrentUserkeyBar = Bars.Single(b => b.BarID == barID);
      CurrentUserkeyBarChanged?.Invoke(this, new CurrentUserkeyBarChangedEventArgs(CurrentUserkeyBar));
    }

    /// <summary>Press and release of a key of the current bar; false when the key did not react.</summary>
    public bool Press(IUserkey key) => Press(key, null);

    /// <summary>Press of a key of the current bar, whileHeld run while it is held, then its release.</summary>
    public bool Press(IUserkey key, Action whileHeld)
    {
      var bar = (Userkeybar)key.Bar;
      if (bar != CurrentUserkeyBar || !key.IsActive) return false;
      if (key.IsCritical)
      {
        var yes = new DialogAnswer("Yes", "Yes");
        var answer = dialogs.ModalMessageBox(new FrameworkResourceAccessor(bar.Name, true), bar.Name, MessageBoxSymbol.Warning,
          new[] { yes, new DialogAnswer("No", "No") }, bar.CriticalInfo?.Invoke(new KeyEventArgs(key, true)) ?? "");
        if (answer != yes) return false;
      }
      bar.KeyEvent?.Invoke(new KeyEventArgs(key, true));
      whileHeld?.Invoke();
      bar.KeyEvent?.Invoke(new KeyEventArgs(key, false));
      return true;
    }
  }
}
