using FluentValidation;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    /// <summary>
    /// Result and state of a support data request.
    /// </summary>
    public class SupportDataStatusDto
    {
        /// <summary>
        /// Available result states.
        /// </summary>
        public SupportDataResult Result { get; set; }

        /// <summary>
        /// Available state
        /// </summary>
        public SupportRequestState State { get; set; }

        /// <summary>
        /// Parameterless constructor for JSON
        /// </summary>
        public SupportDataStatusDto() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="result"></param>
        /// <param name="state"></param>
        public SupportDataStatusDto(SupportDataResult result, SupportRequestState state)
        {
            Result = result;
            State = state;
        }


        /// <summary>
        /// Creates a string formatted: {key1=value1, key2=value2}", key=value pair for all properties.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "{" + $"{nameof(Result)}={Result}, {nameof(State)}={State}" + "}";
        }
    }
}
