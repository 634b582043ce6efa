using System;

namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>Specifies that <see langword="null" /> is allowed as an input even if the corresponding type disallows it.</summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, Inherited = false)]
    internal sealed class AllowNullAttribute : Attribute
    {
        /// <summary>Specifies that <see langword="null" /> is allowed as an input even if the corresponding type disallows it.</summary>
        public AllowNullAttribute()
        {
        }
    }

    /// <summary>Specifies that <see langword="null" /> is disallowed as an input even if the corresponding type allows it.</summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, Inherited = false)]
    internal sealed class DisallowNullAttribute : Attribute
    {
        /// <summary>Specifies that <see langword="null" /> is disallowed as an input even if the corresponding type allows it.</summary>
        public DisallowNullAttribute()
        {
        }
    }

    /// <summary>Specifies that a method that will never return under any circumstance.</summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class DoesNotReturnAttribute : Attribute
    {
        /// <summary>Specifies that the method will never return under any circumstance.</summary>
        public DoesNotReturnAttribute()
        {
        }
    }

    /// <summary>Specifies that the method will not return if the associated Boolean parameter is passed the specified value.</summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    internal sealed class DoesNotReturnIfAttribute : Attribute
    {
        /// <summary>Gets the condition parameter value.</summary>
        public bool ParameterValue { get; }

        /// <summary>Initializes the attribute with the specified parameter value.</summary>
        /// <param name="parameterValue">The condition parameter value. Code after the method will be considered unreachable by diagnostics if the argument to
        /// the associated parameter matches this value.</param>
        public DoesNotReturnIfAttribute(bool parameterValue)
        {
            // Code after a call is treated as unreachable when the argument matches this value.
            ParameterValue = parameterValue;
        }
    }

    /// <summary>Specifies that the value of the annotated property, field, or parameter may be <see langword="null" />.</summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false)]
    internal sealed class MaybeNullAttribute : Attribute
    {
        /// <summary>Specifies that the value of the annotated property, field, or parameter may be <see langword="null" />.</summary>
        public MaybeNullAttribute()
        {
        }
    }

    /// <summary>Specifies that the property's value may be null, even if its type generally disallows it.</summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    internal sealed class MaybeNullWhenAttribute : Attribute
    {
        /// <summary>Gets the return value condition.</summary>
        public bool ReturnValue { get; }

        /// <summary>Initializes the attribute with the specified return value condition.</summary>
        /// <param name="returnValue">
        /// The return value condition. If the method returns this value, the associated parameter may be <see langword="null" />.
        /// </param>
        public MaybeNullWhenAttribute(bool returnValue)
        {
            // If the method returns this value, the argument may be null.
            ReturnValue = returnValue;
        }
    }
}
