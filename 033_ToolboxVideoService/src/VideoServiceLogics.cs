// Toolbox.VideoServiceLogics is imported by 006, 007, 013, 021 and 034, which use nothing from it;
// this type keeps the namespace defined for them.
namespace Toolbox.VideoServiceLogics
{
    internal static class NamespaceAnchor
    {
    }
}
