using System;

namespace FennoTor.Halcon.Annotations
{
  /// <summary>
  /// Flags: values can be OR-combined; Default is
  /// Access|Assign|InstantiatedWithFixedConstructorSignature = 7.
  /// </summary>
  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary> Only entity marked with attribute considered used </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    /// <summary> Indicates implicit access to target. A target has to have a getter for such an access </summary>
    Access = 1,
    /// <summary> Indicates implicit assignment to target. A target has to have a setter for such an assignment </summary>
    Assign = 2,
    /// <summary> Entity instantiation in a way that allows values to be passed, requires a constructor</summary>
    InstantiatedWithFixedConstructorSignature = 4,
    /// <summary> Entity instantiation in a way that values can be passed through a settable properties </summary>
    InstantiatedNoFixedConstructorSignature = 8
  }

  /// <summary>
  /// WithMembers is 3, that is Itself|Members.
  /// </summary>
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    /// <summary> Only entity marked with attribute considered used. E.g. it will be a type if attribute is set on type </summary>
    Default = Itself,
    /// <summary> Indicates implicit use of a target it-self </summary>
    Itself = 1,

    /// <summary> Indicates implicit use of a target members </summary>
    Members = 2,

    /// <summary> When combined with <see cref="Itself"/>, indicates that target itself will be considered as used when one of it members is used </summary>
    WithMembers = 3,
  }

  /// <summary>
  /// Indicates how method invocation affects content of the collection
  /// </summary>
  [Flags]
  public enum CollectionAccessType
  {
    /// <summary> Indicates no change for inspected collection </summary>
    None = 0,
    /// <summary> Indicates that collections content could be read </summary>
    Read = 1,
    /// <summary> Indicates that collection content could be added, removed or replaced </summary>
    ModifyExistingContent = 2,
    /// <summary> Indicates that collection content, and collection reference could be changed </summary>
    UpdatedContent = 6
  }

  /// <summary>
  /// Not a flags enum; each value names one expected condition.
  /// </summary>
  public enum AssertionConditionType
  {
    /// <summary> Indicates that marked parameter should be evaluated to true </summary>
    IS_TRUE = 0,
    /// <summary> Indicates that marked parameter should be evaluated to false </summary>
    IS_FALSE = 1,
    /// <summary> Indicates that marked parameter should be evaluated to null value </summary>
    IS_NULL = 2,
    /// <summary> Indicates that marked parameter should be evaluated to not null value </summary>
    IS_NOT_NULL = 3,
  }
}
