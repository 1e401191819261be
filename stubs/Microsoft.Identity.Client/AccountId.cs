// Stands in for MSAL's AccountId. For B2C the object id carries the policy the account signed in
// with: "<object id>-<policy in lower case>".
namespace Microsoft.Identity.Client
{
    public class AccountId
    {
        public AccountId(string identifier, string objectId, string tenantId)
        {
            Identifier = identifier;
            ObjectId = objectId;
            TenantId = tenantId;
        }

        public string Identifier { get; }

        public string ObjectId { get; }

        public string TenantId { get; }

        public override string ToString() => Identifier;
    }
}
