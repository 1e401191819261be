/*
 * Holds a single TimeSpan setting that EnvironmentSettings carries and registers.
 */
using System;

namespace callerio.biOnyx.Mobile.Core.Environment
{
    public class AlexaConfiguration
    {
        public TimeSpan ApiAccessTimeSpan { get; set; }
    }
}
