/*
 * Loads a texture from a file for the resource manager base by asking FindTextureType which
 * texture target the file holds and dispatching to the matching loader. The 2D loader decodes the
 * file into a bitmap, uploads it as level 0 of an RGBA8 texture and builds mipmaps from it.
 */
using System;
using MELDEREL.Core.Resources;
using OpenTK.Graphics.OpenGL;
using MELDEREL.Graphics.Textures;

namespace MELDEREL.Graphics.Managers
{
    public class TextureManager : ResourceManager<TextureObject>
    {
        protected override TextureObject LoadFromFile(string fileName)
        {
            switch (this.FindTextureType(fileName))
            {
                case TextureTarget.Texture1D:
                    return LoadTexture1D(fileName);
                case TextureTarget.Texture2D:
                    return LoadTexture2D(fileName);
                case TextureTarget.Texture3D:
                    return LoadTexture3D(fileName);
                case TextureTarget.TextureCubeMap:
                    return LoadTextureCube(fileName);
                default:
                    // Thrown for any target without a loader case.
                    throw new InvalidOperationException();
            }
        }

        private TextureObject LoadTexture1D(string fileName)
        {
            throw new NotImplementedException();
        }

        private Texture2D LoadTexture2D(string fileName)
        {
            using var bitmap = new System.Drawing.Bitmap(fileName);
            // With numMipMaps 0 only level 0 is allocated, at exactly the bitmap size, so
            // SetImage's size check passes.
            var texture = new Texture2D(bitmap.Width, bitmap.Height, InternalFormat.Rgba8, 0);
            texture.SetImage(bitmap, 0);
            // Must follow SetImage, since the mip levels are derived from the uploaded level 0.
            texture.GenerateMipmaps();
            // Replaces the constructor's Linear filter so sampling uses the generated mip levels.
            texture.MinFilter = TextureMinFilter.LinearMipmapLinear;
            return texture;
        }

        private TextureObject LoadTexture3D(string fileName)
        {
            throw new NotImplementedException();
        }

        private TextureObject LoadTextureCube(string fileName)
        {
            throw new NotImplementedException();
        }

        private TextureTarget FindTextureType(string fileName)
        {
            return TextureTarget.Texture2D;
        }
    }
}
