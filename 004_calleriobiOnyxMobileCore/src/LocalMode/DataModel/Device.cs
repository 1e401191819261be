/*
 * Describes a hardware device in a local-mode system, keyed by a string id. Attributes check its
 * type, relay count and firmware API version.
 */
namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
    using System.ComponentModel.DataAnnotations;
    using callerio.biOnyx.Mobile.Core.LocalMode.Datamodel.Base.Attributes;
    using callerio.biOnyx.Shared.Device;

    public sealed class Device : callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Base.EntityModel<string>
    {
        /// <summary>
        /// Name is not Required, but StringLength still rejects the empty string the constructor
        /// assigns, so a valid device needs a name of 2–50 characters.
        /// </summary>
        [StringLength(maximumLength: 50, MinimumLength = 2)]
        public string Name { get; set; }

        [Required]
        [MustBeDefined(typeof(DeviceTypeEnum))]
        public DeviceTypeEnum DeviceType { get; set; }

        /// <summary>
        /// The range is inclusive, so anywhere from 0 to 18 relays is accepted.
        /// </summary>
        [Required]
        [Range(minimum: 0, maximum: 18)]
        public int NumOfRelays { get; set; }

        [Required]
        public int FirmwareAppApiVersion { get; set; }
        
        public callerio.biOnyx.Shared.Models.Device.DeviceVariant DeviceVariant { get; set; }

        public Device(string id)
            : base(id)
        {
            this.Name = string.Empty;
        }
    }
}
