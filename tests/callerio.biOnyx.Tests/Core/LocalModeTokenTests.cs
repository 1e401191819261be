/*
 * Checks that a local-mode Token survives Serialize and then DeserializeToken with its type, id
 * and value intact, and that claims can still be read from the decoded value. The value is built
 * as a JWT-shaped string: a Base64Url header and payload plus a fixed third segment, giving GetIss
 * and GetScopes a payload to read.
 */
using System.Linq;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace callerio.biOnyx.Tests.Core
{
    /// <summary>
    /// A local-mode token as the app hands it on (recovery and invitation codes): encoded to its
    /// compact text and decoded from it again.
    /// </summary>
    public sealed class LocalModeTokenTests
    {
        [Fact]
        public void TokenEncodedAndDecodedKeepsItsTypeIdValueAndClaims()
        {
            string header = Base64UrlEncoder.Encode("{\"alg\":\"HS256\",\"typ\":\"JWT\"}");
            // The jti claim matches the id given to the Token, but only iss and scope are checked
            // after decoding.
            string payload = Base64UrlEncoder.Encode("{\"iss\":\"1000000000000001\",\"iat\":1765650000,\"jti\":\"5f0c6a1e9b2d4c7e8a3b1d2c4e6f8a0b\",\"scope\":[\"Admin\",\"UseAppFunction\"],\"assDevs\":[\"1000000000000001\"]}");
            var token = new Token("5f0c6a1e9b2d4c7e8a3b1d2c4e6f8a0b")
            {
                TokenType = TokenType.RecoveryToken,
                Value = header + "." + payload + ".c2lnbmF0dXJlLW9mLXRoZS1kZXZpY2U",
            };

            string encoded = token.Serialize();
            Token decoded = Token.DeserializeToken(encoded);

            Assert.Equal(TokenType.RecoveryToken, decoded.TokenType);
            Assert.Equal(token.TokenId, decoded.TokenId);
            Assert.Equal(token.Value, decoded.Value);
            Assert.Equal("1000000000000001", decoded.GetIss());
            // The scopes are sorted before the comparison, so the check does not depend on the
            // order GetScopes returns them in.
            Assert.Equal(new[] { IssueScope.Admin, IssueScope.UseAppFunction }, decoded.GetScopes().OrderBy(s => s));
        }
    }
}
