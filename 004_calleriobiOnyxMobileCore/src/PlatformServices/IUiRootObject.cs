namespace callerio.biOnyx.Mobile.Core.PlatformServices
{
    // Used because some platform specific Services may need access to the root ui object e.g. to set the statusbar color 
    public interface IUiRootObject
    {
        /// <summary>
        /// Typed as object, so each platform casts it to its own root type.
        /// </summary>
        object UiRootObject { get; }
    }
 }
