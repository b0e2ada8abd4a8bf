/*
 * A Binding whose source is preset to Environment.Current, so XAML bindings that use it resolve
 * their path against that environment object.
 */
using System;
using Environment = BelneVel.Variables.SmartHmi.Data.Environment;
using System.Windows.Data;
using BelneVel.Variables.SmartHmi.Data;

namespace BelneVel.Variables.SmartHmi.Utils
{
    public class EnvironmentExtension : Binding
    {
        public EnvironmentExtension()
        {
            Initialize();
        }

        public EnvironmentExtension(string path) : base(path)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Environment.Current is read when the binding object is constructed, not when the
            // binding is evaluated.
            Source = Environment.Current;
        }
    }
}
