// Stand-in for the host SDK (BelneVel.Common.LockHandling, BelneVel.Common.ComponentModel.Interfaces): conditions
// that lock a control while they do not hold; requeried when the events registered for them are raised.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelneVel.Common.ComponentModel.Interfaces;
using BelneVel.Common.ResourceAccess;

namespace BelneVel.Common.ComponentModel.Interfaces
{
  public interface ILockCondition : INotifyPropertyChanged
  {
    /// <summary>True while the condition holds (the control it guards is usable).</summary>
    bool IsUnlocked { get; }

    /// <summary>Raised when one of the events registered for the condition is raised.</summary>
    event EventHandler RequerySuggested;
  }
}

namespace BelneVel.Common.LockHandling
{
  public abstract class LockCondition : ILockCondition, IDisposable
  {
    private readonly List<Action> unregister = new List<Action>();

    public event PropertyChangedEventHandler PropertyChanged;

    public abstract bool IsUnlocked { get; }

    /// <summary>Raised by the registered events: whoever shows the lock reads IsUnlocked again.</summary>
    public void Requery()
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUnlocked)));
      RequerySuggested?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler RequerySuggested;

    public void RegisterRequeryEvent<TArgs>(string name, Action<EventHandler<TArgs>> add, Action<EventHandler<TArgs>> remove)
    {
      EventHandler<TArgs> handler = (sender, args) => Requery();
      add(handler);
      unregister.Add(() => remove(handler));
    }

    public void RegisterRequeryEvent<THandler, TArgs>(string name, Func<EventHandler<TArgs>, THandler> convert, Action<THandler> add, Action<THandler> remove)
    {
      THandler handler = convert((sender, args) => Requery());
      add(handler);
      unregister.Add(() => remove(handler));
    }

    public virtual void Dispose()
    {
      unregister.ForEach(action => action());
      unregister.Clear();
    }
  }

  /// <summary>Holds while its predicate does.</summary>
  public class SimpleLockCondition : LockCondition
  {
    private readonly Predicate<object> predicate;

    public SimpleLockCondition(Predicate<object> predicate, IIndexedResourceAccessor resources, string messageKey)
    {
      this.predicate = predicate;
    }

    public override bool IsUnlocked => predicate(this);
  }

  public class AndComposedLockCondition : LockCondition
  {
    private readonly IList<LockCondition> conditions;

    public AndComposedLockCondition(IList<LockCondition> conditions)
    {
      this.conditions = conditions;
      foreach (LockCondition condition in conditions) condition.PropertyChanged += (sender, args) => Requery();
    }

    public override bool IsUnlocked => conditions.All(condition => condition.IsUnlocked);

    /// <summary>Detaches the conditions it is composed of as well.</summary>
    public override void Dispose()
    {
      base.Dispose();
      foreach (LockCondition condition in conditions) condition.Dispose();
    }
  }
}
