/*
 * Holds a device integrity verdict: an app verdict, a list of device verdicts, the nonce and a
 * creation time. The static factories build it either from decoded values, stamped with the
 * current time, or as placeholder results with "UNEVALUATED" verdicts. Those placeholder results
 * get a fixed nonce and a Created time moved back by two days, forward by one day, or left at now.
 * Every factory gives a Created time later than the IntegrityResponseDTOValidator cutoff.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

#nullable enable

namespace callerio.biOnyx.Shared.Models.DTO.MobileClient
{
    [Serializable]
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class IntegrityResultDTO
    {
        private const string NotAValidNonce = "Not a valid Nonce";

        public string? Nonce { get; set; }
        public string? AppRecognitionVerdict { get; set; }
        public IList<string>? DeviceRecognitionVerdict { get; set; }
        public DateTime Created { get; set; }

        public IntegrityResultDTO() { }

        public IntegrityResultDTO(string? nonce, string? appRecognitionVerdict, IList<string>? deviceRecognitionVerdict)
        {
            Nonce = nonce;
            AppRecognitionVerdict = appRecognitionVerdict;
            DeviceRecognitionVerdict = deviceRecognitionVerdict;
            Created = DateTime.UtcNow;
        }

        /// <summary>
        /// This overload sets the nonce to the fixed placeholder text. It also turns a
        /// comma-separated verdict string into a list.
        /// </summary>
        public IntegrityResultDTO(string? appRecognitionVerdict, string? deviceRecognitionVerdict, DateTime created)
        {
            Nonce = NotAValidNonce;
            AppRecognitionVerdict = appRecognitionVerdict;
            // Spaces are removed before splitting, so "A, B" becomes ["A","B"] and "UNEVALUATED"
            // becomes ["UNEVALUATED"]. A null or empty string gives a null list.
            DeviceRecognitionVerdict = !string.IsNullOrEmpty(deviceRecognitionVerdict) ? deviceRecognitionVerdict!.Replace(" ", string.Empty).Split(',').ToList() : null;
            Created = created;
        }

        public static IntegrityResultDTO CreateDecodedIntegrityResult(string? nonce, string? appRecognitionVerdict, IList<string>? deviceRecognitionVerdict)
        {
            return new IntegrityResultDTO(nonce, appRecognitionVerdict, deviceRecognitionVerdict);
        }

        /// <summary>
        /// This passes a DateTime, so the string overload runs and the result is backdated two
        /// days.
        /// </summary>
        public static IntegrityResultDTO CreateUnevaluatedIntegrityResult()
        {
            return new IntegrityResultDTO("UNEVALUATED", "UNEVALUATED", DateTime.UtcNow.AddDays(-2));
        }

        /// <summary>
        /// Unlike the other placeholders, this Created time is one day in the future.
        /// </summary>
        public static IntegrityResultDTO CreateIgnoringIntegrityResult()
        {
            return new IntegrityResultDTO("UNEVALUATED", "UNEVALUATED", DateTime.UtcNow.AddDays(1));
        }

        /// <summary>
        /// A null third argument cannot be a DateTime, so this resolves to the list overload. The
        /// result keeps the caller's nonce, has no device verdicts and uses the current time.
        /// </summary>
        public static IntegrityResultDTO CreateNoGoogleServciesIntegrityResult(string nonce)
        {
            return new IntegrityResultDTO(nonce, "UNEVALUATED", null);
        }

        public static IntegrityResultDTO CreateCurrentUnevaluatedIntegrityResult()
        {
            return new IntegrityResultDTO("UNEVALUATED", "UNEVALUATED", DateTime.UtcNow);
        }
    }
}
