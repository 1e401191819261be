/*
 * Maps an encrypted function webhook onto the function overview shapes, marking each as a function
 * webhook and copying the actor device id, function id and name.
 */
using System;
using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
  /// <summary>
  /// Contains functionality to convert <see cref="EncryptedFunctionWebhookDTO"/> to <see cref="FunctionOverviewDTO"/>
  /// </summary>
  public static class EncryptedFunctionWebhookDTOExtensionMethods
  {
    /// <summary>
    /// The webhook holds no online status, so the caller passes it (default Unknown); the time
    /// window flag comes from the webhook.
    /// </summary>
    public static FunctionOverviewDTO ToFunction(this EncryptedFunctionWebhookDTO webhook, DeviceOnlineStatus deviceOnlineStatus = DeviceOnlineStatus.Unknown)
        => new FunctionOverviewDTO
        {
          DeviceId = webhook.ActorDeviceId,
          Id = webhook.FunctionId.Value,
          Type = FunctionTypeEnum.FunctionWebhook,
          Name = webhook.FunctionName,
          OnlineStatus = deviceOnlineStatus,
          IsInTimeWindow = webhook.IsInTimeWindow
        };

    /// <summary>
    /// The access point collection is assigned as passed, not filtered to this webhook's device.
    /// </summary>
    public static FunctionOverviewAccessPointDTO ToFunctionOverviewAccessPointDTO(this EncryptedFunctionWebhookDTO webhook, ICollection<AccessPointOverviewDTO> allAccessPointOverviewDTOs)
        => new FunctionOverviewAccessPointDTO
        {
          Type = FunctionTypeEnum.FunctionWebhook,
          DeviceId = webhook.ActorDeviceId,
          Id = webhook.FunctionId.Value,
          Name = webhook.FunctionName,
          AccessPoints = allAccessPointOverviewDTOs,
        };
  }
}
