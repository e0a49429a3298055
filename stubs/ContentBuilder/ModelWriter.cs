// Stand-in for the XNA Content Pipeline's model processor: one simple closed shape (a box or a sphere)
// as one mesh with one part and a BasicEffect material, plus the model's named locator bones, in the
// Model format MonoGame reads. Vertices carry position, normal, texture coordinate, tangent and binormal.
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentBuilder
{
    class ModelWriter
    {
        #region Fields

        private const int VERTEX_STRIDE = 56;

        private readonly string mPath;
        private readonly string mRootName;
        private readonly string mTexture;
        private readonly List<string> mBoneNames = new List<string>();
        private readonly List<float[]> mBonePositions = new List<float[]>();
        private readonly List<int> mBoneParents = new List<int>();
        private readonly List<float> mVertices = new List<float>();
        private readonly List<ushort> mIndices = new List<ushort>();

        #endregion

        #region Constructor

        /// <summary>
        /// "box hx hy hz [at x y z]" (half sizes) or "sphere radius slices stacks [inward]", then
        /// optionally "texture name": the BasicEffect's texture, an asset of its own.
        /// </summary>
        public ModelWriter(string path, string name, string[] values)
        {
            mPath = path;
            mRootName = name.Substring(name.LastIndexOf('\\') + 1);
            int next = 4;
            if (values[0] == "box")
            {
                float[] centre = { 0, 0, 0 };
                if (values.Length > next && values[next] == "at")
                {
                    centre = Program.Vector(values, next + 1);
                    next += 4;
                }
                AddBox(Program.Vector(values, 1), centre);
            }
            else
            {
                bool inward = values.Length > next && values[next] == "inward";
                if (inward)
                {
                    next++;
                }
                AddSphere(Program.Float(values[1]), Program.Int(values[2]), Program.Int(values[3]), inward);
            }
            if (values.Length > next + 1 && values[next] == "texture")
            {
                mTexture = values[next + 1];
            }
        }

        #endregion

        #region Bones

        /// <summary>
        /// A locator bone is a child of the root; a "child" bone is a child of the last locator.
        /// Bones carry only a translation, which the game reads from bone.Transform.
        /// </summary>
        public void AddBone(string name, float[] position, bool child)
        {
            int parent = 0;
            if (child)
            {
                parent = mBoneParents.Count;
                while (mBoneParents[parent - 1] != 0)
                {
                    parent--;
                }
            }
            mBoneNames.Add(name);
            mBonePositions.Add(position);
            mBoneParents.Add(parent);
        }

        #endregion

        #region Shapes

        private void AddVertex(float[] p, float[] n, float u, float v, float[] t, float[] b)
        {
            mVertices.AddRange(p);
            mVertices.AddRange(n);
            mVertices.Add(u);
            mVertices.Add(v);
            mVertices.AddRange(t);
            mVertices.AddRange(b);
        }

        private float[] VertexPosition(int index)
        {
            int i = index * VERTEX_STRIDE / 4;
            return new[] { mVertices[i], mVertices[i + 1], mVertices[i + 2] };
        }

        /// <summary>
        /// Adds a triangle whose front (clockwise, as XNA culls) faces along the given normal;
        /// degenerate triangles (at a sphere's poles) are left out.
        /// </summary>
        private void AddTriangle(int a, int b, int c, float[] front)
        {
            float[] pa = VertexPosition(a);
            float[] pb = VertexPosition(b);
            float[] pc = VertexPosition(c);
            float[] e1 = { pb[0] - pa[0], pb[1] - pa[1], pb[2] - pa[2] };
            float[] e2 = { pc[0] - pa[0], pc[1] - pa[1], pc[2] - pa[2] };
            float[] cross = { e1[1] * e2[2] - e1[2] * e2[1], e1[2] * e2[0] - e1[0] * e2[2], e1[0] * e2[1] - e1[1] * e2[0] };
            if (cross[0] * cross[0] + cross[1] * cross[1] + cross[2] * cross[2] < 1e-12f)
            {
                return;
            }
            bool counterClockwise = cross[0] * front[0] + cross[1] * front[1] + cross[2] * front[2] > 0;
            mIndices.Add((ushort)a);
            mIndices.Add((ushort)(counterClockwise ? c : b));
            mIndices.Add((ushort)(counterClockwise ? b : c));
        }

        private void AddBox(float[] half, float[] centre)
        {
            for (int axis = 0; axis < 3; axis++)
            {
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    float[] normal = new float[3];
                    normal[axis] = sign;
                    float[] tangent = new float[3];
                    tangent[(axis + 1) % 3] = 1;
                    float[] binormal = new float[3];
                    binormal[(axis + 2) % 3] = 1;

                    int first = mVertices.Count * 4 / VERTEX_STRIDE;
                    for (int corner = 0; corner < 4; corner++)
                    {
                        float s = (corner & 1) == 0 ? -1 : 1;
                        float t = (corner & 2) == 0 ? -1 : 1;
                        float[] p = new float[3];
                        for (int k = 0; k < 3; k++)
                        {
                            p[k] = centre[k] + half[k] * (normal[k] + tangent[k] * s + binormal[k] * t);
                        }
                        AddVertex(p, normal, (s + 1) / 2, (t + 1) / 2, tangent, binormal);
                    }
                    AddTriangle(first, first + 1, first + 2, normal);
                    AddTriangle(first + 1, first + 3, first + 2, normal);
                }
            }
        }

        private void AddSphere(float radius, int slices, int stacks, bool inward)
        {
            float facing = inward ? -1 : 1;
            for (int j = 0; j <= stacks; j++)
            {
                float theta = (float)Math.PI * j / stacks;
                for (int i = 0; i <= slices; i++)
                {
                    float phi = 2 * (float)Math.PI * i / slices;
                    float[] n = { (float)(Math.Sin(theta) * Math.Cos(phi)), (float)Math.Cos(theta), (float)(Math.Sin(theta) * Math.Sin(phi)) };
                    float[] t = { -(float)Math.Sin(phi), 0, (float)Math.Cos(phi) };
                    float[] b = { (float)(Math.Cos(theta) * Math.Cos(phi)), -(float)Math.Sin(theta), (float)(Math.Cos(theta) * Math.Sin(phi)) };
                    float[] p = { n[0] * radius, n[1] * radius, n[2] * radius };
                    AddVertex(p, new[] { n[0] * facing, n[1] * facing, n[2] * facing }, (float)i / slices, (float)j / stacks, t, b);
                }
            }
            for (int j = 0; j < stacks; j++)
            {
                for (int i = 0; i < slices; i++)
                {
                    int a = j * (slices + 1) + i;
                    int c = a + slices + 1;
                    float theta = (float)Math.PI * (j + 0.5f) / stacks;
                    float phi = 2 * (float)Math.PI * (i + 0.5f) / slices;
                    float[] front = { (float)(Math.Sin(theta) * Math.Cos(phi)) * facing, (float)Math.Cos(theta) * facing, (float)(Math.Sin(theta) * Math.Sin(phi)) * facing };
                    AddTriangle(a, a + 1, c, front);
                    AddTriangle(a + 1, c + 1, c, front);
                }
            }
        }

        #endregion

        #region Writing

        public void Save()
        {
            int vertexCount = mVertices.Count * 4 / VERTEX_STRIDE;

            // Bounding sphere about the middle of the shape's box.
            float[] min = { float.MaxValue, float.MaxValue, float.MaxValue };
            float[] max = { float.MinValue, float.MinValue, float.MinValue };
            for (int v = 0; v < vertexCount; v++)
            {
                float[] p = VertexPosition(v);
                for (int k = 0; k < 3; k++)
                {
                    min[k] = Math.Min(min[k], p[k]);
                    max[k] = Math.Max(max[k], p[k]);
                }
            }
            float[] centre = { (min[0] + max[0]) / 2, (min[1] + max[1]) / 2, (min[2] + max[2]) / 2 };
            float radius = 0;
            for (int v = 0; v < vertexCount; v++)
            {
                float[] p = VertexPosition(v);
                float dx = p[0] - centre[0];
                float dy = p[1] - centre[1];
                float dz = p[2] - centre[2];
                radius = Math.Max(radius, (float)Math.Sqrt(dx * dx + dy * dy + dz * dz));
            }

            Xnb.Save(mPath, new[]
            {
                Xnb.ModelReader,
                Xnb.StringReader,
                Xnb.VertexBufferReader,
                Xnb.IndexBufferReader,
                Xnb.BasicEffectReader,
                Xnb.VertexDeclarationReader,
            }, 3, writer =>
            {
                writer.Write7BitEncodedInt(1);

                // Bones: the root, then the locators in list order.
                writer.Write((uint)(mBoneNames.Count + 1));
                WriteBone(writer, mRootName, new float[3]);
                for (int i = 0; i < mBoneNames.Count; i++)
                {
                    WriteBone(writer, mBoneNames[i], mBonePositions[i]);
                }

                // Hierarchy: each bone's parent (index + 1, 0 for none) and children, as bytes.
                writer.Write((byte)0);
                WriteChildren(writer, 0);
                for (int i = 0; i < mBoneNames.Count; i++)
                {
                    writer.Write((byte)(mBoneParents[i] + 1));
                    WriteChildren(writer, i + 1);
                }

                // One mesh on the root bone: name, bone, bounding sphere, no tag, one part using the
                // shared resources 1-3 (vertex buffer, index buffer, effect).
                writer.Write(1);
                writer.Write7BitEncodedInt(2);
                writer.Write(mRootName);
                writer.Write((byte)1);
                WriteVector(writer, centre[0], centre[1], centre[2]);
                writer.Write(radius);
                writer.Write7BitEncodedInt(0);
                writer.Write(1);
                writer.Write(0);
                writer.Write(vertexCount);
                writer.Write(0);
                writer.Write(mIndices.Count / 3);
                writer.Write7BitEncodedInt(0);
                writer.Write7BitEncodedInt(1);
                writer.Write7BitEncodedInt(2);
                writer.Write7BitEncodedInt(3);

                // Root bone, no model tag.
                writer.Write((byte)1);
                writer.Write7BitEncodedInt(0);

                // Shared resource 1: the vertex buffer and its declaration.
                writer.Write7BitEncodedInt(3);
                // The vertex layout is fixed at 56 bytes with tangent and binormal on every
                // vertex; the XNA model processor builds the layout from the source's channels and
                // adds a tangent frame only when its GenerateTangentFrames option is set.
                writer.Write(VERTEX_STRIDE);
                int[,] elements =
                {
                    // offset, VertexElementFormat, VertexElementUsage
                    { 0, 2, 0 },   // Vector3 Position
                    { 12, 2, 3 },  // Vector3 Normal
                    { 24, 1, 2 },  // Vector2 TextureCoordinate
                    { 32, 2, 5 },  // Vector3 Tangent
                    { 44, 2, 4 },  // Vector3 Binormal
                };
                writer.Write(elements.GetLength(0));
                for (int e = 0; e < elements.GetLength(0); e++)
                {
                    writer.Write(elements[e, 0]);
                    writer.Write(elements[e, 1]);
                    writer.Write(elements[e, 2]);
                    writer.Write(0);
                }
                writer.Write((uint)vertexCount);
                foreach (float f in mVertices)
                {
                    writer.Write(f);
                }

                // Shared resource 2: the 16-bit index buffer.
                writer.Write7BitEncodedInt(4);
                // Indices are always 16-bit here; the XNA model processor writes 32-bit indices
                // when a mesh has more vertices than 16 bits can address.
                writer.Write(true);
                writer.Write(mIndices.Count * 2);
                foreach (ushort index in mIndices)
                {
                    writer.Write(index);
                }

                // Shared resource 3: the BasicEffect; its texture is a reference relative to this model.
                writer.Write7BitEncodedInt(5);
                string texture = "";
                if (mTexture != null)
                {
                    texture = Path.GetRelativePath(Path.GetDirectoryName(mPath), Program.OutputPath(mTexture));
                    texture = texture.Substring(0, texture.Length - 4).Replace('\\', '/');
                }
                writer.Write(texture);
                // The material is fixed: white diffuse, black emissive and specular, specular
                // power 16, alpha 1 and no vertex colour. The XNA model processor copies these
                // from the source model's material.
                WriteVector(writer, 1, 1, 1);
                WriteVector(writer, 0, 0, 0);
                WriteVector(writer, 0, 0, 0);
                writer.Write(16f);
                writer.Write(1f);
                writer.Write(false);
            });
        }

        private void WriteChildren(BinaryWriter writer, int bone)
        {
            List<int> children = new List<int>();
            for (int i = 0; i < mBoneParents.Count; i++)
            {
                if (mBoneParents[i] == bone)
                {
                    children.Add(i + 1);
                }
            }
            writer.Write((uint)children.Count);
            foreach (int child in children)
            {
                writer.Write((byte)(child + 1));
            }
        }

        private static void WriteBone(BinaryWriter writer, string name, float[] position)
        {
            writer.Write7BitEncodedInt(2);
            writer.Write(name);
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    writer.Write(row == 3 && column < 3 ? position[column] : (row == column ? 1f : 0f));
                }
            }
        }

        private static void WriteVector(BinaryWriter writer, float x, float y, float z)
        {
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
        }

        #endregion
    }
}
