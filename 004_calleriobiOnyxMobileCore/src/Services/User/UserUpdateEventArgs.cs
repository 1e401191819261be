/*
 * Event data carrying one UserDTO, fixed at construction and exposed through a read-only property.
 */
using System;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.Core.Services.User
{
    public class UserUpdateEventArgs : EventArgs
    {
        public UserDTO User { get; }
        
        public UserUpdateEventArgs(UserDTO user)
        {
            User = user;
        }
    }
}
