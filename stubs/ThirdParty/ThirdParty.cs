// Replacements of two unavailable third-party libraries: Telerik.Reporting's ParameterCollection
// (report parameters by name) and Reinforced.Typings' TsInterface marker attribute.
namespace Telerik.Reporting
{
    public class ParameterCollection : Dictionary<string, object> { }
}

namespace Reinforced.Typings.Attributes
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class TsInterfaceAttribute : Attribute { }
}
