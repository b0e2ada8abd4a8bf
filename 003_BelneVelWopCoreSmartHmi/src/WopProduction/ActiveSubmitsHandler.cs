/*
 * Stops and later restarts a KRC robot controller's submit interpreters and the robot interpreter.
 * GetActiveSubmits checks a fixed list of interpreter types and yields those that are neither Idle
 * nor Reset. StopSubmits and StopSubmits2 record each active submit's type and prior state in
 * stoppedSubmits, then stop and cancel it. StopSubmits2 also retries, throws when a submit will
 * not leave Go or reach Reset, and waits until none are active. RestartSubmits must follow one of
 * them: it starts again only the submits recorded as Go, then empties the record. StopRobot is
 * separate and polls the robot interpreter and editor with short sleeps.
 */
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.PlugIn.XEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BelneVel.WopCore.SmartHmi.WopProduction
{
   internal class ActiveSubmitsHandler
   {
      /// <summary>
      /// Snapshot of one submit taken before it is stopped; OldState lets RestartSubmits tell
      /// running submits from ones that were already paused.
      /// </summary>
      private class SubmitData
      {
         public InterpreterTypes InterpreterType { get; set; }

         public ProStates OldState { get; set; }
      }

      /// <summary>
      /// GetActiveSubmits visits interpreters in this order, so the Reverse() in both stop methods
      /// handles Remoteui first and Kss last. The Robot interpreter is not in this list and is
      /// handled only by StopRobot.
      /// </summary>
      private static readonly List<InterpreterTypes> SubmitInterpreterTypes = new List<InterpreterTypes>()
        {
            InterpreterTypes.Kss,
            InterpreterTypes.Tech1,
            InterpreterTypes.Tech2,
            InterpreterTypes.Tech3,
            InterpreterTypes.Tech4,
            InterpreterTypes.Cor,
            InterpreterTypes.Drive,
            InterpreterTypes.Remoteui,
        };

      private readonly BelneVel.Common.Configuration.IApplicationEnvironment applicationEnvironment;
      /// <summary>
      /// Null until the first StopSubmits or StopSubmits2 call; each of those calls replaces it
      /// with a new list, and RestartSubmits empties it.
      /// </summary>
      private List<SubmitData> stoppedSubmits;
      private readonly IRobot robotService;
      private readonly IXEditor xEditorService;

      /// <summary>
      /// Reads the interpreter states again on every access, so the value can change between two
      /// reads.
      /// </summary>
      public bool HasActiveSubmits { get { return this.GetActiveSubmits().Any(); } }

      /// <summary>
      /// True only between a stop call that recorded at least one submit and the next
      /// RestartSubmits.
      /// </summary>
      public bool HasCancelSubmits { get { return this.stoppedSubmits != null && this.stoppedSubmits.Any(); } }

      public ActiveSubmitsHandler(BelneVel.Common.Configuration.IApplicationEnvironment applicationEnvironment, IRobot robotService, IXEditor xEdit)
      {
         this.applicationEnvironment = applicationEnvironment;
         this.robotService = robotService;
         this.xEditorService = xEdit;
      }

      public void RestartSubmits()
      {
         if (this.stoppedSubmits != null)
         {
            foreach (var submit in this.stoppedSubmits)
            {
               // A submit that was in any non-idle state other than Go was cancelled in the stop
               // step and stays cancelled here.
               if (submit.OldState == ProStates.Go && submit.InterpreterType != InterpreterTypes.Robot)
               {
                  this.robotService.Interpreters[submit.InterpreterType].Start();
               }
            }

            stoppedSubmits.Clear();
         }
      }

      public bool StopSubmits()
      {
         this.stoppedSubmits = new List<SubmitData>(10);

         // Reverse() buffers the whole lazy sequence before yielding anything, so every state is
         // read before the first submit is stopped.
         foreach (var submit in this.GetActiveSubmits().Reverse())
         {
            SubmitData data = new SubmitData()
            {
               InterpreterType = submit.Type,
               OldState = submit.ProgramState
            };

            this.stoppedSubmits.Add(data);

            InternalStopSubmit(submit);
         }

         return true;
      }

      private static void InternalStopSubmit(IInterpreter submit)
      {
         switch (submit.ProgramState)
         {
            case ProStates.Idle:
            case ProStates.Reset:
               // submit already cancelled
               break;
            case ProStates.Go:
               submit.Stop();
               // A running submit gets Stop and then Cancel through the default branch; any other
               // non-idle state only gets Cancel.
               goto default;
            default:
               submit.Cancel();
               break;
         }
      }

      private IEnumerable<IInterpreter> GetActiveSubmits()
      {
         if (this.applicationEnvironment.InstallationType == BelneVel.Common.Configuration.Applications.InstallationType.Smsp)
         {
            // ifdef Smsp Hmi läuft auf dem Robotic. Im WopCore auf der Maschine werden Submit-Interpreter-Instanzen angelegt, 
            // jedoch laufen die Submits nur auf dem Robotic und nicht auf dem HMI
            // Auf der HMI sollen die Submits daher immer als abgewählt gelten.
            yield break;
         }

         var interpreters = this.robotService.Interpreters;

         foreach (var submitType in SubmitInterpreterTypes)
         {
            var submit = interpreters[submitType];

            // Idle and Reset count as not active; every other state, including a stopped one, is
            // yielded.
            if (submit.ProgramState != ProStates.Reset && submit.ProgramState != ProStates.Idle)
            {
               yield return submit;
            }
         }
      }

      /// <summary>
      /// Worst case before returning: up to 3×200 ms for the robot interpreter to leave Go, then
      /// 3×200 ms to reach Reset. After that it waits up to 5×200 ms for the editor to reach Reset,
      /// plus 100 ms. It returns false if either has not reached Reset by then.
      /// </summary>
      public bool StopRobot()
      {
         var robotInterpreter = this.robotService.Interpreters[InterpreterTypes.Robot];

         int i = 0;
         if (robotInterpreter.ProgramState == ProStates.Go)
         {
            i = 0;
            robotInterpreter.Stop();

            while (robotInterpreter.ProgramState == ProStates.Go && i < 3)
            {
               Thread.Sleep(200);
               ++i;
            }
         }

         if (robotInterpreter.ProgramState != ProStates.Reset)
         {
            i = 0;
            robotInterpreter.Cancel();

            while (robotInterpreter.ProgramState != ProStates.Reset && i < 3)
            {
               Thread.Sleep(200);
               ++i;
            }
         }

         i = 0;
         // When xEditorService is null, this wait is skipped, and the result depends on the
         // interpreter alone.
         while (this.xEditorService != null && this.xEditorService.EditMode != EditModes.Reset && i < 5)
         {
            Thread.Sleep(200);
            ++i;
         }

         Thread.Sleep(100);

         return robotInterpreter.ProgramState == ProStates.Reset && (this.xEditorService == null || this.xEditorService.EditMode == EditModes.Reset);
      }

      public bool StopSubmits2()
      {
         this.stoppedSubmits = new List<SubmitData>(10);

         foreach (var submit in this.GetActiveSubmits().Reverse())
         {
            SubmitData data = new SubmitData()
            {
               InterpreterType = submit.Type,
               OldState = submit.ProgramState
            };

            this.stoppedSubmits.Add(data);

            InternalStopSubmit2(submit);
         }


         // Polls every 100 ms with no upper bound until GetActiveSubmits yields nothing.
         while (this.HasActiveSubmits)
         {
            System.Threading.Thread.Sleep(100);
         }

         return true;
      }

      private static void InternalStopSubmit2(IInterpreter submit)
      {
         switch (submit.ProgramState)
         {
            case ProStates.Idle:
            case ProStates.Reset:
               // submit already cancelled
               break;
            case ProStates.Go:
               {
                  int i = 0;
                  // A normal attempt costs 200 ms and adds 1; a throwing attempt costs 1000 ms and
                  // adds 2. Ten clean attempts take about 2 s, and five throwing attempts about 5
                  // s.
                  while (submit.ProgramState == ProStates.Go && i < 10)
                  {
                     try
                     {
                        submit.Stop();
                        Thread.Sleep(200);
                        i++;
                     }
                     catch (Exception)
                     {
                        Thread.Sleep(1000);
                        i += 2;
                     }
                  }

                  if (submit.ProgramState == ProStates.Go)
                  {
                     throw new Exception(String.Format("submit no Stop {0}", submit.Type));
                  }
               }
               goto default;
            default:
               // Reached both directly and after the Go branch, so a submit stopped there is
               // cancelled with the same retry budget.
               if (submit.ProgramState != ProStates.Reset)
               {
                  int i = 0;
                  while (submit.ProgramState != ProStates.Reset && i < 10)
                  {
                     try
                     {
                        submit.Cancel();
                        Thread.Sleep(200);
                        i++;
                     }
                     catch (Exception)
                     {
                        Thread.Sleep(1000);
                        i += 2;
                     }
                  }

                  if (submit.ProgramState != ProStates.Reset)
                  {
                     throw new Exception(String.Format("submit no Cancel {0}", submit.Type));
                  }

               }
               break;
         }
      }
   }
}
