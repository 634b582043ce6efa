using System;

namespace FendeVio.Modules.Main.Annotations
{
    /// <summary>
    /// ModifyExistingContent and UpdatedContent share bit 0b10, so an UpdatedContent value also
    /// tests positive for ModifyExistingContent.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        None = 0b00,
        Read = 0b01,
        ModifyExistingContent = 0b10,
        UpdatedContent = 0b110, // Include ModifyExistingContent and add ability for adding and removing items.
    }

    public enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to true.
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to false.
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to null value.
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to not null value.
        /// </summary>
        IS_NOT_NULL = 3,
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 0b0111: Access, Assign and fixed-signature instantiation, leaving out
        /// InstantiatedNoFixedConstructorSignature.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 0b0001,
        Assign = 0b0010,
        InstantiatedWithFixedConstructorSignature = 0b0100,
        InstantiatedNoFixedConstructorSignature = 0b1000,
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself (0b01); WithMembers is 0b11.
        /// </summary>
        Default = Itself,
        Itself = 0b01,
        Members = 0b10,
        WithMembers = Itself | Members,
    }
}
