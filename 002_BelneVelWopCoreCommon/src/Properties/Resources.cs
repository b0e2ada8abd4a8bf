namespace BelneVel.WopCore.Common.Properties
{
    /// <summary>
    /// Pictures of the assembly, read from its embedded resources.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// The default template picture (a blank placeholder).
        /// </summary>
        internal static System.Drawing.Bitmap defaultTraj =>
            new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("BelneVel.WopCore.Common.Properties.defaultTraj.png"));
    }
}
