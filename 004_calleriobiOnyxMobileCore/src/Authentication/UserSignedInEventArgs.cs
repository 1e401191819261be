/*
 * Event data for a finished sign-in, carrying the signed-in user's object id.
 */
using System;

namespace callerio.biOnyx.Mobile.Core.Authentication
{
    public class UserSignedInEventArgs : EventArgs
    {
        public UserSignedInEventArgs(Guid userObjectId)
        {
            UserObjectId = userObjectId;
        }

        public Guid UserObjectId { get; }
    }
}
