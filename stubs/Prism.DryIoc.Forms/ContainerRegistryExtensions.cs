// Stands in for Prism.DryIoc's GetContainer extensions: the DryIoc container behind Prism's
// registry or provider.
using DryIoc;
using Prism.Ioc;

namespace Prism.DryIoc
{
    /// <summary>Reaches the DryIoc container behind Prism's interfaces.</summary>
    public static class PrismIocExtensions
    {
        public static IContainer GetContainer(this IContainerRegistry containerRegistry)
            => ((IContainerExtension<IContainer>)containerRegistry).Instance;
    }
}
