/*
 * Service item driven by a configuration: its call expression and CallBy name come from
 * Configurations and stay null until that is set. It is always a system item and cannot affect a
 * trajectory. Its expression is editable only if the configuration has a non-empty
 * UserPathExpression.
 */
namespace BelneVel.WopCore.SmartHmi.UserService
{
    public class SystemServiceItemModel : TrajectoryServiceItem
    {
        public SystemServiceItemModel(UserServiceViewModel userServiceModel) : base(userServiceModel) { }

        public TrajectoryServiceConfiguration Configurations { get; set; }

        public override string CallExpression => this.Configurations?.CallStateExpression;

        public override string CallBy => this.Configurations?.CallBy;

        public override bool IsSystem => true;

        public override bool CanAffectTrajectory => false;

        public override bool HasEditableExpression => !string.IsNullOrEmpty(this.Configurations?.UserPathExpression);
    }
}
