using System;

namespace SolsaTec
{
    /// <summary>
    /// Marks a type whose shape the code relies on (a value type compared field by field). It
    /// carries no data and changes nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class CompilerHintAttribute : Attribute
    {
    }
}
