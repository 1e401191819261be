/*
 * Holds the new name and type for an access point, plus a validator that requires a non-empty name
 * and a defined type.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.DTO.Device;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.AccessPoint;

[ExcludeFromCodeCoverage]
public class UpdateAccessPointDTO
{
    /// <summary>
    ///  Empty constructor required for deserialization.
    /// </summary>
    public UpdateAccessPointDTO() { }

    public UpdateAccessPointDTO(string name, AccessPointTypeEnum type) {
        Name = name;
        Type = type;
    }

    /// <summary>
    /// null! only silences the nullable warning; an instance built with the empty constructor has a
    /// null Name until set, which NotEmpty rejects.
    /// </summary>
    public string  Name { get; set; } = null!;
    public AccessPointTypeEnum Type { get; set; }
}

public class UpdateAccessPointDTOValidator : AbstractValidator<UpdateAccessPointDTO>
{
    public UpdateAccessPointDTOValidator() {
        RuleFor(dto => dto.Name).NotEmpty();
        RuleFor(dto => dto.Type).IsInEnum();
    }
}
