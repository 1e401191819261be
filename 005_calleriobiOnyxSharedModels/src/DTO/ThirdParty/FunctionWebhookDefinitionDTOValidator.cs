/*
 * Checks a webhook definition field by field and hands the body, extra headers and authentication
 * to their own validators; it also offers a helper that hashes the pinned certificate's public
 * key.
 */
using callerio.biOnyx.Shared.CryptUtils;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    public static class FunctionWebhookDefinitionDTOExtensionMethods
    {
        /// <summary>
        /// A null instance passes a null certificate straight to the hash helper instead of
        /// throwing here.
        /// </summary>
        public static string GetPinnedCertificateThumbprint(this FunctionWebhookDefinitionDTO instance)
            => ComputeHash.GetPublicKeyHash(instance?.PinnedCertificate);
    }


    public class FunctionWebhookDefinitionDTOValidator : AbstractValidator<FunctionWebhookDefinitionDTO>
    {
        private const int UrlMin = 8;
        private const int UrlMax = 1024;

        // Allow for percent-encoded characters
        private const string UrlPattern =
            "^http(s?)://([:/?#[\\]@!$\\u0026\\u0027()*+,;\\u003DA-Za-z0-9\\-._~]|(%[0-9A-Fa-f]{2}))+$";

        private const int PinnedCertificateMin = 50;
        private const int PinnedCertificateMax = 8192;
        // Conceptually restricted to PEM-encoded certificates
        private const string PinnedCertificatePattern =
            @"^[\u000A\u000D]*-{5}BEGIN CERTIFICATE-{5}[\u000A\u000Da-zA-Z0-9+/\u003D]+-{5}END CERTIFICATE-{5}[\u000A\u000D]*$";

        private const int TimeoutMin = 0;
        private const int TimeoutMax = 60000;

        public FunctionWebhookDefinitionDTOValidator()
        {
            // NotEmpty rejects the enum's default value, and IsInEnum rejects numbers outside the
            // defined members.
            RuleFor(dto => dto.Method)
                .NotEmpty()
                .IsInEnum();

            RuleFor(dto => dto.Url)
                .NotEmpty()
                .MinimumLength(UrlMin)
                .MaximumLength(UrlMax)
                .Matches(UrlPattern);

            RuleFor(dto => dto.Body)
                .SetValidator(new BodyDTOValidator());

            RuleFor(dto => dto.SecurityLevel)
                .NotEmpty()
                .IsInEnum();

            // With no NotEmpty, a null certificate skips the length and pattern checks and is
            // accepted, but an empty string still fails the pattern.
            RuleFor(dto => dto.PinnedCertificate)
                .MinimumLength(PinnedCertificateMin)
                .MaximumLength(PinnedCertificateMax)
                .Matches(PinnedCertificatePattern);

            RuleFor(dto => dto.Timeout)
                .GreaterThanOrEqualTo(TimeoutMin)
                .LessThanOrEqualTo(TimeoutMax);

            RuleFor(dto => dto.AdditionalHttpHeaders)
                .SetValidator(new AdditionalHttpHeadersValidator());

            RuleFor(dto => dto.Authentication)
                .NotEmpty()
                .SetValidator(new AuthenticationMethodDTOValidator());
        }
    }
}
