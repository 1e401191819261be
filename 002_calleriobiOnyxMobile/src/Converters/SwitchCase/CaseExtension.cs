using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Converters.SwitchCase
{
    /// <summary>
    /// One case of a <see cref="SwitchConverter"/>: when the converted value equals
    /// <see cref="On"/>, the converter returns <see cref="Return"/>. XAML writes it as
    /// &lt;sw:Case&gt; or &lt;sw:CaseExtension&gt;.
    /// </summary>
    [ContentProperty(nameof(Return))]
    public class CaseExtension : IMarkupExtension<CaseExtension>
    {
        public object On { get; set; }

        public object Return { get; set; }

        public CaseExtension ProvideValue(IServiceProvider serviceProvider) => this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this.ProvideValue(serviceProvider);
    }
}
