/*
 * Compares SystemKeyHashesDto values by SystemId and by hash contents, ignoring set order. Equals
 * and GetHashCode both copy the hashes into a sorted array, so objects that compare equal also
 * hash alike. Both methods treat a null Hashes as an empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Shared.Models.DTO.System;

public class SystemKeyHashesDtoEqualityComparer : IEqualityComparer<SystemKeyHashesDto>
{
    public bool Equals(SystemKeyHashesDto? x, SystemKeyHashesDto? y)
    {
        // Two nulls count as equal, while exactly one null counts as unequal.
        if (x == null && y == null)
        {
            return true;
        }

        if (x == null || y == null)
        {
            return false;
        }
            
        string[] xHashes = x.Hashes == null ? Array.Empty<string>() : x.Hashes.ToArray();
        // Sorting makes the element-by-element loop independent of the HashSet's enumeration
        // order.
        Array.Sort<string>(xHashes);
            
        string[] yHashes = y.Hashes == null ? Array.Empty<string>() : y.Hashes.ToArray();
        Array.Sort<string>(yHashes);

        if (x.SystemId != y.SystemId ||
            xHashes.Length != yHashes.Length)
        {
            return false;
        }

        for (var i = 0; i < xHashes.Length; i++)
        {
            if (xHashes[i] != yHashes[i])
            {
                return false;
            }
        }

        return true;
    }

    public int GetHashCode(SystemKeyHashesDto obj)
    {
        // Sorting here matches Equals, but it does not change the summed result.
        string[] toOrder = obj.Hashes == null ? Array.Empty<string>() : obj.Hashes.ToArray();
        Array.Sort<string>(toOrder);

        // Summing per-string hashes does not depend on order, matching Equals; the sum wraps on
        // overflow without throwing.
        var hashedHashes = toOrder.Aggregate(0, (acc, h) => unchecked(acc + h.GetHashCode()));
        return HashCode.Combine(hashedHashes, obj.SystemId.GetHashCode());
    }
}
