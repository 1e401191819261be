/*
 * Describes the access point of a local-mode system: an int id from the base entity, a name and a
 * type, each constrained by DataAnnotations attributes.
 */
namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
    using System.ComponentModel.DataAnnotations;
    using callerio.biOnyx.Mobile.Core.LocalMode.Datamodel.Base.Attributes;
    using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
    using ValidationResult = System.ComponentModel.DataAnnotations.ValidationResult;

    public sealed class AccessPoint : callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Base.EntityModel<int>
    {
        [Required]
        [StringLength(maximumLength: 50, MinimumLength = 2)]
        public string Name { get; set; }

        [Required]
        [MustBeDefined(typeof(AccessPointTypeEnum))]
        public AccessPointTypeEnum AccessPointType { get; set; }

        public AccessPoint(int id)
            : base(id)
        {
            // An empty name fails both Required and the 2–50 length rule, so callers must assign
            // Name before the entity validates.
            this.Name = string.Empty;
        }
    }
}
