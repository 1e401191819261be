/*
 * Code-behind for a XAML-defined page built on TitlebarPage, whose layout comes from compiled XAML
 * and whose only logic is a constructor that loads it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.Permissions;

namespace callerio.biOnyx.Mobile.Views.Users.EditPermissions
{
    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage("ReSharper", "RedundantBinding.Conflict")]
    [SuppressMessage("ReSharper", "RedundantCast.0")]
    public partial class EditPermissionsPage : TitlebarPage
    {
        /// <summary>
        /// C-tor.
        /// </summary>
        public EditPermissionsPage()
        {
            // Builds the page's elements from the compiled XAML; named elements from the markup
            // are only usable after this call.
            InitializeComponent();
        }

    }
}
