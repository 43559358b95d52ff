// Namespaces of this assembly that callers import (using SelraLor.Utils; ...) but take no type
// from. An internal type in each keeps the namespace in the assembly so those using lines
// compile. (SelraLor.Misc is left out: 003 has a class SelraLor.Misc.)
namespace SelraLor.Utils { internal static class NamespaceAnchor { } }
namespace SelraLor.Common { internal static class NamespaceAnchor { } }
namespace SelraLor.Config { internal static class NamespaceAnchor { } }
namespace SelraLor.Services { internal static class NamespaceAnchor { } }
namespace SelraLor.Command { internal static class NamespaceAnchor { } }
namespace SelraLor.Command.RequestProcessor { internal static class NamespaceAnchor { } }
