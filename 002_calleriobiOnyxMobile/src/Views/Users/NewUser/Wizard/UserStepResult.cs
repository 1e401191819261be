/*
 * Holds the outputs of the wizard's group and user steps as read-only values set once in their
 * constructors. UserStepResult requires a name and compares by content, including the profile
 * image bytes.
 */
using System;
using System.Linq;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard
{
    public class AddGroupStepResult
    {
        public AddGroupStepResult(int groupId)
        {
            GroupId = groupId;
        }

        public int GroupId { get; }
    }

    public class UserStepResult
    {
        public UserStepResult(string name, string additionalInfo, byte[] profileImageData)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            AdditionalInfo = additionalInfo;
            ProfileImageData = profileImageData;
        }

        public string Name { get; }

        public string AdditionalInfo { get; }

        public byte[] ProfileImageData { get; }

        /// <summary>
        /// Image bytes are compared element by element, and a null array equals only another null
        /// array.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is UserStepResult result && Name == result.Name && AdditionalInfo == result.AdditionalInfo &&
            ((ProfileImageData == null && result.ProfileImageData == null) ||
             (ProfileImageData != null && result.ProfileImageData != null &&
              ProfileImageData.SequenceEqual(result.ProfileImageData)));

        /// <summary>
        /// The image is left out of the hash, which stays consistent with Equals because equal
        /// objects always share Name and AdditionalInfo.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Name, AdditionalInfo);
    }
}
