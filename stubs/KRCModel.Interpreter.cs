// Stand-in for the robot controller's interpreters (BelneVel.KRCModel.Robot.Interpreter): the robot program
// interpreter and the submit interpreters with their program states.
using System;
using System.Collections.Generic;

namespace BelneVel.KRCModel.Robot.Interpreter
{
  public enum InterpreterTypes { Robot, Kss, Tech1, Tech2, Tech3, Tech4, Cor, Drive, Remoteui, Program = Robot, Interpreter1 = Robot, User = Robot, Submit = Kss }

  public enum ProStates { Idle, Reset, Running, Stopped, Go = Running, Free = Idle }

  public class ProgramStateChangedEventArgs : EventArgs
  {
    public ProgramStateChangedEventArgs(ProStates newState)
    {
      NewState = newState;
    }

    public ProStates NewState { get; }
  }

  public delegate void ProgramStateChangedEventHandler(object sender, ProgramStateChangedEventArgs e);

  public interface IInterpreter
  {
    InterpreterTypes Type { get; }
    ProStates ProgramState { get; }
    void Start();
    void Stop();
    void Cancel();
  }

  public class InterpreterImpl : IInterpreter
  {
    private ProStates programState;

    public event ProgramStateChangedEventHandler ProgramStateChanged;

    public InterpreterTypes Type { get; set; }

    /// <summary>The state; setting it stands for the controller changing it.</summary>
    public ProStates ProgramState
    {
      get { return programState; }
      set
      {
        if (programState == value) return;
        programState = value;
        ProgramStateChanged?.Invoke(this, new ProgramStateChangedEventArgs(value));
      }
    }

    public void Start() => ProgramState = ProStates.Running;

    public void Stop() => ProgramState = ProStates.Stopped;

    /// <summary>Cancels the program: the interpreter has nothing selected afterwards, and reports Reset (as the
    /// plug-ins wait for after a cancel).</summary>
    public void Cancel()
    {
      SelectedProgram = null;
      ProgramState = ProStates.Reset;
      Cancelled?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Raised when the program is cancelled (the editor showing it closes it).</summary>
    public event EventHandler Cancelled;

    /// <summary>The program selected in the interpreter (its controller path), null when none.</summary>
    public string SelectedProgram { get; set; }
  }

  /// <summary>The robot's interpreters by type.</summary>
  public class Interpreters
  {
    /// <summary>Selects a program (with its parameter list) in the robot interpreter, which is then in Reset.</summary>
    public void Select(string program, string parameters, bool force)
    {
      InterpreterImpl robotInterpreter = this[InterpreterTypes.Robot];
      robotInterpreter.SelectedProgram = program;
      robotInterpreter.ProgramState = ProStates.Reset;
    }

    private readonly Dictionary<InterpreterTypes, InterpreterImpl> interpreters = new Dictionary<InterpreterTypes, InterpreterImpl>();

    public InterpreterImpl this[InterpreterTypes type]
    {
      get
      {
        lock (interpreters)
        {
          InterpreterImpl interpreter;
          if (!interpreters.TryGetValue(type, out interpreter))
            interpreters[type] = interpreter = new InterpreterImpl { Type = type };
          return interpreter;
        }
      }
    }
  }
}
