// Stand-in for Unity's UnityEngine.ImageConversion: LoadImage takes the size from a PNG file's header (the pixels are
// not decoded: art is not drawn here).
namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>False, and the texture unchanged, when the data is not a PNG image.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < signature.Length; i++)
            {
                if (data[i] != signature[i]) return false;
            }
            tex.width = ReadInt(data, 16);
            tex.height = ReadInt(data, 20);
            return true;
        }

        static int ReadInt(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
