/*
 * Texture wrap modes and a loader that loads and unloads page textures.
 */
namespace Spine
{
    public enum TextureWrap
    {
        MirroredRepeat,
        ClampToEdge,
        Repeat
    }

    public interface TextureLoader
    {
        void Load(AtlasPage page, string path);
        void Unload(object texture);
    }
}
