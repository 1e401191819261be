// Stands in for Prism.Core's IActiveAware: told when its view becomes the active one (e.g. the
// selected tab).
using System;

namespace Prism
{
    /// <summary>An object that knows whether its view is active.</summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}
