using System.Globalization;
using System.Resources;

[global::System.Diagnostics.DebuggerNonUserCode]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
sealed class ResourceStrings
{
    static ResourceManager resourceMan;
    static CultureInfo resourceCulture;
    internal ResourceStrings() { }
    internal static ResourceManager GetResourceManager() => resourceMan ?? (resourceMan = new ResourceManager(StringResolver.Decode(1224112963), typeof(ResourceStrings).Assembly));
    internal static global::System.Globalization.CultureInfo GetResourceCulture() => resourceCulture;
    internal static void SetResourceCulture(CultureInfo value) => resourceCulture = value;
}
