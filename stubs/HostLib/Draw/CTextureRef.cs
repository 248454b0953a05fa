// Stand-in of the host's library: a texture is drawn by the host, so a name stands for it here.
namespace VocaluxeLib.Draw
{
    public class CTextureRef
    {
        public readonly string Name;

        public CTextureRef(string name)
        {
            Name = name;
        }
    }
}
