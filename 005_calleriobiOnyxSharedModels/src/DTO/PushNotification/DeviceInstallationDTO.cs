/*
 * Carries a device's push registration (installation id, platform, channel, templates and owning
 * user) and checks it with FluentValidation, handing each template to
 * NotificationTemplateDTOValidator.
 */
using FluentValidation;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    [ExcludeFromCodeCoverage]
    public class DeviceInstallationDTO
    {
        public string InstallationId { get; set; }
        public string Platform { get; set; }
        public string PushChannel { get; set; }
        public List<NotificationTemplateDTO> Templates { get; set; }
        public Guid UserObjectId { get; set; }
    }

    public class DeviceInstallationDTOValidator : AbstractValidator<DeviceInstallationDTO>
    {
        public DeviceInstallationDTOValidator()
        {
            // Within each rule, checks stop at the first failure.
            CascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.InstallationId).NotEmpty();
            RuleFor(dto => dto.Platform).NotEmpty();
            RuleFor(dto => dto.PushChannel).NotEmpty();
            RuleFor(dto => dto.Templates).NotNull();
            // Every template in the list is validated on its own, and an empty list passes.
            RuleForEach(dto => dto.Templates).SetValidator(new NotificationTemplateDTOValidator());
            // NotEmpty rejects Guid.Empty.
            RuleFor(dto => dto.UserObjectId).NotNull().NotEmpty();
        }
    }
}
