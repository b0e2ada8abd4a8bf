/*
 * Carries the settings for copying a production: the source production and whether its conditions
 * and trajectories come along. The default value has no source, in which case IsEmpty is true.
 */
namespace BelneVel.WopCore.Common.Production
{
    public struct OptionProductionCopy
    {
        public OptionProductionCopy(Production source, bool withConditions, bool withTrajectories)
        {
            ProductionSource = source;
            WithConditions = withConditions;
            WithTrajectories = withTrajectories;
        }

        public bool IsEmpty => ProductionSource == null;

        public Production ProductionSource { get; }

        public bool WithConditions { get; }

        public bool WithTrajectories { get; }
    }
}
