// Stands in for the assets that the scripts only name in usings (QLM, Ookii.Dialogs, SimpleFileBrowser,
// ViveCodeImporter, BitMini.CrossPlatform): a namespace exists for the compiler only through a type, so each holds one.
namespace QLM { internal static class NamespaceMarker { } }
namespace Ookii.Dialogs { internal static class NamespaceMarker { } }
namespace SimpleFileBrowser { internal static class NamespaceMarker { } }
namespace ViveCodeImporter { internal static class NamespaceMarker { } }
namespace BitMini.CrossPlatform { internal static class NamespaceMarker { } }
