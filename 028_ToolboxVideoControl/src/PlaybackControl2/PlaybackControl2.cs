namespace Toolbox.VideoControl.PlaybackControl2
{
    // The namespace is imported by ralvaTra.Signum.ViewModels (034) without using any of its
    // types; a namespace is only visible to other assemblies when it holds a type.
    internal static class NamespaceMarker
    {
    }
}
