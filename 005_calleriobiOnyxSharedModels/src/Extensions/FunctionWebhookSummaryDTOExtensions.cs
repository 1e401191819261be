/*
 * Classifies function webhook summaries in three ways: whether one belongs to a third party, which
 * modification it requests, and whether it has expired or will soon. IsValid combines the last two
 * checks. A webhook counts as valid only with no pending modification and an expiry state of
 * Valid. The call returns both parts, so callers can see why a webhook is invalid.
 */
using System;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.Enums.ThirdParty;

namespace callerio.biOnyx.Shared.Models.Extensions
{
    public static class FunctionWebhookSummaryDTOExtensions
    {
        /// <summary>
        /// Anything not named "callerio bionyx", compared ignoring case, is third party. Null input
        /// or a null integration name throws instead of returning false.
        /// </summary>
        public static bool IsThirdParty(this FunctionWebhookSummaryDTO functionWebhookSummaryDto)
        {
            if (functionWebhookSummaryDto == null) throw new ArgumentNullException(nameof(functionWebhookSummaryDto));

            if (functionWebhookSummaryDto.IntegrationName == null) throw new ArgumentException($"{nameof(functionWebhookSummaryDto)}.IntegrationName must not be null.", nameof(functionWebhookSummaryDto));

            return !"callerio bionyx".Equals(functionWebhookSummaryDto.IntegrationName,
                StringComparison.OrdinalIgnoreCase);
        }

        public static ValueTuple<bool, FunctionWebhookSummaryDTO.ModificationStateEnum, WebhookExpiredEnum>
            IsValid(this FunctionWebhookSummaryDTO functionWebhookSummaryDto)
        {
            // Both checks run before the result is combined, so an unknown modification state
            // throws here rather than giving false.
            var modificationState = IsModificationRequested(functionWebhookSummaryDto);
            var expired = IsExpired(functionWebhookSummaryDto);

            return new(
                modificationState == FunctionWebhookSummaryDTO.ModificationStateEnum.None &&
                expired == WebhookExpiredEnum.Valid, modificationState, expired);
        }

        public static FunctionWebhookSummaryDTO.ModificationStateEnum IsModificationRequested(this FunctionWebhookSummaryDTO functionWebhookSummaryDto)
        {
            string modificationState = functionWebhookSummaryDto.ModificationState;

            // Null or empty counts as None. Each comparison is ordinal and case-sensitive, against
            // the string EnumHelpers.GetEnumMemberValue returns for that member.
            if (string.IsNullOrEmpty(modificationState) || modificationState.Equals(
                    EnumHelpers.GetEnumMemberValue(FunctionWebhookSummaryDTO.ModificationStateEnum.None),
                    StringComparison.Ordinal))
            {
                return FunctionWebhookSummaryDTO.ModificationStateEnum.None;
            }

            if (modificationState.Equals(
                    EnumHelpers.GetEnumMemberValue(FunctionWebhookSummaryDTO.ModificationStateEnum.UpdateRequested),
                    StringComparison.Ordinal))
            {
                return FunctionWebhookSummaryDTO.ModificationStateEnum.UpdateRequested;
            }

            if (modificationState.Equals(
                    EnumHelpers.GetEnumMemberValue(FunctionWebhookSummaryDTO.ModificationStateEnum.DeleteRequested),
                    StringComparison.Ordinal))
            {
                return FunctionWebhookSummaryDTO.ModificationStateEnum.DeleteRequested;
            }

            // Any other non-empty string throws ArgumentOutOfRangeException, including a known
            // value in different case.
            throw new ArgumentOutOfRangeException($"{modificationState} not valid.");
        }

        public static WebhookExpiredEnum IsExpired(this FunctionWebhookSummaryDTO functionWebhookSummaryDto)
        {
            // A null DTO or a missing expiry date counts as Valid.
            if (functionWebhookSummaryDto?.ExpiresAt != null)
            {
                // Expired is checked first, so a date before IsExpiredCompareValue is never
                // reported as ExpiresSoon.
                if (functionWebhookSummaryDto.ExpiresAt < SharedConstants.ThirdParty.IsExpiredCompareValue)
                {
                    return WebhookExpiredEnum.Expired;
                }
                
                // ExpiresSoon covers dates from IsExpiredCompareValue up to that value plus
                // ExpiresSoonCompareValue. A date exactly at the upper bound is Valid.
                if (functionWebhookSummaryDto.ExpiresAt < SharedConstants.ThirdParty.IsExpiredCompareValue
                        .Add(SharedConstants.ThirdParty.ExpiresSoonCompareValue))
                {
                    return WebhookExpiredEnum.ExpiresSoon;
                }
            }

            return WebhookExpiredEnum.Valid;
        }

    }
}
