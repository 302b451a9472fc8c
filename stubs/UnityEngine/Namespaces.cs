// Stand-in for Unity's UnityEngine (the part of the engine API this project calls), written for this build:
// namespaces the project only imports; each needs one type to exist from another assembly.
namespace UnityEngine.Networking { internal static class Placeholder { } }

namespace Unity.Collections.LowLevel.Unsafe { internal static class Placeholder { } }
