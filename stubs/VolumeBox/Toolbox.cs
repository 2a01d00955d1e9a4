// Stand-in for VolumeBox's Toolbox asset: MrManager imports its namespace and uses none of it.
namespace VolumeBox.Toolbox
{
    internal static class ToolboxNamespace
    {
    }
}
