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
        Small,
        Medium,
        Large,
        TooLarge,
        Square
    }

}
