/*
 * Describes a named function of a local-mode system that ties a relay id to a relay operation, a
 * function type and a duration, all bounded by attributes.
 */
namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
    using System.ComponentModel.DataAnnotations;
    using callerio.biOnyx.Mobile.Core.LocalMode.Datamodel.Base.Attributes;
    using callerio.biOnyx.Shared.Models.DTO.Function;
    using callerio.biOnyx.Shared.Models.DTO.Relay;

    public sealed class Function : callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Base.EntityModel<int>
    {
        [Required]
        [StringLength(maximumLength: 50, MinimumLength = 2)]
        public string Name { get; set; }

        /// <summary>
        /// Only the presence of a value is required; nothing here checks that RelayId matches a
        /// relay of any device.
        /// </summary>
        [Required]
        public int RelayId { get; set; }

        [Required]
        [MustBeDefined(typeof(FunctionTypeEnum))]
        public FunctionTypeEnum FunctionType { get; set; }

        [Required]
        [MustBeDefined(typeof(RelayOperationEnum))]
        public RelayOperationEnum RelayOperation { get; set; }

        /// <summary>
        /// Both ends of the range are inclusive, so 0 and 60000 are both accepted.
        /// </summary>
        [Required]
        [Range(minimum: 0, maximum: 60000)]
        public int Duration { get; set; }

        public Function(int id)
            : base(id)
        {
            // Name starts empty and must be set to 2–50 characters before the entity validates.
            this.Name = string.Empty;
        }
    }
}
