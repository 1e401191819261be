/*
 * Computes a finger card collection's height from its item count: rows of two cards on phones,
 * four on tablets and one otherwise, each row FingerCardCellHeight tall.
 */
using System;
using callerio.biOnyx.Mobile.Constants;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Finger
{
    public static class FingerCollectionHeightCalculator
    {
        public static double CalculateCollectionHeight(int collectionCount = 0) {
            if(collectionCount == 0) {
                return 0.0;
            }

            switch (Xamarin.Forms.Device.Idiom) {
                case TargetIdiom.Phone:
                    // For example, 5 cards on a phone give ceil(5 / 2.0) = 3 rows.
                    return Math.Ceiling(collectionCount / 2.0) * UIConstants.FingerCardCellHeight;
                case TargetIdiom.Tablet:
                    return Math.Ceiling(collectionCount / 4.0) * UIConstants.FingerCardCellHeight;
                default:
                    return collectionCount * UIConstants.FingerCardCellHeight;
            }
        }
    }
}
