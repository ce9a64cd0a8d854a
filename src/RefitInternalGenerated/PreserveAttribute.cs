/*
 * Declares a marker attribute the Xamarin linker recognises by its name, PreserveAttribute, so
 * anything it marks survives linking.
 */
#pragma warning disable
namespace RefitInternalGenerated
{
    /// <summary>
    /// With no access modifier the class is internal, so each assembly that needs it carries its
    /// own copy; the usage list lets it mark types and most kinds of member.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Generated code.")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.AttributeUsage(
          global::System.AttributeTargets.Class
        | global::System.AttributeTargets.Constructor
        | global::System.AttributeTargets.Method
        | global::System.AttributeTargets.Property
        | global::System.AttributeTargets.Field
        | global::System.AttributeTargets.Event
        | global::System.AttributeTargets.Interface
        | global::System.AttributeTargets.Delegate
        | global::System.AttributeTargets.Enum
        | global::System.AttributeTargets.Struct)]
    sealed class PreserveAttribute : global::System.Attribute
    {
        // Fields
        public bool AllMembers;
        /// <summary>
        /// Following the linker's convention, Conditional keeps a member only if its declaring type
        /// is kept, while AllMembers keeps every member of a marked type.
        /// </summary>
        public bool Conditional;
    }
}
#pragma warning restore
