/*
 * FluentValidation rules requiring a DataEncryptedDTO's key hash, salt, creation time and device
 * id to be present.
 */
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.Encrypter
{
    public class DataEncryptedDTOValidator : AbstractValidator<DataEncryptedDTO>
    {
        public DataEncryptedDTOValidator()
        {
            // NotEmpty fails on null, blank strings or a type's default value.
            RuleFor(dto => dto.KeyHash)
                .NotEmpty();
            RuleFor(dto => dto.KdfSalt)
                .NotEmpty();
            RuleFor(dto => dto.CreationTime)
				.NotEmpty();
            RuleFor(dto => dto.DeviceId)
                .NotEmpty();
        }
    }
}
