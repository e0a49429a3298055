// Stand-in for the XNA Content Pipeline, which can't run on these machines: reads the game's content
// sources (src/Content: the asset list, the GLSL effects, the song file) and writes every .xnb the game
// loads, in the formats MonoGame 3.8's content readers read. Missing art is a blank placeholder.
//
// Usage: ContentBuilder <content source folder> <output folder>
using System;
using System.Globalization;
using System.IO;

namespace ContentBuilder
{
    static class Program
    {
        #region Fields

        private static string mSource;
        private static string mOutput;

        #endregion

        #region Entry

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ContentBuilder <content source folder> <output folder>");
                return 1;
            }
            mSource = args[0];
            mOutput = args[1];

            string listPath = Path.Combine(mSource, "assets.txt");
            string[] lines = File.ReadAllLines(listPath);
            ModelWriter model = null;
            int count = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] fields = line.Split('|');
                if (fields.Length != 3)
                {
                    Console.Error.WriteLine(listPath + "(" + (i + 1) + "): expected \"type | name | parameters\"");
                    return 1;
                }
                string type = fields[0].Trim();
                string name = fields[1].Trim();
                string[] values = fields[2].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                if (type == "bone" || type == "child")
                {
                    model.AddBone(name, Vector(values, 0), type == "child");
                    continue;
                }
                if (model != null)
                {
                    model.Save();
                    model = null;
                }

                string path = OutputPath(name);
                switch (type)
                {
                    case "texture": WriteTexture(path, values); break;
                    case "font": FontWriter.Write(path, Int(values[0])); break;
                    case "sound": WriteSound(path, Float(values[0])); break;
                    case "song": WriteSong(path, values[0]); break;
                    case "effect": EffectWriter.Write(path, Path.Combine(mSource, Local(values[0]))); break;
                    case "model": model = new ModelWriter(path, name, values); break;
                    default:
                        Console.Error.WriteLine(listPath + "(" + (i + 1) + "): unknown type " + type);
                        return 1;
                }
                count++;
            }
            if (model != null)
            {
                model.Save();
            }
            Console.WriteLine("ContentBuilder: " + count + " assets written to " + mOutput);
            return 0;
        }

        #endregion

        #region Parsing

        /// <summary>An asset name as the game loads it: backslashes become folders.</summary>
        public static string OutputPath(string name)
        {
            return Path.Combine(mOutput, Local(name)) + ".xnb";
        }

        public static string Local(string name)
        {
            return name.Replace('\\', Path.DirectorySeparatorChar);
        }

        public static float Float(string value)
        {
            return float.Parse(value, CultureInfo.InvariantCulture);
        }

        public static int Int(string value)
        {
            return int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static float[] Vector(string[] values, int start)
        {
            return new[] { Float(values[start]), Float(values[start + 1]), Float(values[start + 2]) };
        }

        /// <summary>#RRGGBB or #RRGGBBAA.</summary>
        public static byte[] Color(string value)
        {
            byte[] color = { 0, 0, 0, 255 };
            for (int i = 0; i < (value.Length - 1) / 2; i++)
            {
                color[i] = byte.Parse(value.Substring(1 + i * 2, 2), NumberStyles.HexNumber);
            }
            return color;
        }

        #endregion

        #region Textures, sounds and songs

        /// <summary>
        /// "width height #colour" one plain colour; "disc" keeps only the disc inside the image, "discs
        /// columns rows" one disc per cell of a sprite sheet. Colours are stored premultiplied, as the
        /// pipeline's texture processor stores them.
        /// </summary>
        private static void WriteTexture(string path, string[] values)
        {
            int width = Int(values[0]);
            int height = Int(values[1]);
            byte[] color = Color(values[2]);
            int columns = 0;
            int rows = 0;
            if (values.Length > 3)
            {
                columns = values[3] == "disc" ? 1 : Int(values[4]);
                rows = values[3] == "disc" ? 1 : Int(values[5]);
            }

            byte[] rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    bool inside = true;
                    if (columns > 0)
                    {
                        float cellWidth = (float)width / columns;
                        float cellHeight = (float)height / rows;
                        float u = ((x + 0.5f) % cellWidth) / cellWidth * 2 - 1;
                        float v = ((y + 0.5f) % cellHeight) / cellHeight * 2 - 1;
                        inside = u * u + v * v <= 1;
                    }
                    if (inside)
                    {
                        int i = (y * width + x) * 4;
                        rgba[i] = (byte)(color[0] * color[3] / 255);
                        rgba[i + 1] = (byte)(color[1] * color[3] / 255);
                        rgba[i + 2] = (byte)(color[2] * color[3] / 255);
                        rgba[i + 3] = color[3];
                    }
                }
            }
            Xnb.Save(path, new[] { Xnb.Texture2DReader }, 0, writer =>
            {
                writer.Write7BitEncodedInt(1);
                Xnb.WriteTexture(writer, width, height, rgba);
            });
        }

        /// <summary>Silent mono 16-bit PCM at 22050 Hz, "seconds" long.</summary>
        private static void WriteSound(string path, float seconds)
        {
            const int rate = 22050;
            int samples = (int)(rate * seconds);
            Xnb.Save(path, new[] { Xnb.SoundEffectReader }, 0, writer =>
            {
                writer.Write7BitEncodedInt(1);
                // WAVEFORMATEX: PCM, 1 channel, rate, bytes per second, block align, bits, extra size.
                writer.Write(18);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(rate);
                writer.Write(rate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write((short)0);
                writer.Write(samples * 2);
                writer.Write(new byte[samples * 2]);
                writer.Write(0);
                writer.Write(samples);
                writer.Write((int)(seconds * 1000));
            });
        }

        /// <summary>
        /// A song is the path of its .ogg file relative to the .xnb, and its length; the .ogg (a file
        /// of the content sources, five minutes of silence) is copied to the same place in the output.
        /// </summary>
        private static void WriteSong(string path, string ogg)
        {
            string source = Path.Combine(mSource, Local(ogg));
            string target = Path.Combine(mOutput, Local(ogg));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target, true);

            string relative = Path.GetRelativePath(Path.GetDirectoryName(path), target).Replace('\\', '/');
            Xnb.Save(path, new[] { Xnb.SongReader, Xnb.Int32Reader }, 0, writer =>
            {
                writer.Write7BitEncodedInt(1);
                writer.Write(relative);
                writer.Write7BitEncodedInt(2);
                writer.Write(300000);
            });
        }

        #endregion
    }
}
