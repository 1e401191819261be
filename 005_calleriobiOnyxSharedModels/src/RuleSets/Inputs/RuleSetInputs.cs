using System;
using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

namespace callerio.biOnyx.Shared.Models.RuleSets.Inputs
{
    /// <summary>
    /// Fires when the device identifies the access property (a finger, a card...).
    /// </summary>
    public sealed class AccessPropertyMatchInput : IRuleSetInput
    {
        public AccessPropertyMatchInput(Guid accessPropertyId, string name, FingerIdentifier? fingerIdentifier, string userId)
        {
            AccessPropertyId = accessPropertyId;
            Name = name;
            FingerIdentifier = fingerIdentifier;
            UserId = userId;
        }

        public string Type => "apMatch";

        public Guid AccessPropertyId { get; }

        /// <summary>
        /// Name of the person the access property belongs to.
        /// </summary>
        public string Name { get; }

        public FingerIdentifier? FingerIdentifier { get; }

        /// <summary>
        /// Hash of the person's user id.
        /// </summary>
        public string UserId { get; }

        public Dictionary<string, object> ToParameters()
        {
            var result = new Dictionary<string, object>
            {
                { "apid", AccessPropertyId },
                { "userId", UserId ?? string.Empty },
                { "name", Name ?? string.Empty },
            };
            if (FingerIdentifier.HasValue)
            {
                result["finger"] = (int)FingerIdentifier.Value;
            }

            return result;
        }
    }

    /// <summary>
    /// Fires when a digital input of the device switches (on the given edge).
    /// </summary>
    public sealed class DigitalInput : IRuleSetInput
    {
        public DigitalInput(int inputNumber, string trigger, string name)
        {
            InputNumber = inputNumber;
            Trigger = trigger;
            Name = name;
        }

        public string Type => "digitalInput";

        public int InputNumber { get; }

        public string Trigger { get; }

        public string Name { get; }

        public Dictionary<string, object> ToParameters()
        {
            return new Dictionary<string, object>
            {
                { "input", InputNumber },
                { "trigger", Trigger ?? string.Empty },
                { "name", Name ?? string.Empty },
            };
        }
    }
}
