/*
 * Defines the outputs a device rule can run, and turns each into the type name and parameter
 * dictionary that RuleSetBuilder stores as an element. A relay output carries only an action
 * number and a name. The HTTP outputs share a base class that writes the URL, security level,
 * headers and name, and adds pinned certificate, timeout and authentication only when they are
 * set. The two concrete HTTP outputs call the base first and then add their own keys to its fresh
 * dictionary. Null strings become empty text, so those keys are always present.
 */
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;

namespace callerio.biOnyx.Shared.Models.RuleSets.Outputs
{
    /// <summary>
    /// Switches a relay: the action id names relay and operation.
    /// </summary>
    public sealed class RelayOutput : IRuleSetOutput
    {
        public RelayOutput(ushort actionId, string name)
        {
            ActionId = actionId;
            Name = name;
        }

        public string Type => "relay";

        public ushort ActionId { get; }

        /// <summary>
        /// Function name and operation name joined by "&lt;op&gt;".
        /// </summary>
        public string Name { get; }

        public Dictionary<string, object> ToParameters()
        {
            // Name falls back to empty text so the key is always written; ActionId goes in as the
            // raw number.
            return new Dictionary<string, object>
            {
                { "action", ActionId },
                { "name", Name ?? string.Empty },
            };
        }
    }

    /// <summary>
    /// Common part of the outputs that call an HTTP endpoint.
    /// </summary>
    public abstract class HttpCallOutputBase : IRuleSetOutput
    {
        protected HttpCallOutputBase(string url, CallSecurityLevel securityLevel, string pinnedCertificateThumbprint, int? timeout, Dictionary<string, string> additionalHttpHeaders, AuthenticationMethodDTO authentication, string name)
        {
            Url = url;
            SecurityLevel = securityLevel;
            PinnedCertificateThumbprint = pinnedCertificateThumbprint;
            Timeout = timeout;
            // A null header map becomes empty, so ToParameters can sort it without a null check.
            AdditionalHttpHeaders = additionalHttpHeaders ?? new Dictionary<string, string>();
            Authentication = authentication;
            Name = name;
        }

        public abstract string Type { get; }

        public string Url { get; }

        public CallSecurityLevel SecurityLevel { get; }

        public string PinnedCertificateThumbprint { get; }

        public int? Timeout { get; }

        public Dictionary<string, string> AdditionalHttpHeaders { get; }

        public AuthenticationMethodDTO Authentication { get; }

        public string Name { get; }

        public virtual Dictionary<string, object> ToParameters()
        {
            // Headers are copied in ordinal key order, so the same headers added in any order give
            // equal parameters. RuleSetBuilder compares elements by their serialized JSON, so
            // equal outputs then share one id: headers added as B, A and as A, B both come out as
            // A, B. The security level is written as its ToString text.
            var result = new Dictionary<string, object>
            {
                { "url", Url ?? string.Empty },
                { "securityLevel", SecurityLevel.ToString() },
                { "headers", AdditionalHttpHeaders.OrderBy(h => h.Key, System.StringComparer.Ordinal).ToDictionary(h => h.Key, h => h.Value) },
                { "name", Name ?? string.Empty },
            };
            // The optional keys are added only when set, so an output without pin, timeout or
            // authentication has just the four base keys; an empty thumbprint counts as no pin.
            if (!string.IsNullOrEmpty(PinnedCertificateThumbprint))
            {
                result["pinnedCert"] = PinnedCertificateThumbprint;
            }

            if (Timeout.HasValue)
            {
                result["timeout"] = Timeout.Value;
            }

            if (Authentication != null)
            {
                result["authentication"] = Authentication;
            }

            return result;
        }
    }

    /// <summary>
    /// Calls a function webhook.
    /// </summary>
    public sealed class ApiCallOutput : HttpCallOutputBase
    {
        public ApiCallOutput(HttpMethod method, string url, BodyDTO body, CallSecurityLevel securityLevel, string pinnedCertificateThumbprint, int? timeout, Dictionary<string, string> additionalHttpHeaders, AuthenticationMethodDTO authentication, string name)
            : base(url, securityLevel, pinnedCertificateThumbprint, timeout, additionalHttpHeaders, authentication, name)
        {
            Method = method;
            Body = body;
        }

        public override string Type => "apiCall";

        public HttpMethod Method { get; }

        public BodyDTO Body { get; }

        public override Dictionary<string, object> ToParameters()
        {
            // The base returns a new dictionary on each call, so method and body can be added
            // without touching other outputs; method is always written, body only when present.
            var result = base.ToParameters();
            result["method"] = Method.ToString();
            if (Body != null)
            {
                result["body"] = Body;
            }

            return result;
        }
    }

    /// <summary>
    /// Reports access events to a notification API (its endpoints per input type).
    /// </summary>
    public sealed class NotificationApiOutput : HttpCallOutputBase
    {
        public NotificationApiOutput(string url, CallSecurityLevel securityLevel, string pinnedCertificateThumbprint, int? timeout, Dictionary<string, string> additionalHttpHeaders, AuthenticationMethodDTO authentication, string name, IList<NotificationHookEndpointDto> endpoints)
            : base(url, securityLevel, pinnedCertificateThumbprint, timeout, additionalHttpHeaders, authentication, name)
        {
            Endpoints = endpoints ?? new List<NotificationHookEndpointDto>();
        }

        public override string Type => "notificationApi";

        public IList<NotificationHookEndpointDto> Endpoints { get; }

        public override Dictionary<string, object> ToParameters()
        {
            var result = base.ToParameters();
            // The endpoint list goes in as one value; the constructor made it non-null, so the key
            // is always present, possibly as an empty list.
            result["endpoints"] = Endpoints;
            return result;
        }
    }

    /// <summary>
    /// Tells Alexa that the smart lock of a relay was operated, so its routines can run.
    /// </summary>
    public sealed class AlexaRoutineNotificationOutput : IRuleSetOutput
    {
        public AlexaRoutineNotificationOutput(string endpointId, string credentialHash, string name)
        {
            EndpointId = endpointId;
            CredentialHash = credentialHash;
            Name = name;
        }

        public string Type => "alexaRoutineNotification";

        public string EndpointId { get; }

        public string CredentialHash { get; }

        public string Name { get; }

        public Dictionary<string, object> ToParameters()
        {
            // All three values default to empty text for null, so the element always has the same
            // three keys.
            return new Dictionary<string, object>
            {
                { "endpointId", EndpointId ?? string.Empty },
                { "credentialHash", CredentialHash ?? string.Empty },
                { "name", Name ?? string.Empty },
            };
        }
    }
}
