// Stand-in for the XNA Content Pipeline's effect processor: packs an effect written in GLSL
// (src/Content/Effects) into MonoGame's MGFX container, version 10, profile 0 (OpenGL), inside an
// .xnb for the EffectReader.
//
// The source is plain GLSL with "//!" lines that describe the effect:
//   //! technique NAME                  the technique (one pass)
//   //! matrix|vector3|float NAME BUFFER INDEX
//                                        a parameter stored in the constant buffer BUFFER (a GLSL
//                                        "uniform vec4 BUFFER[n]") from vec4 number INDEX on
//   //! texture NAME SLOT                 a texture parameter, read through "uniform sampler2D NAME"
//   //! attribute NAME USAGE INDEX        a vertex attribute and its VertexElementUsage
//   //! vertex, //! pixel                 the GLSL of each stage follows
// A constant buffer or sampler belongs to the stage whose GLSL names it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentBuilder
{
    static class EffectWriter
    {
        #region Fields

        private const int MGFX_SIGNATURE = 0x5846474D;
        private static readonly string[] USAGES =
        {
            "Position", "Color", "TextureCoordinate", "Normal", "Binormal", "Tangent",
        };

        private class Parameter
        {
            public string mName;
            public string mKind;
            public string mBuffer;
            public int mIndex;
        }

        #endregion

        #region Writing

        public static void Write(string path, string source)
        {
            string technique = null;
            List<Parameter> parameters = new List<Parameter>();
            List<string[]> attributes = new List<string[]>();
            StringBuilder vertex = new StringBuilder();
            StringBuilder pixel = new StringBuilder();
            StringBuilder stage = null;
            foreach (string line in File.ReadAllLines(source))
            {
                if (!line.StartsWith("//!"))
                {
                    if (stage != null)
                    {
                        stage.Append(line).Append('\n');
                    }
                    continue;
                }
                string[] words = line.Substring(3).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                switch (words[0])
                {
                    case "technique": technique = words[1]; break;
                    case "vertex": stage = vertex; break;
                    case "pixel": stage = pixel; break;
                    case "attribute": attributes.Add(words); break;
                    case "texture":
                        parameters.Add(new Parameter { mName = words[1], mKind = words[0], mIndex = Program.Int(words[2]) });
                        break;
                    default:
                        parameters.Add(new Parameter { mName = words[1], mKind = words[0], mBuffer = words[2], mIndex = Program.Int(words[3]) });
                        break;
                }
            }

            // Constant buffers in order of first mention.
            List<string> buffers = new List<string>();
            foreach (Parameter p in parameters)
            {
                if (p.mBuffer != null && !buffers.Contains(p.mBuffer))
                {
                    buffers.Add(p.mBuffer);
                }
            }

            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Header: signature, version, profile, the key MonoGame caches the effect under.
                writer.Write(MGFX_SIGNATURE);
                writer.Write((byte)10);
                writer.Write((byte)0);
                writer.Write((int)Crc(File.ReadAllBytes(source)));

                // Constant buffers: name, size in bytes, (parameter index, byte offset) of each member.
                writer.Write(buffers.Count);
                foreach (string buffer in buffers)
                {
                    int vectors = 0;
                    List<int> members = new List<int>();
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        if (parameters[i].mBuffer == buffer)
                        {
                            members.Add(i);
                            vectors = Math.Max(vectors, parameters[i].mIndex + (parameters[i].mKind == "matrix" ? 4 : 1));
                        }
                    }
                    writer.Write(buffer);
                    writer.Write((short)(vectors * 16));
                    writer.Write(members.Count);
                    foreach (int i in members)
                    {
                        writer.Write(i);
                        writer.Write((ushort)(parameters[i].mIndex * 16));
                    }
                }

                // Shader 0 is the vertex stage, shader 1 the pixel stage.
                writer.Write(2);
                WriteShader(writer, true, vertex.ToString(), parameters, buffers, attributes);
                WriteShader(writer, false, pixel.ToString(), parameters, buffers, attributes);

                writer.Write(parameters.Count);
                foreach (Parameter p in parameters)
                {
                    // EffectParameterClass, EffectParameterType, rows, columns.
                    int[] shape;
                    switch (p.mKind)
                    {
                        case "matrix": shape = new[] { 2, 3, 4, 4 }; break;
                        case "vector3": shape = new[] { 1, 3, 1, 3 }; break;
                        case "float": shape = new[] { 0, 3, 1, 1 }; break;
                        default: shape = new[] { 3, 7, 0, 0 }; break;
                    }
                    writer.Write((byte)shape[0]);
                    writer.Write((byte)shape[1]);
                    writer.Write(p.mName);
                    writer.Write("");
                    writer.Write(0);
                    writer.Write((byte)shape[2]);
                    writer.Write((byte)shape[3]);
                    writer.Write(0);
                    writer.Write(0);
                    for (int i = 0; i < shape[2] * shape[3]; i++)
                    {
                        writer.Write(0f);
                    }
                }

                // One technique with one pass (vertex shader 0, pixel shader 1, no render states).
                writer.Write(1);
                writer.Write(technique);
                writer.Write(0);
                writer.Write(1);
                writer.Write("P0");
                writer.Write(0);
                writer.Write(0);
                writer.Write(1);
                writer.Write(false);
                writer.Write(false);
                writer.Write(false);

                writer.Write(MGFX_SIGNATURE);
            }
            byte[] mgfx = stream.ToArray();

            Xnb.Save(path, new[] { Xnb.EffectReader }, 0, writer =>
            {
                writer.Write7BitEncodedInt(1);
                writer.Write(mgfx.Length);
                writer.Write(mgfx);
            });
        }

        private static void WriteShader(BinaryWriter writer, bool isVertex, string glsl, List<Parameter> parameters,
            List<string> buffers, List<string[]> attributes)
        {
            writer.Write(isVertex);
            byte[] code = Encoding.ASCII.GetBytes(glsl);
            writer.Write(code.Length);
            writer.Write(code);

            List<int> samplers = new List<int>();
            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].mKind == "texture" && glsl.Contains(parameters[i].mName))
                {
                    samplers.Add(i);
                }
            }
            writer.Write((byte)samplers.Count);
            foreach (int i in samplers)
            {
                // Sampler2D, texture slot, sampler slot, no sampler state of its own, name, parameter.
                writer.Write((byte)0);
                writer.Write((byte)parameters[i].mIndex);
                writer.Write((byte)parameters[i].mIndex);
                writer.Write(false);
                writer.Write(parameters[i].mName);
                writer.Write((byte)i);
            }

            List<int> used = new List<int>();
            for (int i = 0; i < buffers.Count; i++)
            {
                if (glsl.Contains(buffers[i]))
                {
                    used.Add(i);
                }
            }
            writer.Write((byte)used.Count);
            foreach (int i in used)
            {
                writer.Write((byte)i);
            }

            // Vertex attributes: name, VertexElementUsage, usage index, location (found at link time).
            if (!isVertex)
            {
                writer.Write((byte)0);
                return;
            }
            writer.Write((byte)attributes.Count);
            foreach (string[] attribute in attributes)
            {
                writer.Write(attribute[1]);
                writer.Write((byte)Array.IndexOf(USAGES, attribute[2]));
                writer.Write((byte)Program.Int(attribute[3]));
                writer.Write((short)0);
            }
        }

        /// <summary>CRC-32 of the source: MonoGame caches effects by key, so each needs its own.</summary>
        private static uint Crc(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
                }
            }
            return ~crc;
        }

        #endregion
    }
}
