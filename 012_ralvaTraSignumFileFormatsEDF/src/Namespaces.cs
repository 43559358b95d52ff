// Namespaces that files of this assembly import (using ...;) but take no type from, and that no
// assembly defines. An internal type in each keeps the namespace in the assembly so those using
// lines compile.
namespace Signum.Utilities.ExtensionMethods { internal static class NamespaceAnchor { } }
namespace Signum.Common { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Data.Annotation { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Data.Streams { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.FileFormats.EDF.DC.Helpers { internal static class NamespaceAnchor { } }
namespace Toolbox.Utils.IO { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.LittleHelper.Helpers { internal static class NamespaceAnchor { } }
