using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using FluentValidation;
using FluentValidation.Validators;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
  /// <summary>
  /// The block list compares header names ignoring case, so "content-length" and "Content-Length"
  /// count as the same entry.
  /// </summary>
  public class AdditionalHttpHeadersValidator : IPropertyValidator<FunctionWebhookDefinitionDTO, Dictionary<string, string>>
  {
    /// <summary>
    /// The error code itself becomes the message template; a null code yields an empty template
    /// rather than null.
    /// </summary>
    public string GetDefaultMessageTemplate(string errorCode)
        => errorCode ?? string.Empty;

    public string Name => "AuthenticationMethodTypeValidator";

    /// <summary>
    /// Lookup of HTTP standard headers blocked by validator.
    /// </summary>
    /// <seealso href="https://developer.mozilla.org/en-US/docs/Web/HTTP/Headers"/>
    private static readonly ImmutableHashSet<string> BlockList = ImmutableHashSet.CreateRange(StringComparer.OrdinalIgnoreCase, new[] { "Content-Length", "Content-Encoding" });

    /// <summary>
    /// Valid when no header of the block list is set; no headers at all is valid.
    /// </summary>
    public bool IsValid(ValidationContext<FunctionWebhookDefinitionDTO> context, Dictionary<string, string> value)
        => value == null || !value.Keys.Any(BlockList.Contains);
  }
}
