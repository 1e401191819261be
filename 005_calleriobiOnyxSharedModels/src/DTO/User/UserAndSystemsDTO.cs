/*
 * Bundles a user with a sequence of UserSystemDTO entries, without a validator of its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [Serializable]
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class UserAndSystemsDTO
    {
        public UserDTO User { get; set; }
        public IEnumerable<UserSystemDTO> UserSystems { get; set; }
    }
}
