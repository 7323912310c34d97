/*
 * Builds a Unity Mesh from a little-endian binary file. The file starts with the tag CWM1, then
 * holds count-prefixed arrays in a fixed order: positions, normals, UVs, per-submesh index lists,
 * bone weights and 4x4 bind poses. Meshes are cached by path, so all callers asking for one path
 * share a single Mesh instance.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ConsolaCW
{
    /// <summary>
    /// Mesh propio en tiempo de ejecución.  Lee un archivo en formato CWM1 (vértices, normales,
    /// UV, submallas, pesos de huesos y bindposes) y lo guarda en caché por ruta.
    /// </summary>
    internal static class MeshFile
    {
        /// <summary>
        /// Keyed by the exact path string, so a differently written path to the same file loads a
        /// second copy. Entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, Mesh> cache = new Dictionary<string, Mesh>();

        public static Mesh Load(string file)
        {
            if (cache.TryGetValue(file, out Mesh hit)) return hit;

            using (BinaryReader b = new BinaryReader(File.OpenRead(file)))
            {
                // A wrong tag throws, and so does data ending mid-read. The cache is only written
                // at the end, so a failed file is read again on the next call.
                if (new string(b.ReadChars(4)) != "CWM1") throw new System.Exception("formato inválido: " + file);

                int nv = b.ReadInt32();
                Vector3[] v = new Vector3[nv];
                for (int i = 0; i < nv; i++) v[i] = new Vector3(b.ReadSingle(), b.ReadSingle(), b.ReadSingle());

                int nn = b.ReadInt32();
                Vector3[] n = new Vector3[nn];
                for (int i = 0; i < nn; i++) n[i] = new Vector3(b.ReadSingle(), b.ReadSingle(), b.ReadSingle());

                int nu = b.ReadInt32();
                Vector2[] uv = new Vector2[nu];
                for (int i = 0; i < nu; i++) uv[i] = new Vector2(b.ReadSingle(), b.ReadSingle());

                int ns = b.ReadInt32();
                int[][] subs = new int[ns][];
                for (int s = 0; s < ns; s++)
                {
                    int c = b.ReadInt32();
                    subs[s] = new int[c];
                    for (int i = 0; i < c; i++) subs[s][i] = b.ReadInt32();
                }

                int nw = b.ReadInt32();
                BoneWeight[] weights = new BoneWeight[nw];
                for (int i = 0; i < nw; i++)
                {
                    BoneWeight bw = new BoneWeight();
                    bw.boneIndex0 = b.ReadInt32(); bw.boneIndex1 = b.ReadInt32();
                    bw.boneIndex2 = b.ReadInt32(); bw.boneIndex3 = b.ReadInt32();
                    bw.weight0 = b.ReadSingle(); bw.weight1 = b.ReadSingle();
                    bw.weight2 = b.ReadSingle(); bw.weight3 = b.ReadSingle();
                    weights[i] = bw;
                }

                int nb = b.ReadInt32();
                Matrix4x4[] bind = new Matrix4x4[nb];
                for (int i = 0; i < nb; i++)
                {
                    Matrix4x4 m = new Matrix4x4();
                    // Each matrix is stored row by row as sixteen floats.
                    for (int r = 0; r < 4; r++)
                        for (int c = 0; c < 4; c++)
                            m[r, c] = b.ReadSingle();
                    bind[i] = m;
                }

                Mesh mesh = new Mesh();
                mesh.name = Path.GetFileNameWithoutExtension(file);
                // Above 65000 vertices the index format switches to 32 bit, because 16-bit indices
                // stop at 65535.
                if (nv > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;

                mesh.vertices = v;
                // Normals, UVs and weights are applied only when their count equals the vertex
                // count, so a file can write 0 to omit them. Missing normals are recalculated once
                // the triangles exist.
                if (nn == nv) mesh.normals = n;
                if (nu == nv) mesh.uv = uv;
                mesh.subMeshCount = ns;
                // Triangles are set after vertices and subMeshCount because SetTriangles checks
                // indices against the current vertex array.
                for (int s = 0; s < ns; s++) mesh.SetTriangles(subs[s], s);

                if (nw == nv) mesh.boneWeights = weights;
                if (nb > 0) mesh.bindposes = bind;

                if (nn != nv) mesh.RecalculateNormals();
                mesh.RecalculateBounds();

                cache[file] = mesh;
                return mesh;
            }
        }
    }
}
