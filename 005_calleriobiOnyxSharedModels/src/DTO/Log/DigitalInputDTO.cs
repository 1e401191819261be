/*
 * Pairs a digital-input kind with a byte number. The text form has the kind and the number joined
 * by one underscore, and TryParse reads that form.
 */
using System;

namespace callerio.biOnyx.Shared.Models.DTO.Log
{
    [Serializable]
    public class DigitalInputDTO
    {
        public DigitalInputTypeEnum Type { get; set; }
        public byte Number { get; set; }

        public DigitalInputDTO(DigitalInputTypeEnum type, byte number)
        {
            Type = type;
            Number = number;
        }

        /// <summary>
        /// The result is non-null only when the method returns true.
        /// </summary>
        public static bool TryParse(string? s, out DigitalInputDTO? accessLogMessageAccessPropertyType)
        {
            if (string.IsNullOrEmpty(s))
            {
                accessLogMessageAccessPropertyType = null;
                return false;
            }

            // The string must split into exactly two parts. For example, "A_B_C" gives three
            // tokens and fails.
            var tokens = s!.Split('_');

            // The number must fit a byte, so "X_300" fails. Enum.TryParse ignores case and also
            // accepts a numeric name.
            if (tokens.Length == 2 &&
                byte.TryParse(tokens[1], out var number) &&
                Enum.TryParse<DigitalInputTypeEnum>(tokens[0], true, out var type))
            {
                accessLogMessageAccessPropertyType = new DigitalInputDTO(type, number);
                return true;
            }

            accessLogMessageAccessPropertyType = null;
            return false;
        }
    }
}
