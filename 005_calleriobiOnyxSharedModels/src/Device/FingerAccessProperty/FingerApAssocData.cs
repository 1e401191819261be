using System;
using callerio.biOnyx.Shared.Easemate;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.Easemate;
using JsonSubTypes;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.Device.FingerAccessProperty
{
    /// <summary>
    /// An instance of this object is serialized and stored in the dbo.DeviceAccessProperty.ExtraData column in Json format.
    /// </summary>
    [JsonConverter(typeof(JsonSubtypes), "ver")]
    [JsonSubtypes.KnownSubType(typeof(FingerApAssocDataInitial), FingerApAssocDataVersion.Initial)]
    public abstract class FingerApAssocData
    {
        /// <summary>
        /// Version used
        /// </summary>
        [JsonProperty("ver", Required = Required.Always)]
        public FingerApAssocDataVersion Version { get; set; }

        protected FingerApAssocData() { }

        protected FingerApAssocData(FingerApAssocDataVersion version)
        {
            Version = version;
        }

        /// <summary>
        /// Return whether all (nested) object members are set correctly.
        /// </summary>
        /// <returns>True if all set</returns>
        public virtual bool IsValid()
        {
            // Rejects numeric versions that are not defined in the enum.
            return Enum.IsDefined(typeof(FingerApAssocDataVersion), Version);
        }

        /// <summary>
        /// Never throws. Any parse error, null result or failed validation gives false with data
        /// set to null.
        /// </summary>
        public static bool Deserialize<T>(string extraData, bool useValidation, out T data) where T : FingerApAssocData
        {
            data = null;

            try
            {
                data = JsonConvert.DeserializeObject<T>(extraData);
                if (useValidation)
                {
                    // With validation off, an instance is returned even when it would fail
                    // IsValid.
                    var ok = data != null && data.IsValid();
                    if (!ok)
                        data = null;
                    return ok;
                }
                return data != null;
            }
            catch (Exception)
            {
                // Malformed JSON and missing required properties end here.
                return false;
            }

        }

    }

    /// <summary>
    /// Holds additional data for a BLE access for a finger assoc.
    /// </summary>
    public class FingerApAssocDataInitial : FingerApAssocData
    {
        /// <summary>
        /// Access point identifier
        /// </summary>
        [JsonProperty("apid", Required = Required.Always)]
        public Guid ApId { get; set; }

        /// <summary>
        /// See <see cref="callerio.biOnyx.Shared.Easemate.TemplateType"/>
        /// </summary>
        [JsonProperty("type", Required = Required.Always)]
        public TemplateType Type { get; set; }

        /// <summary>
        /// MaskType from embedded API.
        /// </summary>
        [JsonProperty("mt", Required = Required.Always)]
        public uint Mt { get; set; }

        [JsonProperty("params", Required = Required.Always)]
        public FpApEmParamsInitial Params { get; set; }

        public FingerApAssocDataInitial() : base(FingerApAssocDataVersion.Initial) { }

        public override bool IsValid()
        {
            // Params is not null-checked here; a missing "params" property already fails
            // deserialization because it is marked Required.Always.
            return base.IsValid() && Version == FingerApAssocDataVersion.Initial && ApId != Guid.Empty && Params.IsValid();
        }
    }

    public class FpApEmParamsInitial
    {
        /// <summary>
        /// Embedded template version.
        /// </summary>
        [JsonProperty("emTmpVer", Required = Required.Always)]
        public TemplateVersion EmTplVer { get; set; }

        /// <summary>
        /// This defines both which finger of a person's hand and per which sensor (SensorType) the template was enrolled.
        /// Valid value range: <see cref="FingerIdentifier"/>
        /// </summary>
        [JsonProperty("fingIdx", Required = Required.Always)]
        public FingerIdentifier FingerIndex { get; set; }

        /// <summary>
        /// See <see cref="SensorType"./>
        /// </summary>
        [JsonProperty("senTyp", Required = Required.Always)]
        public SensorType SensorType { get; set; }

        /// <summary>
        /// Hardware specific device where template was enrolled.
        /// See <see cref="DeviceType"./>
        /// </summary>
        [JsonProperty("devTyp", Required = Required.Always)]
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// Rotation used during (or for) enrollment and encoded within the image.
        /// </summary>
        [JsonProperty("imgRotFlip", Required = Required.Always)]
        public ImageFlipRotation ImgRotation { get; set; }

        [JsonProperty("imgH", Required = Required.Always)]
        public int ImgHeight { get; set; }

        [JsonProperty("imgW", Required = Required.Always)]
        public int ImgWidth { get; set; }
        
        public bool IsValid()
        {
            return EasemateHelper.IsValidTemplateVersion(EmTplVer) &&
                EasemateHelper.IsValidFingerIdentifier(FingerIndex) &&
                EasemateHelper.IsValidSensorType(SensorType) &&
                EasemateHelper.IsValidDeviceType(DeviceType) &&
                EasemateHelper.IsValidImageFlipRotation(ImgRotation) &&
                EasemateHelper.IsValidImageDimension(ImgWidth, ImgHeight, SensorType);
        }            
    }
}
