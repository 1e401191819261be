/*
 * Validates a no-authentication method with only the shared authentication method rules and adds
 * none of its own.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
	public class NoAuthenticationMethodDTOValidator : AbstractValidator<NoAuthenticationMethodDTO>
	{
		public NoAuthenticationMethodDTOValidator()
		{
			Include(new AuthenticationMethodDTOValidator());
		}
	}
}
