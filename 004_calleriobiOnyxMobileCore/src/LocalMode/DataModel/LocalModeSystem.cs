/*
 * Aggregate root of a local-mode installation, holding its users, access properties, optional
 * access point, devices and functions, each set bounded by a count attribute. Validate adds
 * cross-entity rules that tie user roles, mobile client tokens and smartphone access properties
 * together. TokenManager loads this whole model, edits users inside it and saves it back.
 */
namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using callerio.biOnyx.Mobile.Core.LocalMode.Datamodel.Base.Attributes;
    using callerio.biOnyx.Shared.Models.DTO.User;

    public sealed class LocalModeSystem : callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Base.EntityModel<Guid>, IValidatableObject
    {
        /// <summary>
        /// The current schema version; its value fits the pattern and the 5-character minimum on
        /// SchemaVersion.
        /// </summary>
        public static string LatestSchemaVersion => "0.0.4";

        /// <summary>
        /// The version has three dot-separated parts, each a single digit or a run of digits 1–9
        /// followed by one final digit. So '0.0.4' and '1.12.3' match, while '01.0.0' does not.
        /// </summary>
        [Required]
        [StringLength(maximumLength: 32, MinimumLength = 5)]
        [RegularExpression(@"^([1-9]*[0-9])\.([1-9]*[0-9])\.([1-9]*[0-9])$")]
        public string SchemaVersion { get; set; }

        [Required]
        [CollectionCount(maximumCount: 20)]
        public ISet<User> Users { get; set; }

        /// <summary>
        /// Unlike the other sets this one has no Required attribute, so only its count of at most
        /// 80 is bounded.
        /// </summary>
        [CollectionCount(maximumCount: 80)]
        public ISet<AccessProperty> AccessProperties { get; set; }

        /// <summary>
        /// Holds at most one access point and may be null.
        /// </summary>
        public AccessPoint AccessPoint { get; set; }

        [Required]
        [CollectionCount(maximumCount: 2)]
        public ISet<Device> Devices { get; set; }

        [Required]
        [CollectionCount(maximumCount: 18)]
        public ISet<Function> Functions { get; set; }

        public LocalModeSystem(Guid id)
            : base(id)
        {
            // Starts empty, which fails Required and the length rules until a version is assigned.
            this.SchemaVersion = string.Empty;
            this.Users = new HashSet<User>();
            this.Devices = new HashSet<Device>();
            this.Functions = new HashSet<Function>();
            this.AccessProperties = new HashSet<AccessProperty>();
        }

        public override IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> Validate(ValidationContext validationContext)
        {
            // Results from the base entity come first, followed by the rules below, each yielding
            // at most one message.
            foreach (var baseValidationResult in base.Validate(validationContext))
            {
                yield return baseValidationResult;
            }

            if (this.Users.Any(x => x.Role == UserRole.SystemAdmin))
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("No system administrator may exist per local mode system.");
            }

            // This checks for at least one administrator, so several administrators still pass.
            if (!this.Users.Any(x => x.Role == UserRole.Administrator))
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("One administrator must exist per local mode system.");
            }

            // Any administrator whose MobileClients set is empty produces this error.
            if (this.Users.Any(x => x.Role == UserRole.Administrator && !x.MobileClients.Any()))
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Every administrator needs a mobileclient in a local mode system. Forgotten to reset role after removing client?");
            }

            // Every user with at least one client holding an access token needs a Smartphone
            // access property carrying that user's id. If none exists, this error is yielded; if
            // two exist, SingleOrDefault throws InvalidOperationException during enumeration.
            if (this.Users.Any(x => x.MobileClients.Any(m => m.AccessToken != null) && this.AccessProperties.SingleOrDefault(ap => ap.UserId == x.Id && ap.Type == Shared.Models.DTO.AccessProperty.AccessPropertyTypeEnum.Smartphone) == null))
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Every user with a mobile client with a smartphone must have a according accessproperty of type smartphone.");
            }
        }
    }
}
