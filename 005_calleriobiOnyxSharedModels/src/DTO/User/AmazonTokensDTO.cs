/*
 * Holds an access token and a refresh token that map to the JSON fields access_token and
 * refresh_token. The validator rejects either token when it is null, empty or whitespace.
 */
using FluentValidation;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.User
{
    public class AmazonTokensDTO
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }

    public class AmazonTokensDTOValidator : AbstractValidator<AmazonTokensDTO>
    {
        public AmazonTokensDTOValidator()
        {
            this.RuleFor(dto => dto.AccessToken).NotEmpty();
            this.RuleFor(dto => dto.RefreshToken).NotEmpty();
        }
    }
}
