// Stand-in for the SimpleITK Unity integration: FileLoader imports its namespace and uses none of it.
namespace SimpleITKUnity
{
    internal static class SimpleITKNamespace
    {
    }
}
