/*
 * A location is a numeric id, an optional owning system and an optional name. Equality and hashing
 * use all three values, so equal locations work as set members or dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

#nullable enable

namespace callerio.biOnyx.Shared.Models.DTO.Location
{
    [Serializable]
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class LocationDTO
    {
        public int Id { get; set; }
        public Guid? SystemId { get; set; }
        public string? Name { get; set; }

        /// <summary>
        /// String == compares names ordinally and is case-sensitive. Two null SystemIds count as
        /// equal, and so do two null Names.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is LocationDTO other &&
                Id == other.Id &&
                EqualityComparer<Guid?>.Default.Equals(SystemId, other.SystemId) &&
                Name == other.Name;
        }

        /// <summary>
        /// This combines the same three fields that Equals compares, so equal objects give equal
        /// hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Id, SystemId, Name);
        }

        public override string ToString()
        {
            return $"{{{nameof(Id)}={Id}, {nameof(SystemId)}={SystemId}, {nameof(Name)}={Name}}}";
        }
    }
}
