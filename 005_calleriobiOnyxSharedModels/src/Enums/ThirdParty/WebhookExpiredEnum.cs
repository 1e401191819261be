namespace callerio.biOnyx.Shared.Models.Enums.ThirdParty
{
    /// <summary>
    /// Expiry state of a webhook's authorization.
    /// </summary>
    public enum WebhookExpiredEnum
    {
        Valid = 0,
        IsNotExpired = Valid,
        ExpiresSoon = 1,
        Expired = 2,
    }
}
