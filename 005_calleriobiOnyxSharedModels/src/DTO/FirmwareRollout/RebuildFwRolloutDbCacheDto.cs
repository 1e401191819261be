/*
 * Message that asks for a firmware-rollout database cache to be rebuilt, naming the cache type,
 * user and description. It round-trips through Newtonsoft JSON. Deserialize never returns null; a
 * missing or null payload yields the default instance, which IsValid rejects.
 */
using System;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.FirmwareRollout
{
    public class RebuildFwRolloutDbCacheDto
    {
        public DbCacheTypes Update { get; set; }

        public string User { get; set; }

        public string Desc { get; set; }

        public RebuildFwRolloutDbCacheDto()
        {
            Update = DbCacheTypes.None;
            User = null;
            Desc = null;
        }

        public RebuildFwRolloutDbCacheDto(DbCacheTypes t, string user, string desc)
        {
            Update = t;
            User = user;
            Desc = desc;
        }

        /// <summary>
        /// Rejects undefined enum casts and None, and requires non-empty user and description text.
        /// </summary>
        public bool IsValid()
        {
            return Enum.IsDefined(typeof(DbCacheTypes), Update) && Update != DbCacheTypes.None && 
                !string.IsNullOrEmpty(User) && !string.IsNullOrEmpty(Desc);
        }

        public override string ToString()
        {
            return $"{{{nameof(Update)}={Update}, {nameof(User)}={User}, {nameof(Desc)}={Desc}}}";
        }

        /// <summary>
        /// A null or empty message gives the default instance instead of null, so callers can
        /// always call IsValid. Malformed JSON throws from JsonConvert.
        /// </summary>
        public static RebuildFwRolloutDbCacheDto Deserialize(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return new RebuildFwRolloutDbCacheDto();
            }

            var ret = JsonConvert.DeserializeObject<RebuildFwRolloutDbCacheDto>(message);

            // The JSON literal "null" deserializes to null, which gets the same default fallback.
            if (ret == null)
            {
                return new RebuildFwRolloutDbCacheDto();
            }

            return ret;
        }

        /// <summary>
        /// No JsonProperty attributes, so keys are the C# property names. Newtonsoft writes the
        /// enum as its number by default.
        /// </summary>
        public static string Serialize(RebuildFwRolloutDbCacheDto msg)
        {
            return JsonConvert.SerializeObject(msg);
        }
    }
}
