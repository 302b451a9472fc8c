// Stand-ins for DOTween (DG.Tweening) and InControl, written for this .NET build: the game only names
// these namespaces in `using` lines, so each needs one type (internal) to exist in this assembly.
namespace DG.Tweening { internal static class Placeholder { } }

namespace InControl { internal static class Placeholder { } }
