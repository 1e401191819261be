using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Functions;

/// <summary>
/// Function configuration overview collection.
/// </summary>
public partial class FunctionConfigurationCollectionComponent : FlexLayout
{
}
