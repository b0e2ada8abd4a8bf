/*
 * Numbered user service item. The number fixes both variable names: 3 gives
 * X_UserService_Request[3] and X_UserService_UsRequest[3].
 */
namespace BelneVel.WopCore.SmartHmi.UserService
{
    public class UserServiceItemModel : TrajectoryServiceItem
    {
        private string callExpression;
        private string callBy;

        public UserServiceItemModel(UserServiceViewModel userServiceModel, int numService) : base(userServiceModel) {
            this.NumService = numService;
            this.callExpression = string.Format("X_UserService_Request[{0}]", NumService);
            this.callBy = string.Format("X_UserService_UsRequest[{0}]", NumService);
        }

        public int NumService { get; }

        public override string CallExpression => this.callExpression;

        public override string CallBy => this.callBy;

        public override bool IsSystem => false;

        public override bool CanAffectTrajectory => true;

        public override bool HasEditableExpression => true;

        /// <summary>
        /// Callable only while the expression contains this item's CallBy name, ignoring case.
        /// </summary>
        public override bool HasCallableVariable => this.Expression.ToLower().Contains(this.callBy.ToLower());

        protected override void OnExpressionChanged()
        {
            base.OnExpressionChanged();
            // Re-notifies HasCallableVariable because it is derived from Expression.
            this.FirePropertyChanged("HasCallableVariable");
        }

        public bool IsEnabled { get; set; }
    }
}
