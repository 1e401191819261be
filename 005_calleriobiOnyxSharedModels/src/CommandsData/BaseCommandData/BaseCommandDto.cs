/*
 * Builds outgoing command messages. Each one takes a new id from a static counter shared by every
 * command type and starts with no auth token; the generic form adds a typed params payload.
 */
using System.Threading;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData
{
    public abstract class BaseCommandDto : BaseNotificationDto
    {
        private static int _currentId = default;

        protected BaseCommandDto()
        {
            // Interlocked keeps ids distinct when constructors run concurrently; the first id is
            // 1, and after int.MaxValue it wraps to int.MinValue.
            Id = Interlocked.Increment(ref _currentId);
            AuthToken = null;
        }

        [JsonProperty("id")]
        public int Id { get; }

        [JsonProperty("auth")]
        public string AuthToken { get; set; }
    }

    public abstract class BaseCommandDto<T> : BaseCommandDto
    {
        [JsonProperty("params")]
        public T Params { get; set; }
    }
}
