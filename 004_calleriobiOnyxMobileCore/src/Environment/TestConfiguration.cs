/*
 * Holds per-environment feature switches plus a trace-file flag paired with a DateTime.
 * EnvironmentSettings carries it and registers it in the container like the other sections.
 */
using System;

namespace callerio.biOnyx.Mobile.Core.Environment
{
    public class TestConfiguration
    {
        public bool EnableTraceFile { get; set; }
        public DateTime EnableTraceFileUntil { get; set; }
        public bool EnableSmartHomeExtensions { get; set; }
        public bool EnableFastFingerAssignment { get; set; }
        public bool ShowFutureCosts { get; set; }
        public bool XLineBaseOnboardingAllowed { get; set; }
        public bool ShowAddAllAccessProperties { get; set; }
        public bool XSLineLocalmodeOnboardingAllowed { get; set; }
        public bool EnableEmergencyUpdate { get; set; }
    }
}
