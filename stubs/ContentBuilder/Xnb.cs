// Stand-in for the XNA Content Pipeline: the .xnb container that MonoGame's ContentManager reads
// (header "XNBd", version 5, uncompressed, then the type readers, the asset and its shared resources).
using System;
using System.IO;

namespace ContentBuilder
{
    /// <summary>
    /// Writes the .xnb container that MonoGame's ContentManager reads: a table of type-reader
    /// names, then a body the caller writes, wrapped in a ten-byte header whose size field counts
    /// the whole file.
    /// </summary>
    static class Xnb
    {
        #region Type readers

        public const string Texture2DReader = "Microsoft.Xna.Framework.Content.Texture2DReader, Microsoft.Xna.Framework.Graphics";
        public const string StringReader = "Microsoft.Xna.Framework.Content.StringReader, Microsoft.Xna.Framework";
        public const string Int32Reader = "Microsoft.Xna.Framework.Content.Int32Reader, Microsoft.Xna.Framework";
        public const string CharReader = "Microsoft.Xna.Framework.Content.CharReader, Microsoft.Xna.Framework";
        public const string RectangleReader = "Microsoft.Xna.Framework.Content.RectangleReader, Microsoft.Xna.Framework";
        public const string Vector3Reader = "Microsoft.Xna.Framework.Content.Vector3Reader, Microsoft.Xna.Framework";
        public const string SpriteFontReader = "Microsoft.Xna.Framework.Content.SpriteFontReader, Microsoft.Xna.Framework.Graphics";
        public const string ModelReader = "Microsoft.Xna.Framework.Content.ModelReader, Microsoft.Xna.Framework.Graphics";
        public const string VertexBufferReader = "Microsoft.Xna.Framework.Content.VertexBufferReader, Microsoft.Xna.Framework.Graphics";
        public const string VertexDeclarationReader = "Microsoft.Xna.Framework.Content.VertexDeclarationReader, Microsoft.Xna.Framework.Graphics";
        public const string IndexBufferReader = "Microsoft.Xna.Framework.Content.IndexBufferReader, Microsoft.Xna.Framework.Graphics";
        public const string BasicEffectReader = "Microsoft.Xna.Framework.Content.BasicEffectReader, Microsoft.Xna.Framework.Graphics";
        public const string EffectReader = "Microsoft.Xna.Framework.Content.EffectReader, Microsoft.Xna.Framework.Graphics";
        public const string SoundEffectReader = "Microsoft.Xna.Framework.Content.SoundEffectReader, Microsoft.Xna.Framework";
        public const string SongReader = "Microsoft.Xna.Framework.Content.SongReader, Microsoft.Xna.Framework";

        public static string ListReader(string element)
        {
            return "Microsoft.Xna.Framework.Content.ListReader`1[[" + element + "]]";
        }

        #endregion

        #region Writing

        /// <summary>
        /// Writes one .xnb: the readers are listed in order, so an object written with reader i
        /// starts with the 7-bit number i + 1. The body writes the asset, then the shared resources.
        /// </summary>
        public static void Save(string path, string[] readers, int sharedResources, Action<BinaryWriter> body)
        {
            MemoryStream content = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(content))
            {
                writer.Write7BitEncodedInt(readers.Length);
                foreach (string reader in readers)
                {
                    writer.Write(reader);
                    writer.Write(0);
                }
                writer.Write7BitEncodedInt(sharedResources);
                body(writer);
            }
            byte[] bytes = content.ToArray();

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (BinaryWriter file = new BinaryWriter(File.Create(path)))
            {
                // The flags byte is always zero, so the output is never compressed, whereas the
                // real pipeline can compress its content.
                file.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', 5, 0 });
                file.Write(10 + bytes.Length);
                file.Write(bytes);
            }
        }

        /// <summary>SurfaceFormat.Color, one mip level, RGBA bytes.</summary>
        public static void WriteTexture(BinaryWriter writer, int width, int height, byte[] rgba)
        {
            writer.Write(0);
            writer.Write(width);
            writer.Write(height);
            writer.Write(1);
            writer.Write(rgba.Length);
            writer.Write(rgba);
        }

        #endregion
    }
}
