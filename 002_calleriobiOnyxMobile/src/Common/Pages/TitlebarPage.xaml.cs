/*
 * Code-behind for a page with a title bar that exposes bindable properties for an outer header, a
 * footer view, the footer's height request and right-button visibility, so pages and XAML can set
 * or bind them. Each property is a CLR wrapper over GetValue and SetValue on its static
 * BindableProperty, and the constructor loads the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Common.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TitlebarPage : BaseEnhancedPage
{
    /// <summary>
    /// Typed as object with a null default, so any value can be assigned.
    /// </summary>
    public static readonly BindableProperty OuterHeaderViewProperty = BindableProperty.Create(
        nameof(OuterHeaderView),
        typeof(object),
        typeof(ListPage),
        null,
        BindingMode.OneWay);

    public object OuterHeaderView
    {
        get => GetValue(OuterHeaderViewProperty);
        set => SetValue(OuterHeaderViewProperty, value);
    }

    public static readonly BindableProperty FooterProperty = BindableProperty.Create(
        nameof(Footer),
        typeof(View),
        typeof(TitlebarPage),
        null,
        BindingMode.OneWay);

    public View Footer
    {
        get => (View)GetValue(FooterProperty);
        set => SetValue(FooterProperty, value);
    }

    /// <summary>
    /// The default of -1 follows the Xamarin.Forms convention of requesting no explicit height,
    /// leaving the footer to size itself.
    /// </summary>
    public static readonly BindableProperty FooterHeightRequestProperty = BindableProperty.Create(
        nameof(FooterHeightRequest),
        typeof(double),
        typeof(TitlebarPage),
        -1d,
        BindingMode.OneWay);

    public double FooterHeightRequest
    {
        get => (double)GetValue(FooterHeightRequestProperty);
        set => SetValue(FooterHeightRequestProperty, value);
    }

    /// <summary>
    /// Defaults to true, so the button shows unless a page turns it off.
    /// </summary>
    public static readonly BindableProperty RightButtonIsVisibleProperty = BindableProperty.Create(
        nameof(RightButtonIsVisible),
        typeof(bool),
        typeof(TitlebarPage),
        true,
        BindingMode.OneWay);

    /// <summary>
    /// Whether the button on the right of the title bar is shown.
    /// </summary>
    public bool RightButtonIsVisible
    {
        get => (bool)GetValue(RightButtonIsVisibleProperty);
        set => SetValue(RightButtonIsVisibleProperty, value);
    }

    public TitlebarPage()
    {
        // Builds the XAML-defined tree, which is compiled at build time because of the
        // XamlCompilation attribute.
        InitializeComponent();
    }
}
