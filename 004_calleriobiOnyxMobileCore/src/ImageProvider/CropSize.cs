using System;

namespace callerio.biOnyx.Mobile.Core.ImageProvider
{
    /// <summary>
    /// The member order runs from Full to Quarter, the smallest portion.
    /// </summary>
    public enum CropSize
    {
        Full,
        Half,
        Third,
        Quarter,

        /// <summary>
        /// The names the UI uses: Small takes the whole shorter side (a square of it), TooLarge a
        /// quarter of it.
        /// </summary>
        Small = Full,
        Medium = Half,
        Large = Third,
        TooLarge = Quarter,
        Square = Full
    }

}
