/*
 * Declares FluentValidation rules checking that a QueryMsgCommandDTO carries command data and a
 * channel.
 */
using callerio.biOnyx.Shared.Models.IoT.Messages;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public class QueryMsgCommandDTOValidator : AbstractValidator<QueryMsgCommandDTO>
    {
        public QueryMsgCommandDTOValidator()
        {
            // NotEmpty also rejects whitespace-only strings and values equal to their type's
            // default.
            RuleFor(dto => dto.CommandData).NotEmpty();
            RuleFor(dto => dto.Channel).NotEmpty();
            RuleFor(dto => dto.Timeout >= 0);
        }
    }
}
