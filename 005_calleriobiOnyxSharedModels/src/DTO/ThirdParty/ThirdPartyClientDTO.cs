/*
 * Carries a third-party client's identifier, its display name and an optional logo URI.
 */
using System;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty;

public class ThirdPartyClientDTO
{
    public Guid ClientId { get; set; }
    public string ClientName { get; set; } = null!;
    public string? LogoUri { get; set; }
}
