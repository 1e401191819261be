#pragma warning disable 1591

namespace callerio.biOnyx.Mobile.Controls.ListItems {
    /// <summary>
    /// ListItemView
    /// </summary>
    public partial class ListItemView : global::Xamarin.Forms.ContentView {
        
        private object LoadDataTemplate() {
            global::callerio.biOnyx.Mobile.DataTemplateSelectors.ListItemSelector listItemSelector = new global::callerio.biOnyx.Mobile.DataTemplateSelectors.ListItemSelector();
            global::Xamarin.Forms.StackLayout __rootTemplate = new global::Xamarin.Forms.StackLayout();
            {
                global::Xamarin.Forms.Xaml.TemplateBindingExtension __BindingExtension = new global::Xamarin.Forms.Xaml.TemplateBindingExtension();
                __BindingExtension.Path = "ListItems";
                global::Xamarin.Forms.BindingBase __Binding0 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__BindingExtension).ProvideValue(null);
                __rootTemplate.SetBinding(global::Xamarin.Forms.BindableLayout.ItemsSourceProperty, __Binding0);
            }
            {
                global::Xamarin.Forms.Xaml.TemplateBindingExtension __BindingExtension = new global::Xamarin.Forms.Xaml.TemplateBindingExtension();
                __BindingExtension.Path = "HorizontalOptions";
                global::Xamarin.Forms.BindingBase __Binding1 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__BindingExtension).ProvideValue(null);
                __rootTemplate.SetBinding(global::Xamarin.Forms.View.HorizontalOptionsProperty, __Binding1);
            }
            {
                global::Xamarin.Forms.Xaml.TemplateBindingExtension __BindingExtension = new global::Xamarin.Forms.Xaml.TemplateBindingExtension();
                __BindingExtension.Path = "Orientation";
                global::Xamarin.Forms.BindingBase __Binding2 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__BindingExtension).ProvideValue(null);
                __rootTemplate.SetBinding(global::Xamarin.Forms.StackLayout.OrientationProperty, __Binding2);
            }
            {
                global::Xamarin.Forms.Xaml.TemplateBindingExtension __BindingExtension = new global::Xamarin.Forms.Xaml.TemplateBindingExtension();
                __BindingExtension.Path = "Spacing";
                global::Xamarin.Forms.BindingBase __Binding3 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__BindingExtension).ProvideValue(null);
                __rootTemplate.SetBinding(global::Xamarin.Forms.StackLayout.SpacingProperty, __Binding3);
            }
            {
                global::Xamarin.Forms.Xaml.TemplateBindingExtension __BindingExtension = new global::Xamarin.Forms.Xaml.TemplateBindingExtension();
                __BindingExtension.Path = "VerticalOptions";
                global::Xamarin.Forms.BindingBase __Binding4 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__BindingExtension).ProvideValue(null);
                __rootTemplate.SetBinding(global::Xamarin.Forms.View.VerticalOptionsProperty, __Binding4);
            }
            listItemSelector.ClickCardTemplate = new global::Xamarin.Forms.DataTemplate(LoadClickCardTemplate);
            listItemSelector.ClickCardWithUserRoleChipTemplate = new global::Xamarin.Forms.DataTemplate(LoadClickCardWithUserRoleChipTemplate);
            listItemSelector.ClickCardWithComfortModeChipTemplate = new global::Xamarin.Forms.DataTemplate(LoadClickCardWithComfortModeChipTemplate);
            listItemSelector.ClickCardWithBleConnectedChipTemplate = new global::Xamarin.Forms.DataTemplate(LoadClickCardWithBleConnectedChipTemplate);
            listItemSelector.ClickCardWithIconChipTemplate = new global::Xamarin.Forms.DataTemplate(LoadClickCardWithIconChipTemplate);
            listItemSelector.ExpandingClickCardTemplate = new global::Xamarin.Forms.DataTemplate(LoadExpandingClickCardTemplate);
            listItemSelector.ExpandingClickCardWithDeviceBadgeTemplate = new global::Xamarin.Forms.DataTemplate(LoadExpandingClickCardWithDeviceBadgeTemplate);
            listItemSelector.SelectionCardTemplate = new global::Xamarin.Forms.DataTemplate(LoadSelectionCardTemplate);
            listItemSelector.AccessPropertyClickCardTemplate = new global::Xamarin.Forms.DataTemplate(LoadAccessPropertyClickCardTemplate);
            listItemSelector.IdentificationCardTemplate = new global::Xamarin.Forms.DataTemplate(LoadIdentificationCardTemplate);
            listItemSelector.ImageTextTwoLinesTemplate = new global::Xamarin.Forms.DataTemplate(LoadImageTextTwoLinesTemplate);
            listItemSelector.SwitchCardTemplate = new global::Xamarin.Forms.DataTemplate(LoadSwitchCardTemplate);
            listItemSelector.SliderCardTemplate = new global::Xamarin.Forms.DataTemplate(LoadSliderCardTemplate);
            listItemSelector.CustomAccessPointCardTemplate = new global::Xamarin.Forms.DataTemplate(LoadCustomAccessPointCardTemplate);
            listItemSelector.AlexaComponentTemplate = new global::Xamarin.Forms.DataTemplate(LoadAlexaComponentTemplate);
            listItemSelector.CustomMaterialTextFieldTemplate = new global::Xamarin.Forms.DataTemplate(LoadCustomMaterialTextFieldTemplate);
            listItemSelector.ImageTemplate = new global::Xamarin.Forms.DataTemplate(LoadImageTemplate);
            listItemSelector.LabelTemplate = new global::Xamarin.Forms.DataTemplate(LoadLabelTemplate);
            listItemSelector.ButtonTemplate = new global::Xamarin.Forms.DataTemplate(LoadButtonTemplate);
            listItemSelector.PlusCardTemplate = new global::Xamarin.Forms.DataTemplate(LoadPlusCardTemplate);
            listItemSelector.AddCardTemplate = new global::Xamarin.Forms.DataTemplate(LoadAddCardTemplate);
            listItemSelector.AddCardLargeTemplate = new global::Xamarin.Forms.DataTemplate(LoadAddCardLargeTemplate);
            listItemSelector.DefaultTemplate = new global::Xamarin.Forms.DataTemplate(LoadDefaultTemplate);
            __rootTemplate.SetValue(global::Xamarin.Forms.BindableLayout.ItemTemplateSelectorProperty, listItemSelector);
            return __rootTemplate;
        }
    }
}

#pragma warning restore 1591
