/*
 * Code-behind for a build-time compiled XAML resource dictionary, hidden from editor completion
 * lists.
 */
using System.ComponentModel;
using Xamarin.Forms.Xaml;

// ReSharper disable once CheckNamespace
namespace callerio.biOnyx.Mobile
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SkeletonStyles : Xamarin.Forms.ResourceDictionary
    {
        /// <summary>
        /// Without InitializeComponent, the dictionary stays empty of its XAML-declared resources.
        /// </summary>
        public SkeletonStyles() => InitializeComponent();
    }
}
