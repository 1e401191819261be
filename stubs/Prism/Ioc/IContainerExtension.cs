// Stands in for Prism.Core's IContainerExtension: one container that registers and resolves.
namespace Prism.Ioc
{
    /// <summary>A container that both registers and resolves.</summary>
    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
        /// <summary>Called when registration is done.</summary>
        void FinalizeExtension();
    }

    /// <summary>A container extension over the container <typeparamref name="TContainer"/>.</summary>
    public interface IContainerExtension<out TContainer> : IContainerExtension
    {
        TContainer Instance { get; }
    }
}
