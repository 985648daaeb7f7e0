using System;

namespace System.Runtime.CompilerServices;

/// <summary>
///     Indicates that the specified assembly ignores access checks to another assembly.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
internal sealed class IgnoresAccessChecksToAttribute : Attribute
{
    /// <summary>
    /// The name is only accepted; this type only needs to exist for the runtime to read it.
    /// </summary>
    public IgnoresAccessChecksToAttribute(string assemblyName)
    {
    }
}
