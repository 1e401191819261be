// Stands in for Sharpnado.Tabs' tab items (Forms views; no renderer).
using Xamarin.Forms;

namespace Sharpnado.Tabs
{
    /// <summary>One tab of a <see cref="TabHostView"/>.</summary>
    public abstract class TabItem : ContentView
    {
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
            nameof(IsSelected), typeof(bool), typeof(TabItem), false, BindingMode.TwoWay);

        public static readonly BindableProperty IsSelectableProperty = BindableProperty.Create(
            nameof(IsSelectable), typeof(bool), typeof(TabItem), true);

        public bool IsSelected
        {
            get => (bool)this.GetValue(IsSelectedProperty);
            set => this.SetValue(IsSelectedProperty, value);
        }

        public bool IsSelectable
        {
            get => (bool)this.GetValue(IsSelectableProperty);
            set => this.SetValue(IsSelectableProperty, value);
        }
    }

    /// <summary>A tab showing a text label.</summary>
    public class TabTextItem : TabItem
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(
            nameof(Label), typeof(string), typeof(TabTextItem), null);

        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(
            nameof(FontFamily), typeof(string), typeof(TabTextItem), null);

        public TabTextItem()
        {
            // The label shows only the text and font, so its colour stays the same when the tab is
            // selected, unlike Sharpnado's TabTextItem, which changes colour with selection.
            var label = new Label { BindingContext = this };
            label.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(Label));
            label.SetBinding(Xamarin.Forms.Label.FontFamilyProperty, nameof(FontFamily));
            this.Content = label;
        }

        public string Label
        {
            get => (string)this.GetValue(LabelProperty);
            set => this.SetValue(LabelProperty, value);
        }

        public string FontFamily
        {
            get => (string)this.GetValue(FontFamilyProperty);
            set => this.SetValue(FontFamilyProperty, value);
        }
    }

    /// <summary>A text tab drawn as one segment of a segmented control.</summary>
    public class SegmentedTabItem : TabTextItem
    {
    }
}
