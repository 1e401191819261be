/*
 * Refers to a token by TokenId and holds a set of IssueScope values, both checked by data
 * annotations. TokenId is required and must be 1 to 128 characters long. NewScopes carries a
 * CollectionCount attribute with a minimum count of 1.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;
using callerio.biOnyx.Mobile.Core.LocalMode.Datamodel.Base.Attributes;

namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
	public sealed class TokenReference : IValidatableObject
	{
		[Required]
		[StringLength(maximumLength: 128, MinimumLength = 1)]
		public string TokenId { get; set; }

		[CollectionCount(maximumCount: int.MaxValue, MinimumCount = 1)]
		public ISet<IssueScope> NewScopes { get; set; }

		/// <summary>
		/// NewScopes is not set here and stays null until it is assigned.
		/// </summary>
		public TokenReference(string tokenId)
		{
			this.TokenId = tokenId;
		}

		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			return Enumerable.Empty<ValidationResult>();
		}
	}
}
