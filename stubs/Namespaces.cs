// Stand-ins for third-party namespaces that the game's scripts name only in `using` lines
// (InControl, GameAnalytics' GA, HighlightsAndShadows, NinjaDataTypes). Nothing from them is
// called; an empty namespace is not emitted into an assembly, so each holds one internal marker type.

namespace InControl { internal static class NamespaceMarker { } }
namespace GA { internal static class NamespaceMarker { } }
namespace HighlightsAndShadows { internal static class NamespaceMarker { } }
namespace NinjaDataTypes { internal static class NamespaceMarker { } }
