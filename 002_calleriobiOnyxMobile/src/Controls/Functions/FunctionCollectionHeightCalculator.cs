/*
 * Computes a height for a grid of function cards as the number of rows times a fixed cell height,
 * with the cards per row set by device idiom.
 */
using System;
using callerio.biOnyx.Mobile.Constants;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Functions
{
    public static class FunctionCollectionHeightCalculator
    {
        public static double CalculateCollectionHeight(int collectionCount = 0)
        {
            if (collectionCount == 0)
                return 0;
            switch (Xamarin.Forms.Device.Idiom)
            {
                case TargetIdiom.Tablet:
                    // Two cards per row, rounded up: 5 cards give 3 rows.
                    return (Math.Ceiling(collectionCount/2.0)) * UIConstants.FunctionCardCellHeight;
                case TargetIdiom.Desktop:
                    // Four cards per row: 5 cards give 2 rows.
                    return (Math.Ceiling(collectionCount/4.0)) * UIConstants.FunctionCardCellHeight;
                default:
                    // Phones and other idioms stack one card per row.
                    return collectionCount * UIConstants.FunctionCardCellHeight;
            }
        }
    }
}
