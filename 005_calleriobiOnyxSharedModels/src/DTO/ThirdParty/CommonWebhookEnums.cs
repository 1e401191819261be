/*
 * Three webhook settings enums, each starting at 10, with EnumMember fixing the serialized text.
 * None of them has a 0 member, so a default value names no member.
 */
using System.Runtime.Serialization;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    public enum AuthenticationMethodType
    {
        [EnumMember(Value = "None")]
        None = 10,

        [EnumMember(Value = "OAuth2IssuedAccessToken")]
        OAuth2IssuedAccessToken = 20,
        
        [EnumMember(Value = "OAuth2IssuedRefreshToken")]
        OAuth2IssuedRefreshToken = 30,
        /// <summary>
        /// These aliases carry no EnumMember text; they only add code names for 20 and 30.
        /// </summary>
        OAuth2AccessToken = OAuth2IssuedAccessToken,
        OAuth2RefreshToken = OAuth2IssuedRefreshToken,
        /// <summary>
        /// Unknown equals None (10), so it is not the default 0.
        /// </summary>
        Unknown = None,
    }

    public enum CallSecurityLevel
    {
        [EnumMember(Value = "TlsWithCACheck")]
        TlsWithCACheck = 10,

        [EnumMember(Value = "TlsAllowSelfSigned")]
        TlsAllowSelfSigned = 20,
        
        [EnumMember(Value = "AllowHttp")]
        AllowHttp = 30,

        [EnumMember(Value = "TlsPinnedCertificate")]
        TlsPinnedCertificate = 40,
        Http = AllowHttp,
        /// <summary>
        /// None here equals TlsWithCACheck (10), not an absence of TLS.
        /// </summary>
        None = TlsWithCACheck,
        Paranoid = TlsPinnedCertificate,
    }
    
    /// <summary>
    /// Shares its name with System.Net.Http.HttpMethod, so a file importing both namespaces must
    /// qualify it.
    /// </summary>
    public enum HttpMethod
    {
        [EnumMember(Value = "Get")]
        Get = 10,
    
        [EnumMember(Value = "Post")] 
        Post = 20,
        
        [EnumMember(Value = "Put")] 
        Put = 30,
        
        [EnumMember(Value = "Delete")] 
        Delete = 40,
        
        [EnumMember(Value = "Patch")] 
        Patch = 50,
        
        [EnumMember(Value = "Head")] 
        Head = 60,
    }
}
