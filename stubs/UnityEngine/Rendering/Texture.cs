// Stand-in for UnityEngine.Texture and Texture2D: blank placeholders with a name and a size; no pixels are kept.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Takes the size from a PNG header; other image bytes keep the current size.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return true;
        }
    }
}
