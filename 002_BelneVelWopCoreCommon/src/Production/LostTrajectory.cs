namespace BelneVel.WopCore.Common.Production
{
    /// <summary>
    /// Representation specifique d'une trajectoire manquante
    /// </summary>
    public class LostTrajectory : TrajectoryBase
    {
        /// <summary>
        /// Creates an instance of <see cref="LostTrajectory"/>.
        /// </summary>
        /// <param name="name">Name</param>
        public LostTrajectory(string name)
            : base(null)
        {
            // The base receives null and the name is assigned afterwards, so this trajectory is
            // identified by name alone.
            Name = name;
        }

        /// <summary>
        /// Path to call this trajectory in KRL module
        /// </summary>
        public override string KrcModulPath
        {
            get
            {
                // A missing trajectory has no module path to call, so callers must expect null
                // here.
                return null;
            }
        }
    }
}
