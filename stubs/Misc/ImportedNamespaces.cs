// Stands in for namespaces the game's files import without using anything from them:
// DG.Tweening (DOTween), UnityEngine.Networking (UnityWebRequest), UnityEngine.Serialization (FormerlySerializedAs).
// A namespace exists for `using` only when it holds a type, so each holds one marker class.

namespace DG.Tweening
{
    public static class TweeningStandIn { }
}

namespace UnityEngine.Networking
{
    public static class NetworkingStandIn { }
}

namespace UnityEngine.Serialization
{
    public static class SerializationStandIn { }
}
