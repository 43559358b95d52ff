// Namespaces that files of this assembly import (using ...;) but take no type from, and that no
// assembly defines. An internal type in each keeps the namespace in the assembly so those using
// lines compile.
namespace ralvaTra.Signum.Data.Events { internal static class NamespaceAnchor { } }
namespace Toolbox.Utils.StreamExtensions { internal static class NamespaceAnchor { } }
