using System;

namespace FennoTor.Halcon.Annotations
{
    /// <summary>
    ///     Indicates that the value of the marked element could be <c>null</c> sometimes,
    ///     so checking for <c>null</c> is required before its usage.
    /// </summary>
    /// <example><code>
    /// [CanBeNull] public object Test() { return null; }
    /// public void UseTest() {
    ///   var p = Test();
    ///   var s = p.ToString(); // Warning: Possible 'System.NullReferenceException'
    /// }
    /// </code></example>
    [AttributeUsage(
      AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
      AttributeTargets.Parameter | AttributeTargets.Delegate)]
    public sealed class CanBeNullAttribute : Attribute { }

    /// <summary>
    ///     Indicates that the value of the marked element could never be <c>null</c>.
    /// </summary>
    /// <example><code>
    /// [NotNull] public object Foo() {
    ///   return null; // Warning: Possible 'null' assignment
    /// }
    /// </code></example>
    [AttributeUsage(
      AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
      AttributeTargets.Parameter | AttributeTargets.Delegate)]
    public sealed class NotNullAttribute : Attribute { }

    /// <summary>
    ///     Can be applied to symbols of types derived from System.Collections.IEnumerable as well as to symbols of Task
    ///     and Lazy classes to indicate that the value of a collection item, of the Task.Result property or of the Lazy.Value property can never be null.
    /// </summary>
    /// <remarks>
    ///     Applying this attribute to a callable symbol (method, constructor, local function, or property getter) means
    ///     that the callable returns a non-null enumerable, a non-null completed task or a task with a non-null result, a non-null lazy value, respectively.
    /// </remarks>
    /// <example><code>
    /// [ItemNotNull]
    /// public IEnumerable&lt;string&gt; Test() {
    ///   // ...
    /// }
    /// 
    /// public void UseTest() {
    ///   var books = Test();
    ///   foreach (var book in books) {
    ///     if (book != null) // Warning: Expression is always true
    /// }
    /// </code></example>
    /// <seealso cref="CanBeNullAttribute"/>
    [AttributeUsage(
      AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field |
      AttributeTargets.Parameter | AttributeTargets.Delegate)]
    public sealed class ItemNotNullAttribute : Attribute { }

    /// <summary>
    ///     Can be applied to symbols of types derived from System.Collections.IEnumerable as well as to symbols of Task and Lazy classes to indicate that the value of a collection item, of the Task.Result property or of the Lazy.Value property can be null.
    /// </summary>
    /// <seealso cref="ItemNotNullAttribute"/>
    [AttributeUsage(
      AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field |
      AttributeTargets.Parameter | AttributeTargets.Delegate)]
    public sealed class ItemCanBeNullAttribute : Attribute { }

    /// <summary>
    ///     Indicates that the marked method builds string by format pattern and (optional) arguments.
    ///     Parameter, which contains format string, should be given in constructor. The format string
    ///     should be in <see cref="string.Format(IFormatProvider,string,object[])"/>-like form.
    /// </summary>
    /// <example><code>
    /// [StringFormatMethod("message")]
    /// public void ShowError(string message, params object[] args) { /* do something */ }
    /// public void Foo() {
    ///   ShowError("Failed: {0}"); // Warning: Non-existing argument in format string
    /// }
    /// </code></example>
    [AttributeUsage(
      AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property |
      AttributeTargets.Delegate)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <param name="formatParameterName">
        ///     Specifies which parameter of an annotated method should be treated as format-string
        /// </param>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            // Only the parameter name is stored; nothing checks that the annotated method has a
            // parameter of that name.
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// Private setters make these attribute properties read-only after construction from
        /// outside the class.
        /// </summary>
        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    ///     For a parameter that is expected to be one of the limited set of values.
    ///     Specify fields of which type should be used as values for this parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property)]
    public sealed class ValueProviderAttribute : Attribute
    {
        /// <summary>
        /// Name is stored unchecked; the [NotNull] on the property states a contract but does not
        /// enforce it.
        /// </summary>
        public ValueProviderAttribute(string name)
        {
            Name = name;
        }

        [NotNull]
        public string Name { get; private set; }
    }

    /// <summary>
    /// Carries no data; only its presence on a parameter matters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        /// <summary>
        /// With this constructor ParameterName stays null.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute() { }
        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        /// <summary>
        /// Null unless the string constructor was used.
        /// </summary>
        public string ParameterName { get; private set; }
    }

    /// <summary>
    ///     Describes dependency between method input and output.
    /// </summary>
    /// <syntax>
    /// <p>Function Definition Table syntax:</p>
    /// <list>
    /// <item>FDT     ::= FDTRow [;FDTRow]*</item>
    /// <item>FDTRow  ::= Input =&gt; Output | Output &lt;= Input</item>
    /// <item>Input   ::= ParameterName: Value [, Input]*</item>
    /// <item>Output  ::= [ParameterName: Value]* {halt|stop|void|nothing|Value}</item>
    /// <item>Value   ::= true | false | null | notnull | canbenull</item>
    /// </list>
    /// If method has single input parameter, it's name could be omitted.<br/>
    /// Using <c>halt</c> (or <c>void</c>/<c>nothing</c>, which is the same) 
    /// for method output means that the methos doesn't return normally.<br/>
    /// <c>canbenull</c> annotation is only applicable for output parameters.<br/>
    /// You can use multiple [ContractAnnotation] for each FDT row, or use single attribute
    /// with rows separated by semicolon.<br/>
    /// </syntax>
    /// <examples><list>
    /// <item><code>[ContractAnnotation("=&gt; halt")]</code> indicates that method is assertion method, i.e. it throws exception when condition parameter is false</item>
    /// <item><code>[ContractAnnotation("s:null =&gt; true")]</code> indicates that method returns true, when a parameter <c>s</c> is null, and false otherwise</item>
    /// <item><code>[ContractAnnotation("s:null =&gt; true; =&gt; false")]</code> indicates that method returns false, when a parameter <c>s</c> is not null, and true otherwise</item>
    /// <item><code>[ContractAnnotation("null =&gt; null; notnull =&gt; notnull")]</code> indicates that method returns null if a parameter <c>s</c> is null, and not null otherwise</item>
    /// <item><code>[ContractAnnotation("s:null=&gt; true; notnull =&gt; false")]</code> - the same as previous</item>
    /// <item><code>[ContractAnnotation("s:null=&gt; ignore; notnull =&gt; false")]</code> - method doesn't return</item>
    /// </list></examples>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContractAnnotationAttribute : Attribute
    {
        /// <summary>
        /// Shorthand for forceFullStates = false.
        /// </summary>
        public ContractAnnotationAttribute([NotNull]string contract)
          : this(contract, false) { }

        /// <summary>
        /// The contract text is stored as given, unparsed; a malformed row is not detected here.
        /// Several of these attributes can mark one method, since AllowMultiple is true.
        /// </summary>
        public ContractAnnotationAttribute([NotNull]string contract, bool forceFullStates)
        {
            Contract = contract;
            ForceFullStates = forceFullStates;
        }

        /// <summary>
        /// May be null despite the [NotNull] on the constructor parameter, since no check is made.
        /// </summary>
        public string Contract { get; private set; }

        /// <summary>
        /// False unless the two-argument constructor was given true.
        /// </summary>
        public bool ForceFullStates { get; private set; }
    }

    /// <summary>
    ///     Indicates that marked element should be localized or not.
    /// </summary>
    /// <example><code>
    /// [LocalizationRequiredAttribute(true)]
    /// public class Foo {
    ///   private string str = "my string"; // Warning: Localizable string
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// The parameterless form means localisation is required.
        /// </summary>
        public LocalizationRequiredAttribute()
          : this(true) { }

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        public bool Required { get; private set; }
    }

    /// <summary>
    ///     Indicates that the value of the marked type (or its derivatives)
    ///     cannot be compared using '==' or '!=' operators and <c>Equals()</c>
    ///     should be used instead. However, using '==' or '!=' for comparison
    ///     with <c>null</c> is always permitted.
    /// </summary>
    /// <example><code>
    /// [CannotApplyEqualityOperator]
    /// class NoEquality { }
    /// class UsesNoEquality {
    ///   public void Test() {
    ///     var ca1 = new NoEquality();
    ///     var ca2 = new NoEquality();
    ///     if (ca1 != null) { // OK
    ///       bool condition = ca1 == ca2; // Warning
    ///     }
    ///   }
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute { }

    /// <summary>
    ///     When applied to a target attribute, specifies a requirement for any type marked
    ///     with the target attribute to implement or inherit specific type or types.
    /// </summary>
    /// <example><code>
    /// [BaseTypeRequired(typeof(IComponent)] // Specify requirement
    /// public class ComponentAttribute : Attribute { }
    /// 
    /// [Component] // ComponentAttribute requires implementing IComponent interface
    /// public class MyComponent : IComponent { }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// This attribute is itself marked with BaseTypeRequired(typeof(Attribute)), so types it
        /// marks must derive from Attribute. AllowMultiple lets one attribute require several base
        /// types. baseType is not checked for null.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        [NotNull]public Type BaseType { get; private set; }
    }

    /// <summary>
    ///     Indicates that the marked symbol is used implicitly (e.g. via reflection, in external library),
    ///     so this symbol will not be marked as unused (as well as by other usage inspections).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
        /// <summary>
        /// Every overload forwards to the two-flag constructor; a flag left out takes its Default
        /// member.
        /// </summary>
        public UsedImplicitlyAttribute()
          : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default) { }

        public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags)
          : this(useKindFlags, ImplicitUseTargetFlags.Default) { }

        public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags)
          : this(ImplicitUseKindFlags.Default, targetFlags) { }

        public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
        {
            UseKindFlags = useKindFlags;
            TargetFlags = targetFlags;
        }

        public ImplicitUseKindFlags UseKindFlags { get; private set; }

        public ImplicitUseTargetFlags TargetFlags { get; private set; }
    }
}
