/*
 * Classifies a finger identifier as right hand whenever its underlying integer value is greater
 * than zero.
 */
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

namespace callerio.biOnyx.Mobile.Controls.FingerSelection
{
	public static class FingerIdentifierExtension
	{
		public static bool IsRightHand(this FingerIdentifier fingerIdentifier)
		{
			return (int)fingerIdentifier > 0;
		}
	}
}
