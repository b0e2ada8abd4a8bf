/*
 * Abstract base for service items shown against trajectories. Subclasses supply the CallBy
 * variable name and flags. The base reads and toggles that boolean KRL variable on the controller
 * through Call and Refresh and keeps the last known value in IsUsCalled. It also holds the
 * expression, its evaluation state and the linked trajectory, each with change notification. Items
 * sort with user items before system items: user items by number, system items by trajectory name.
 */
using System;
using System.Windows.Input;
using BelneVel.CoreUtil.Windows;
using BelneVel.WopCore.Common.Utils;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.WopCore.Common.Production;

namespace BelneVel.WopCore.SmartHmi.UserService
{
    /// <summary>
    /// Base class for SystemServiceItemModel and UserServiceItemModel
    /// </summary>
    public abstract class TrajectoryServiceItem : NotifyPropertyChanged, IComparable
    {
        private string expression;
        private Trajectory trajectory;
        private RelayCommand commandCall;
        /// <summary>
        /// Last known value of the CallBy variable. Call assigns the field directly, while Refresh
        /// goes through the property.
        /// </summary>
        private bool isUsCalled = false;
        private ExpressionState statusEquation;

        public TrajectoryServiceItem(UserServiceViewModel userServiceModel)
        {
            this.UserServiceModel = userServiceModel;
        }

        protected UserServiceViewModel UserServiceModel
        {
            get;
        }

        public string Expression
        {
            get
            {
                return expression;
            }
            set
            {
                if (this.expression != value)
                {
                    // After notifying, OnExpressionChanged lets subclasses update state that
                    // depends on the expression.
                    this.expression = value;
                    FirePropertyChanged("Expression");
                    OnExpressionChanged();
                }
            }
        }

        public Trajectory Trajectory
        {
            get
            {
                return trajectory;
            }
            set
            {
                // Reference comparison, so assigning a different but equal instance still
                // notifies.
                if (!object.ReferenceEquals(this.trajectory, value))
                {
                    this.trajectory = value;
                    FirePropertyChanged("Trajectory");
                }
            }
        }

        public ICommand CommandCall
        {
            get
            {
                if (null == commandCall)
                {
                    // Created on first read; CanCall decides whether the command is enabled.
                    commandCall = new RelayCommand(
                        (p) => Call(),
                        (p) => CanCall());
                }
                return commandCall;
            }
        }

        public virtual bool CanCall()
        {
            return HasCallableVariable;
        }

        /// <summary>
        /// Reads the controller's current request flag and writes back its negation. IsUsCalled
        /// is toggled before the write, so it stays toggled even if the write fails. On any failure
        /// the exception is traced and the field keeps whatever was last assigned.
        /// </summary>
        public virtual void Call()
        {
            try
            {
                // current state
                isUsCalled = UserServiceModel.LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>(string.Empty, CallBy);

                // toggle state
                UserServiceModel?.LegacyKRCInterface.Robot.KRLVariables.SetVar(
                    string.Empty,
                    CallBy,
                    isUsCalled = !isUsCalled);
            }
            catch (Exception ex)
            {
                UserServiceModel.trace.WriteException(ex, true, $"[CallBy] read/Write Variable of CallBy: '{CallBy}'");
            }
            finally
            {
                // The notification is raised after every attempt, successful or not, so bindings
                // always re-read the flag.
                FirePropertyChanged("IsUsCalled");
            }
        }

        public bool IsUsCalled
        {
            get
            {
                return isUsCalled;
            }
            protected set
            {
                // Notifies only on a real change.
                if (isUsCalled != value)
                {
                    isUsCalled = value;
                    FirePropertyChanged("IsUsCalled");
                }
            }
        }

        public ExpressionState StatusEquation
        {
            get { return this.statusEquation; }
            set {
                if (this.statusEquation != value)
                {
                    this.statusEquation = value;
                    this.FirePropertyChanged("StatusEquation");
                }
            }
        }

        public abstract string CallExpression { get; }

        public abstract string CallBy { get; }

        /// <summary>
        /// By default an item is callable whenever it has a CallBy name.
        /// </summary>
        public virtual bool HasCallableVariable => !string.IsNullOrEmpty(this.CallBy);

        public abstract bool IsSystem { get; }

        public abstract bool CanAffectTrajectory { get; }

        public abstract bool HasEditableExpression { get; }

        /// <summary>
        /// Empty hook, called after each change to Expression.
        /// </summary>
        protected virtual void OnExpressionChanged() { }

        /// <summary>
        /// Reads the controller variable into IsUsCalled. It is skipped when there is no CallBy
        /// name, and on failure the exception is traced and the previous value kept.
        /// </summary>
        public void Refresh()
        {
            try
            {
                if (!string.IsNullOrEmpty(CallBy))
                {
                    this.IsUsCalled = UserServiceModel.LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>(string.Empty, CallBy);
                }
            }
            catch (Exception ex)
            {
                UserServiceModel.trace.WriteException(ex, true, $"[Initialize] read Variable of CallBy: '{CallBy}'");
            }
        }

        #region IComparable

        int IComparable.CompareTo(object x)
        {
            return this.Compare(this, x);
        }

        /// <summary>
        /// Order: null first, then user items, then system items. Any other combination compares
        /// equal. For example, user 3, system "B", user 1, system "a" sort as user 1, user 3,
        /// system "a", system "B".
        /// </summary>
        protected virtual int Compare(object x, object y)
        {
            if (null == x && null == y)
                return 0;
            else if (null == x && null != y)
                return -1;
            else if (null != x && null == y)
                return 1;
            else if (x is SystemServiceItemModel && y is UserServiceItemModel)
                return 1;
            else if (y is SystemServiceItemModel && x is UserServiceItemModel)
                return -1;
            else if (x is UserServiceItemModel && y is UserServiceItemModel)
                return this.Compare(x as UserServiceItemModel, y as UserServiceItemModel);

            else if (x is SystemServiceItemModel && y is SystemServiceItemModel)
                return this.Compare(x as SystemServiceItemModel, y as SystemServiceItemModel);

            else
                return 0;
        }

        /// <summary>
        /// Items without a trajectory sort before those with one. Names compare with the invariant
        /// culture, ignoring case.
        /// </summary>
        private int Compare(SystemServiceItemModel systemService1, SystemServiceItemModel systemService2)
        {
            if (systemService1.trajectory != null && systemService2.trajectory != null)
                return StringComparer.InvariantCultureIgnoreCase.Compare(systemService1.trajectory.Name, systemService2.trajectory.Name);
            else if (systemService1.trajectory != null && systemService2.trajectory == null)
                return 1;
            else if (systemService1.trajectory == null && systemService2.trajectory != null)
                return -1;
            else
                return 0;
        }

        /// <summary>
        /// Ascending by NumService.
        /// </summary>
        private int Compare(UserServiceItemModel userService1, UserServiceItemModel userService2)
        {
            if (userService1.NumService > userService2.NumService)
                return 1;
            else if (userService1.NumService < userService2.NumService)
                return -1;
            else
                return 0;
        }
        #endregion
    }
}
