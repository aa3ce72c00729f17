// Stand-in for UnityEngine.Sprite and UnityEngine.U2D.SpriteAtlas: blank placeholder sprites named after what was asked for.
namespace UnityEngine
{
    public class Sprite : Object
    {
        internal Sprite()
        {
        }

        public Texture2D texture { get; internal set; }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        // Unity hands out a new copy of the packed sprite at each call; here a blank one named `name`.
        public Sprite GetSprite(string name) => new Sprite { name = name };
    }
}
