/*
 * Pairs a key set with a Guid and tests whether any entry's key equals a given string under exact
 * ordinal comparison, so case and culture never affect the match.
 */
using System;

namespace callerio.biOnyx.Mobile.Core.Security.SystemKey;

public class SysKeyAndGuid
{
    public SysKeyAndGuid(
        SysKey sysKey,
        Guid guid)
    {
        this.SysKey = sysKey;
        Guid = guid;
    }

    public SysKey SysKey { get; }

    public Guid Guid { get; }

    public bool SysKeyContainsKey(string key)
    {
        return this.SysKey.Keys.Exists(x => x.Key.Equals(key, StringComparison.Ordinal));
    }
}
