using Xamarin.Forms.Xaml;

// Every XAML file of the project, with or without a code-behind class, is compiled (XamlC).
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
