// Stands in for namespaces the game's files import without using anything from them:
// DG.Tweening (DOTween), Stores (store helpers), UnityEngine.Networking (UnityWebRequest),
// UnityEngine.Serialization (FormerlySerializedAs),
// ContentReader (Amanotes content reader), OtherTools, Evvezo.PianoMagicTiles.Util.
// A namespace exists for `using` only when it holds a type, so each holds one marker class.

namespace DG.Tweening
{
    public static class TweeningStandIn { }
}

namespace Stores
{
    public static class StoresStandIn { }
}

namespace UnityEngine.Networking
{
    public static class NetworkingStandIn { }
}

namespace UnityEngine.Serialization
{
    public static class SerializationStandIn { }
}

namespace ContentReader
{
    public static class ContentReaderStandIn { }
}

namespace OtherTools
{
    public static class OtherToolsStandIn { }
}

namespace Evvezo.PianoMagicTiles.Util
{
    public static class PianoMagicTilesUtilStandIn { }
}
