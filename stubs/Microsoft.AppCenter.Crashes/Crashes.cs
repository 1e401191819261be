// Stands in for Microsoft.AppCenter.Crashes' Crashes (handled errors): once started through
// AppCenter.Start, each error is written to the standard error stream instead of being sent.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Crashes)))
            {
                return;
            }

            AppCenter.Write("Crashes", $"{exception?.GetType().Name}: {exception?.Message}" + AppCenter.Format(properties));
        }
    }
}
