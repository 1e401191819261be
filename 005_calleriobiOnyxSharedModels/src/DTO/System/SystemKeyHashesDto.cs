/*
 * Holds a system identifier together with a set of Base64-encoded hashes, and checks that the pair
 * is well formed. A value is valid when the Guid is not empty and the set has exactly four
 * strings. Each string must be 44 characters long and must decode to 32 bytes. Create and
 * CreateHashCollection build values through these same checks and report failure as null or as an
 * empty set, never as an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.System;

public class SystemKeyHashesDto
{
    public const int DefaultHashCount = 4;
    /// <summary>
    /// 32 bytes make 10 full 3-byte groups plus 2 leftover bytes, so 11 groups of 4 characters give
    /// 44 characters, ending in one '=' pad.
    /// </summary>
    public const int DefaultEncodedHashLength = 44;
    public const int DefaultRawHashLength = 32;
        
    public Guid SystemId { get; set; }
    public HashSet<string>? Hashes { get; set; }

    public SystemKeyHashesDto()
    { }
        
    public bool IsValid()
    {
        return SystemId != Guid.Empty &&
               IsValidBase64EncodedHashCollection(Hashes);
    }
        
    #region ToString

    public override string ToString()
    {
        var hashesToString = Hashes == null ? "null" : CommonHelpers.ToString(Hashes.ToArray());
        return $"{{{nameof(SystemId)}={SystemId}, {nameof(Hashes)}={hashesToString}}}";
    }
        
    #endregion;

    #region static
    
    public static bool IsValidBase64EncodedHashCollection(HashSet<string>? hashes)
    {
        // A HashSet drops duplicates, so four equal inputs shrink to one entry and fail this count
        // check.
        if (hashes == null || hashes.Count != DefaultHashCount)
        {
            return false;
        }

        foreach (var hash in hashes)
        {
            if (!IsValidHashValue(hash))
            {
                return false;
            }
        }

        return true;
    }

    public static HashSet<string> CreateHashCollection(string h1, string h2, string h3, string h4)
    {
        try
        {
            var hashes = new HashSet<string> { h1, h2, h3, h4 };

            if (!IsValidBase64EncodedHashCollection(hashes))
            {
                // An empty set, not null, signals failure; its count of zero fails any later
                // validity check.
                return new HashSet<string>();
            }

            return hashes;
        }
        catch (Exception ex)
        {
            return new HashSet<string>();
        }
    }

    public static SystemKeyHashesDto? Create(Guid systemId, string h1, string h2, string h3, string h4)
    {
        if (systemId == Guid.Empty ||
            !IsValidHashValue(h1) ||
            !IsValidHashValue(h2) ||
            !IsValidHashValue(h3) ||
            !IsValidHashValue(h2)
            )
        {
            return null;
        }

        try
        {
            // A rejected collection comes back empty, so dto.IsValid() fails and the method falls
            // through to return null.
            var hashes = CreateHashCollection(h1, h2, h3, h4);
            var dto = new SystemKeyHashesDto { SystemId = systemId, Hashes = hashes };

            if (dto.IsValid())
            {
                return dto;
            }
        }
        catch (Exception ex)
        {
            return null;
        }

        return null;
    }

    public static bool IsValidHashValue(string h)
    {
        // Checking the length first skips decoding obviously wrong input; the byte check is still
        // needed, because 44 characters ending in "==" decode to only 31 bytes.
        if (string.IsNullOrEmpty(h) || h.Length != DefaultEncodedHashLength)
        {
            return false;
        }

        try
        {
            // Characters outside the Base64 alphabet make this throw FormatException, which the
            // catch turns into false.
            var raw = Convert.FromBase64String(h);

            if (raw != null && raw.Length == SystemKeyHashesDto.DefaultRawHashLength)
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            return false;
        }

        return false;
    }
    
    #endregion
}
