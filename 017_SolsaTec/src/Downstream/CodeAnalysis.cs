/*
 * Declares three attributes that only store the values given to them. One holds a member-kind
 * flag, one holds a deprecation message with an optional link, and one records a suppression by
 * category and check id with optional scope, target, message id and justification. They run no
 * logic of their own.
 */
using System;

namespace Downstream
{
    /// <summary>
    /// Inherited = false means derived classes and overriding members do not pick this attribute up
    /// from their base.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property
        | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Parameter
        | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class MemberKindAttribute : Attribute
    {
        public MemberKindAttribute(MemberKind memberTypes)
        {
            this.MemberTypes = memberTypes;
        }

        public MemberKind MemberTypes { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method, Inherited = false)]
    internal sealed class DeprecationAttribute : Attribute
    {
        public DeprecationAttribute(string message)
        {
            this.Message = message;
        }

        public string Message { get; }

        public string Url { get; set; }
    }

    /// <summary>
    /// AllowMultiple lets one element carry several suppressions, while each of the other two
    /// attributes allows only one instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    internal sealed class CodeSuppressionAttribute : Attribute
    {
        public CodeSuppressionAttribute(string category, string checkId)
        {
            this.Category = category;
            this.CheckId = checkId;
        }

        public string Category { get; }

        public string CheckId { get; }

        public string Scope { get; set; }

        public string Target { get; set; }

        public string MessageId { get; set; }

        public string Justification { get; set; }
    }
}
