using System;

namespace callerio.biOnyx.Shared
{
    /// <summary>
    /// Marks a type whose TypeScript counterpart is generated for the web clients. It has no effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Struct, Inherited = false)]
    public sealed class TypewriterEnabledAttribute : Attribute
    {
    }
}
