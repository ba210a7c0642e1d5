/*
 * Declares enums and a marker attribute that describe code to static analysis tools; they carry no
 * logic of their own and only hold flag or option values.
 */
using System;

namespace CalraNix.Annotations
{
    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3,
    }

    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// Value 6 is the 2 bit of ModifyExistingContent plus a 4 bit, so a flags test for
        /// ModifyExistingContent also matches UpdatedContent.
        /// </summary>
        UpdatedContent = 6,
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Combines bits 1, 2 and 4 into 7; InstantiatedNoFixedConstructorSignature (8) is left out
        /// of the default.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithInheritors = 4,
        /// <summary>
        /// Itself (1) plus Members (2) gives 3; WithInheritors (4) is not included.
        /// </summary>
        WithMembers = Itself | Members,
    }

    /// <summary>
    /// Marks the method that raises PropertyChanged, for code analysis; it has no effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
