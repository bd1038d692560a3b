// Stands in for the platform framework (I4Framework.ModuleInfo): the host's descriptor of a loaded module.
namespace I4Framework
{
    public class ModuleInfo { }
}
