/*
 * Property validator that accepts an authentication method type only if it is a declared enum
 * member; the message template is the error code, or empty when null.
 */
using System;
using FluentValidation;
using FluentValidation.Validators;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
  public class AuthenticationMethodTypeValidator : IPropertyValidator<AuthenticationMethodDTO, AuthenticationMethodType>
  {
    public bool IsValid(ValidationContext<AuthenticationMethodDTO> context, AuthenticationMethodType value)
    {
        // A number cast to the enum that matches no declared member fails here.
        return Enum.IsDefined(typeof(AuthenticationMethodType), value);
    }

    public string GetDefaultMessageTemplate(string errorCode)
        => errorCode ?? string.Empty;

    public string Name => "AuthenticationMethodTypeValidator";
  }
}
