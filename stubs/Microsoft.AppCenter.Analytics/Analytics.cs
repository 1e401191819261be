// Stands in for Microsoft.AppCenter.Analytics' Analytics (custom events): once started through
// AppCenter.Start, each event is written to the standard error stream instead of being sent.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Analytics)))
            {
                return;
            }

            AppCenter.Write("Analytics", name + AppCenter.Format(properties));
        }
    }
}
