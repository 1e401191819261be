/*
 * Carries one push token string, read through Token, to TokenAcquired handlers.
 */
using System;

namespace callerio.biOnyx.Mobile.Core.PushNotification
{
    public class TokenAcquiredEventArgs : EventArgs
    {
        public string Token { get; }

        public TokenAcquiredEventArgs(string token)
        {
            Token = token;
        }
    }
}
