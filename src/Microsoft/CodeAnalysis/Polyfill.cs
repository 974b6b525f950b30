// Stubs required by the C# 11 compiler when targeting netstandard2.1.
namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Internal and sealed, so the attribute type is visible only inside this assembly.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute { }
}
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// At most one instance, on a module.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : System.Attribute
    {
        /// <summary>
        /// Holds the constructor argument unchanged.
        /// </summary>
        public readonly int Version;

        /// <summary>
        /// Copies a into Version.
        /// </summary>
        public RefSafetyRulesAttribute(int a) => Version = a;
    }
}
