using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.Device;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.AccessPoint;

/// <summary>
/// Dto to add an existing device or device category to a given access point
/// </summary>
[ExcludeFromCodeCoverage]
[TypewriterEnabled]
public class AccessPointUpdateDevicesDTO
{
    /// <summary>
    /// Equals treats two DTOs as equal when the IDs match in the same order, so reordering the IDs
    /// makes them unequal.
    /// </summary>
    public IEnumerable<string> DeviceIds { get; set; } = null!;
    public DeviceCategoryEnum DeviceCategoryForAssignment { get; set; }

    public override bool Equals(object? obj) {
        return obj is AccessPointUpdateDevicesDTO dto &&
               DeviceIds.SequenceEqual(dto.DeviceIds) &&
               DeviceCategoryForAssignment == dto.DeviceCategoryForAssignment;
    }

    /// <summary>
    /// This combines the items of DeviceIds in order, so two DTOs that Equals treats as
    /// equal hash the same.
    /// </summary>
    public override int GetHashCode() {
        var hash = new HashCode();
        if (DeviceIds != null)
            foreach (var id in DeviceIds)
                hash.Add(id);
        hash.Add(DeviceCategoryForAssignment);
        return hash.ToHashCode();
    }
}

public class AccessPointUpdateDevicesDTOValidator : AbstractValidator<AccessPointUpdateDevicesDTO>
{
    public AccessPointUpdateDevicesDTOValidator() {
        // The null check on the list and the per-ID empty check are both reported; an empty list
        // passes because RuleForEach has nothing to visit.
        CascadeMode = CascadeMode.Continue;
        RuleFor(dto => dto.DeviceIds).NotNull();
        RuleForEach(dto => dto.DeviceIds).NotEmpty();
        RuleFor(dto => dto.DeviceCategoryForAssignment).IsInEnum();
    }
}
