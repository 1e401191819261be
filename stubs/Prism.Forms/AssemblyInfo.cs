// Stands in for Prism.Forms' XAML namespace: http://prismlibrary.com maps to the namespaces of the
// view-model locator and the navigation markup extensions.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Navigation.Xaml")]
