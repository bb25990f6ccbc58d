// A stand-in for the Unity engine (no engine on these machines). The client imports these two
// namespaces but calls nothing in them; a namespace exists for a referencing assembly only when
// it holds a type, so each holds one empty marker.
namespace UnityEngine.SceneManagement
{
    internal static class NamespaceMarker { }
}

namespace UnityEditor.SceneManagement
{
    internal static class NamespaceMarker { }
}
