using System;
using System.Linq;
using FluentValidation;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    /// <summary>
    /// Represents data send request data. App Logs are encrypted from WMS2 but not signed!
    /// </summary>
    public class SendAppLogsToSupportRequestDto
    {
        /// <summary>
        /// Generated TransactionId
        /// </summary>
        public Guid TransactionId { get; set; }

        /// <summary>
        /// Encrypted Transfer data
        /// </summary>
        public byte[] AppLogs { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="appLogs"></param>

        public SendAppLogsToSupportRequestDto(Guid transactionId, byte[] appLogs)
        {
            // No check is made here: an empty transaction id or a null log array is stored as
            // given.
            TransactionId = transactionId;
            AppLogs = appLogs;
        }
    }
}
