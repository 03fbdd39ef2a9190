// Stand-in for namespaces that src/ only imports (audio, music-sync, gif, input and engine packages): each holds an
// internal marker, since a namespace with no type in it is not visible from another assembly.
namespace Fabric { internal static class NamespaceMarker { } }
namespace SonicBloom.Koreo { internal static class NamespaceMarker { } }
namespace SimpleGif { internal static class NamespaceMarker { } }
namespace UnityStandardAssets.CrossPlatformInput { internal static class NamespaceMarker { } }
namespace UnityEngine.Serialization { internal static class NamespaceMarker { } }
namespace UnityEngine.Profiling { internal static class NamespaceMarker { } }
namespace UnityEngine.Animations { internal static class NamespaceMarker { } }
namespace UnityEngine.Rendering { internal static class NamespaceMarker { } }
namespace UnityEngine.Playables { internal static class NamespaceMarker { } }
namespace UnityEngine.SocialPlatforms { internal static class NamespaceMarker { } }
namespace Unity.Rendering { internal static class NamespaceMarker { } }
namespace Unity.Transforms { internal static class NamespaceMarker { } }
namespace Unity.Burst.CompilerServices { internal static class NamespaceMarker { } }
