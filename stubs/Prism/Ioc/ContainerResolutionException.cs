// Stands in for Prism.Core's ContainerResolutionException.
using System;

namespace Prism.Ioc
{
    /// <summary>Thrown when the container can't resolve a type.</summary>
    public class ContainerResolutionException : Exception
    {
        public ContainerResolutionException(Type serviceType, Exception innerException)
            : base($"An unexpected error occurred while resolving '{serviceType?.FullName}': {innerException?.Message}", innerException)
        {
            ServiceType = serviceType;
        }

        public Type ServiceType { get; }
    }
}
