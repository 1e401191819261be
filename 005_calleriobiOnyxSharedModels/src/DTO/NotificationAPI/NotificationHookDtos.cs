/*
 * Defines the shapes of a notification hook, with a FluentValidation validator for each. A summary
 * holds the hook's identity and naming. One subtype adds the definition as an encoded string, and
 * another adds it as an object with URL, security level, pinned certificate, timeout, headers,
 * authentication and endpoints. The validators mirror the data-annotation attributes and chain
 * downward: the hook validator includes the summary rules and passes the definition to its own
 * validator, which then checks the authentication and each endpoint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.RuleSets;
using Newtonsoft.Json;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.NotificationAPI
{
	/// <summary>
	/// A summary for notification hooks.
	/// </summary>
	[Serializable]
	[TypewriterEnabled]
	[ExcludeFromCodeCoverage]
	public class NotificationHookSummaryDto
	{
		/// <summary>
		/// Only defined for existing hooks. id of this notification hook
		/// </summary>
// ReSharper disable once StringLiteralTypo
		[DataMember(Name = "notificationApiId")]
		public Guid? NotificationHookId { get; set; }

		/// <summary>
		/// IntegrationName must be non-empty and at most 128 characters long. It must not start
		/// with a digit or whitespace, may hold only word, punctuation and space characters, and
		/// must end in a word or punctuation character, so "My hook" passes while "1hook" and "hook
		/// " fail.
		/// </summary>
		[Required]
		[RegularExpression(@"^(?![\d\s])[\w\p{P}\u0020]*[\w\p{P}]$")]
		[StringLength(128, MinimumLength = 0)]
		[DataMember(Name = "integrationName")]
		public string IntegrationName { get; set; }

		/// <summary>
		/// Name is optional, but when given it must match the same pattern, and that pattern needs
		/// at least one character even though the minimum length is zero.
		/// </summary>
		[RegularExpression(@"^(?![\d\s])[\w\p{P}\u0020]*[\w\p{P}]$")]
		[StringLength(128, MinimumLength = 0)]
		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "expiresAt")]
		public DateTimeOffset? ExpiresAt { get; set; }

		[DataMember(Name = "modificationState")]
		public string ModificationState { get; set; }

		[DataMember(Name = "thirdPartyClientId")]
		public Guid? ThirdPartyClientId { get; set; }
	}

	public class NotificationHookSummaryDtoValidator : FluentValidation.AbstractValidator<NotificationHookSummaryDto>
	{
		public NotificationHookSummaryDtoValidator()

		{
			RuleFor(dto => dto.NotificationHookId);

			RuleFor(dto => dto.IntegrationName).NotEmpty().MinimumLength(0).MaximumLength(128)
				.Matches(@"^(?![\d\s])[\w\p{P}\u0020]*[\w\p{P}]$");

			RuleFor(dto => dto.Name).MinimumLength(0).MaximumLength(128)
				.Matches(@"^(?![\d\s])[\w\p{P}\u0020]*[\w\p{P}]$");

			RuleFor(dto => dto.ExpiresAt);
			RuleFor(dto => dto.ThirdPartyClientId);
			RuleFor(dto => dto.ModificationState);
		}
	}

	[Serializable]
	[TypewriterEnabled]
	[ExcludeFromCodeCoverage]
	public class EncryptedNotificationHookDto : NotificationHookSummaryDto
	{
		/// <summary>
		/// Accepts Base64 letters, digits, '+', '/' and whitespace, followed by up to two trailing
		/// '=' characters; an empty string also matches.
		/// </summary>
		[RegularExpression(@"^[A-Za-z0-9+/\s]*(\u003D{0,2})$")]
		[DataMember(Name = "encryptedDefinition")]
		public string EncryptedDefinition { get; set; }
	}

	public class EncryptedNotificationHookDtoValidator : FluentValidation.AbstractValidator<EncryptedNotificationHookDto>
	{
		public EncryptedNotificationHookDtoValidator()
		{
			// Include applies every summary rule, so the encrypted form's identity and naming are
			// checked too.
			Include(new NotificationHookSummaryDtoValidator());
			RuleFor(dto => dto.EncryptedDefinition).Matches(@"^[A-Za-z0-9+/\s]*(\u003D{0,2})$");
		}
	}

	[Serializable]
	[TypewriterEnabled]
	[ExcludeFromCodeCoverage]
	public class NotificationHookDto : NotificationHookSummaryDto
	{
		[Required]
		[DataMember(Name = "definition")]
		public NotificationHookDefinitionDto Definition { get; set; }
	}

	public class NotificationHookDtoValidator : FluentValidation.AbstractValidator<NotificationHookDto>
	{
		public NotificationHookDtoValidator()
		{
			Include(new NotificationHookSummaryDtoValidator());
			// Definition must be present; its own validator then checks it, including its
			// authentication and endpoints.
			RuleFor(dto => dto.Definition).NotEmpty().SetValidator(new NotificationHookDefinitionDtoValidator());
		}
	}

	[Serializable]
	[TypewriterEnabled]
	[ExcludeFromCodeCoverage]
	public class NotificationHookDefinitionDto
	{
		[Required]
		[RegularExpression(@"^http(s?)://([:/?#[\]@!$&'()*+,;=A-Za-z0-9\-._~]|(%[0-9A-Fa-f]{2}))+$")]
		[StringLength(1024, MinimumLength = 8)]
		[DataMember(Name = "url")]
		public string Url { get; set; }

		[Required]
		[DataMember(Name = "securityLevel")]
		public CallSecurityLevel SecurityLevel { get; set; }

		/// <summary>
		/// PinnedCertificate, when set, must be a single PEM block: BEGIN/END CERTIFICATE markers
		/// around Base64 text and line breaks, optionally framed by line breaks, 50 to 8192
		/// characters long.
		/// </summary>
		[RegularExpression(
			"^[\u000A\u000D]*-{5}BEGIN CERTIFICATE-{5}[\u000A\u000Da-zA-Z0-9+/=]+-{5}END CERTIFICATE-{5}[\u000A\u000D]*$")]
		[StringLength(8192, MinimumLength = 50)]
		[DataMember(Name = "pinnedCertificate")]
		public string PinnedCertificate { get; set; }

		/// <summary>
		/// Timeout is optional; when given, it must lie between 0 and 60000 inclusive.
		/// </summary>
		[Range(0, 60000)]
		[DataMember(Name = "timeout")]
		public int? Timeout { get; set; }

		[DataMember(Name = "additionalHttpHeaders")]
		public Dictionary<string, string> AdditionalHttpHeaders { get; set; }

		[Required]
		[DataMember(Name = "authentication")]
		public AuthenticationMethodDTO Authentication { get; set; }

		/// <summary>
		/// EndPoints must be a list, though it may be empty.
		/// </summary>
		[Required]
		[DataMember(Name = "endPoints")]
		public IList<NotificationHookEndpointDto> EndPoints { get; set; }
	}

	public class NotificationHookDefinitionDtoValidator : FluentValidation.AbstractValidator<NotificationHookDefinitionDto>
	{
		public NotificationHookDefinitionDtoValidator()
		{
			RuleFor(dto => dto.Url).NotEmpty().MinimumLength(8).MaximumLength(1024).Matches(@"^http(s?)://([:/?#[\]@!$&'()*+,;=A-Za-z0-9\-._~]|(%[0-9A-Fa-f]{2}))+$");
			// NotEmpty rejects the enum's default value 0, so a level numbered 0 is refused even
			// if it is defined.
			RuleFor(dto => dto.SecurityLevel).NotEmpty().IsInEnum();
			RuleFor(dto => dto.PinnedCertificate).MinimumLength(50).MaximumLength(8192).Matches("^[\u000A\u000D]*-{5}BEGIN CERTIFICATE-{5}[\u000A\u000Da-zA-Z0-9+/=]+-{5}END CERTIFICATE-{5}[\u000A\u000D]*$");
			RuleFor(dto => dto.Timeout).GreaterThanOrEqualTo(0).LessThanOrEqualTo(60000);
			RuleFor(dto => dto.Authentication).NotEmpty().SetValidator(new AuthenticationMethodDTOValidator());
			// The list itself must exist, and each entry must be non-null and pass the endpoint
			// rules.
			RuleFor(dto => dto.EndPoints).NotNull();
			RuleForEach(dto => dto.EndPoints).NotNull().SetValidator(new NotificationHookEndpointDtoValidator());
		}
	}

	public static class NotificationHookDefinitionDtoExtensionMethods
	{
		/// <summary>
		/// Hashes the pinned certificate's public key through CryptUtils; a null instance passes
		/// null on instead of throwing in this method.
		/// </summary>
		public static string GetPinnedCertificateThumbprint(this NotificationHookDefinitionDto instance)
		{
			return CryptUtils.ComputeHash.GetPublicKeyHash(instance?.PinnedCertificate);
		}
	}

	[Serializable]
	[TypewriterEnabled]
	[ExcludeFromCodeCoverage]
	[DataContract]
	public class NotificationHookEndpointDto
	{
		[Required]
		[DataMember(Name = "inputType")]
		public InputType InputType { get; set; }

		[Required]
		[DataMember(Name = "method")]
		public HttpMethod Method { get; set; }

		/// <summary>
		/// Replacer is computed and always JsonReplacement. JsonProperty puts it into Json.NET
		/// output as "replacerMode", even though the class is a DataContract and this property has
		/// no DataMember.
		/// </summary>
		[JsonProperty("replacerMode")]
		public ReplacerMode Replacer => ReplacerMode.JsonReplacement;

		[Required]
		[DataMember(Name = "endpoint")]
		public string EndPoint { get; set; }

		[DataMember(Name = "body")]
		public BodyDTO Body { get; set; }
	}

	public class NotificationHookEndpointDtoValidator : FluentValidation.AbstractValidator<NotificationHookEndpointDto>
	{
		public NotificationHookEndpointDtoValidator()
		{
			RuleFor(dto => dto.Method).NotEmpty().IsInEnum();
			// EndPoint is limited only by length here; Body, when present, is checked by its own
			// validator.
			RuleFor(dto => dto.EndPoint).MaximumLength(1024);
			RuleFor(dto => dto.InputType).NotEmpty().IsInEnum();
			RuleFor(dto => dto.Body).SetValidator(new BodyDTOValidator());
			RuleFor(dto => dto.Replacer).NotEmpty().IsInEnum();
		}
	}
}
