/*
 * Declares a user with a display name, an optional note, a role, token references and up to 20
 * mobile clients. Its display and description attributes carry Translations member names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Base;
using callerio.biOnyx.Mobile.Core.LocalMode.Datamodel.Base.Attributes;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
	public sealed class User : EntityModel<Guid>
	{
		/// <summary>
		/// nameof passes the Translations member names as plain strings, not the translated text.
		/// </summary>
		[DisplayName(nameof(Translations.Name))]
		[Description(nameof(Translations.RequiredFullName))]
		[Required]
		[StringLength(maximumLength: 254, MinimumLength = 2)]
		public string Name { get; set; }

		/// <summary>
		/// There is no minimum length, so the empty default passes; at most 256 characters are
		/// allowed.
		/// </summary>
		[DisplayName(nameof(Translations.AdditionalInfo))]
		[Description(nameof(Translations.AdditionalInfo))]
		[StringLength(maximumLength: 256)]
		public string AdditionalInfo { get; set; }

		/// <summary>
		/// The constructor leaves Role at default(UserRole), which passes here only if zero is a
		/// declared member.
		/// </summary>
		[MustBeDefined(typeof(UserRole))]
		public UserRole Role { get; set; }

		/// <summary>
		/// Both token references start null.
		/// </summary>
		public TokenReference RecoveryToken { get; set; }
		public TokenReference InvitationToken { get; set; }

		/// <summary>
		/// The minimum of 0 is stated explicitly, and at most 20 clients are allowed.
		/// </summary>
		[Required]
		[CollectionCount(20, MinimumCount = 0)]
		public ISet<MobileClient> MobileClients { get; set; }

		public User(Guid id) : base(id)
		{
			this.Name = string.Empty;
			this.AdditionalInfo = string.Empty;
			this.MobileClients = new HashSet<MobileClient>();
		}
	}
}
