/*
 * Gives the transaction id of the request's user, or Guid.Empty when the DTO, its request or its
 * user is null.
 */
using System;
using callerio.biOnyx.Shared.Models.DTO.Support;

namespace callerio.biOnyx.Mobile.Core.Support
{
    public static class SupportDataRecodeNotificationRequestDtoExtensions
    {
        public static Guid GetTransactionId(this SupportDataRecodeNotificationRequestDto dto) =>
            (Guid?) dto?.Request?.User?.TransactionId ?? Guid.Empty;
    }
}
