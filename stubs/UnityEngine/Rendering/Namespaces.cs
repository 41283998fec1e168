// Stand-in for Unity namespaces that some game files import without using anything from them (UnityEngine.Tilemaps,
// UnityEngine.Audio, UnityEngine.LowLevel, UnityEngine.Windows): one declaration each so that the `using` resolves.
namespace UnityEngine.Tilemaps { public class Tilemap : Component { } }
namespace UnityEngine.Audio { public class AudioMixer : Object { } }
namespace UnityEngine.LowLevel { public static class PlayerLoop { } }
namespace UnityEngine.Windows { public static class CrashReporting { } }
