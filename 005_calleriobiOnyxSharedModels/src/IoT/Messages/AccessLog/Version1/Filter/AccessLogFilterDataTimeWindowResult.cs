namespace callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog.Version1.Filter
{
    /// <summary>
    /// What the time window filter of a rule decided about an access.
    /// </summary>
    public enum AccessLogFilterDataTimeWindowResult
    {
        Unknown = 0,
        NoTimeWindowConfigured = 1,
        InsideOfConfiguredTimeWindow = 2,
        OutsideOfConfiguredTimeWindow = 3,
        OutsideOfDateValidity = 4,
        TimeAccessBlacklisted = 5,
    }

    /// <summary>
    /// The filter part of an access log entry.
    /// </summary>
    public class AccessLogFilterData
    {
        [Newtonsoft.Json.JsonProperty("timeWindow")]
        public AccessLogFilterDataTimeWindowResult TimeWindowResult { get; set; }
    }
}
