// Namespaces of this assembly that other parts import (013: .Log, .Extensions; 034: .DataEntity,
// .VideoPreview) without using a type of them. Another assembly sees a namespace only through a type
// in it, so each holds this empty marker.
namespace ralvaTra.Signum.LittleHelper.Log { internal static class NamespaceMarker { } }
namespace ralvaTra.Signum.LittleHelper.Extensions { internal static class NamespaceMarker { } }
namespace ralvaTra.Signum.LittleHelper.DataEntity { internal static class NamespaceMarker { } }
namespace ralvaTra.Signum.LittleHelper.VideoPreview { internal static class NamespaceMarker { } }
