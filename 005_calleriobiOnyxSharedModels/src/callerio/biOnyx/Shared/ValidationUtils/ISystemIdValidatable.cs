using System;

namespace callerio.biOnyx.Shared.ValidationUtils
{
    /// <summary>
    /// A validator that can be tied to one system: after the call, only DTOs of that system pass.
    /// </summary>
    public interface ISystemIdValidatable
    {
        void AddSystemIdValidation(Guid expectedSystemId);
    }
}
