/*
 * Declares a user with a role, up to two mobile clients and optional recovery and invitation token
 * references; a new user starts deactivated with no clients.
 */
namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using callerio.biOnyx.Mobile.Core.LocalMode.Datamodel.Base.Attributes;
    using callerio.biOnyx.Shared.Models.DTO.User;

    public sealed class User : callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Base.EntityModel<Guid>
    {
        /// <summary>
        /// Rejects the UserRole member whose numeric value is zero.
        /// </summary>
        [NotDefaultValue(typeof(UserRole))]
        public UserRole Role { get; set; }

        /// <summary>
        /// The positional argument is the maximum and the minimum stays 0, so 0–2 clients pass.
        /// </summary>
        [Required]
        [CollectionCount(2)]
        public ISet<MobileClient> MobileClients { get; set; }

        public TokenReference RecoveryToken { get; set; }

        public TokenReference InvitationToken { get; set; }

        public User(Guid id)
            : base(id)
        {
            this.Role = UserRole.Deactivated;
            this.MobileClients = new HashSet<MobileClient>();
            this.RecoveryToken = null;
            this.InvitationToken = null;
        }
    }
}
