/*
 * A Xamarin.Forms card built on StackLayout that exposes two bindable properties for its compiled
 * XAML to bind to. One is the list of webhook symbols to offer, and the other is the symbol
 * currently selected. By default, every distinct symbol is offered and QR is selected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseSymbolCard : StackLayout
    {
        #region Bindable properties

        /// <summary>
        /// The default list is built once from Enum.GetValues. Distinct keeps one entry for enum
        /// members that share a numeric value.
        /// </summary>
        public static readonly BindableProperty SymbolsProperty =
            BindableProperty.Create(
                nameof(Symbols),
                typeof(List<FunctionWebhookSymbol>),
                typeof(ChooseSymbolCard),
                Enum.GetValues(typeof(FunctionWebhookSymbol)).Cast<FunctionWebhookSymbol>().Distinct().ToList(),
                BindingMode.OneWay);

        public List<FunctionWebhookSymbol> Symbols
        {
            get => (List<FunctionWebhookSymbol>)GetValue(SymbolsProperty);
            set => SetValue(SymbolsProperty, value);
        }

        /// <summary>
        /// OneWay binding means the source only updates this property. A value set here is not
        /// pushed back to the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedSymbolProperty =
            BindableProperty.Create(
                nameof(SelectedSymbol),
                typeof(FunctionWebhookSymbol),
                typeof(ChooseSymbolCard),
                FunctionWebhookSymbol.QR,
                BindingMode.OneWay);

        public FunctionWebhookSymbol SelectedSymbol
        {
            get => (FunctionWebhookSymbol)GetValue(SelectedSymbolProperty);
            set => SetValue(SelectedSymbolProperty, value);
        }
        #endregion

        public ChooseSymbolCard()
        {
            // Loads the compiled XAML layout. Elements named in that XAML are not available until
            // this call has run.
            InitializeComponent();
        }
    }
}
