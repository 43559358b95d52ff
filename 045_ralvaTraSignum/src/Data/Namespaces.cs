// Namespaces that files of this assembly import (using ...;) but take no type from, and that no
// assembly defines. An internal type in each keeps the namespace in the assembly so those using
// lines compile.
namespace ralvaTra.Patient.Extensions.Data.Processors { internal static class NamespaceAnchor { } }
namespace ralvaTra.Patient.Extensions.Enums { internal static class NamespaceAnchor { } }
namespace ralvaTra.Patient.Controller { internal static class NamespaceAnchor { } }
namespace Toolbox.Utils.Structs { internal static class NamespaceAnchor { } }
namespace Toolbox.PellaNix.Interfaces { internal static class NamespaceAnchor { } }
namespace Toolbox.Library { internal static class NamespaceAnchor { } }
namespace Toolbox.Common { internal static class NamespaceAnchor { } }
namespace Toolbox.FileFormats { internal static class NamespaceAnchor { } }
namespace MaQC { internal static class NamespaceAnchor { } }
namespace Elleria.VitalSigns.Montages { internal static class NamespaceAnchor { } }
namespace Signum.VitalSigns.CMS { internal static class NamespaceAnchor { } }
namespace Signum.Data { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.CMS { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Videos { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Data.Base { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Data.EntityManager { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Data.Extensions { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Data.FilteringDomain { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Data.Managers { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Data.Properties { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Data.Recording { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Data.Templates { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Data.DataConverters { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Data.Filters { internal static class NamespaceAnchor { } }
namespace ralvaTra.Signum.Data.CommonTypes { internal static class NamespaceAnchor { } }
