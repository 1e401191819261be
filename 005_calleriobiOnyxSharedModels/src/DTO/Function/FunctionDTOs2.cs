using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.Relay;

namespace callerio.biOnyx.Shared.Models.DTO.Function
{
    /// <summary>
    /// A function in short: the relay operation it triggers on a device.
    /// </summary>
    [TypewriterEnabled]
    public class FunctionDetailsShortDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public FunctionTypeEnum Type { get; set; }
        public string DeviceId { get; set; }
        public int RelayNumber { get; set; }
        public RelayOperationEnum RelayOperation { get; set; }

        /// <summary>
        /// The action id the device knows the relay operation by.
        /// </summary>
        public ushort ActionId { get; set; }
    }

    [TypewriterEnabled]
    public class FunctionNameExistsResponseDTO
    {
        public bool Exists { get; set; }
    }

    /// <summary>
    /// The access properties assigned to a function at an access point.
    /// </summary>
    [TypewriterEnabled]
    public class FunctionAccessPropertiesAssignmentDTO
    {
        public int FunctionId { get; set; }
        public int AccessPointId { get; set; }
        public List<Guid> AccessPropertyIds { get; set; } = new List<Guid>();
    }

    /// <summary>
    /// The functions assigned to access properties at an access point.
    /// </summary>
    [TypewriterEnabled]
    public class FunctionApAccessPropertyAssignmentDto
    {
        public int AccessPointId { get; set; }
        public int[] FunctionIds { get; set; } = Array.Empty<int>();
        public List<Guid> AccessPropertyIds { get; set; } = new List<Guid>();
    }

    /// <summary>
    /// Compares lists of assignments by content, in any order.
    /// </summary>
    public class FunctionApAccessPropertyAssignmentDtoIEnumerableEqualityComparer : IEqualityComparer<IEnumerable<FunctionApAccessPropertyAssignmentDto>>
    {
        public bool Equals(IEnumerable<FunctionApAccessPropertyAssignmentDto> x, IEnumerable<FunctionApAccessPropertyAssignmentDto> y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            var left = x.Select(Key).OrderBy(k => k, StringComparer.Ordinal).ToList();
            var right = y.Select(Key).OrderBy(k => k, StringComparer.Ordinal).ToList();
            return left.SequenceEqual(right, StringComparer.Ordinal);
        }

        public int GetHashCode(IEnumerable<FunctionApAccessPropertyAssignmentDto> obj)
        {
            if (obj == null)
            {
                return 0;
            }

            return obj.Select(Key).OrderBy(k => k, StringComparer.Ordinal).Aggregate(17, (hash, key) => unchecked(hash * 31 + StringComparer.Ordinal.GetHashCode(key)));
        }

        private static string Key(FunctionApAccessPropertyAssignmentDto dto)
        {
            if (dto == null)
            {
                return string.Empty;
            }

            var functions = string.Join(",", (dto.FunctionIds ?? Array.Empty<int>()).OrderBy(i => i));
            var properties = string.Join(",", (dto.AccessPropertyIds ?? new List<Guid>()).OrderBy(g => g));
            return $"{dto.AccessPointId}|{functions}|{properties}";
        }
    }
}
