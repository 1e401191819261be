// Stands in for Shiny.Push's PushAccessState (the answer of a push registration).
namespace Shiny.Push
{
    public class PushAccessState
    {
        public PushAccessState(AccessState status, string registrationToken)
        {
            Status = status;
            RegistrationToken = registrationToken;
        }

        public AccessState Status { get; }

        /// <summary>
        /// The token the push service knows this installation by.
        /// </summary>
        public string RegistrationToken { get; }
    }
}
