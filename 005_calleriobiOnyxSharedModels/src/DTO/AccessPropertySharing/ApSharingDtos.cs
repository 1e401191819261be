using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing
{
    /// <summary>
    /// One shared access property: its id and its data, recoded for the receiving system.
    /// </summary>
    public class TranscodeEntryDto
    {
        public Guid ApId { get; set; }
        public string RawDict { get; set; }
    }

    /// <summary>
    /// Result of sharing access properties from the owning system to the current one.
    /// </summary>
    public class ApSharingUpdateRequestDto
    {
        public ApSharingResult Result { get; set; }
        public Guid OwningSystem { get; set; }
        public Guid CurrentSystem { get; set; }
        public List<TranscodeEntryDto> Entries { get; set; } = new List<TranscodeEntryDto>();
    }
}
