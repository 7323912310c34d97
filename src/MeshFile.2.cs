using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ConsolaCW;

/// <summary>
/// Lector de mallas en el formato binario CWM1: vértices, normales, UV, submallas,
/// pesos de huesos y bindposes. Cada fichero se lee una sola vez.
/// </summary>
internal static class MeshFile
{
    /// <summary>
    /// Keyed by the exact path string. Every variant using a file shares the same Mesh, so changing
    /// it changes all of them.
    /// </summary>
    private static readonly Dictionary<string, Mesh> cache = new Dictionary<string, Mesh>();

    /// <summary>
    /// Layout: "CWM1", then count-prefixed vertices, normals, UVs, submesh index lists, bone
    /// weights (4 ints + 4 floats) and row-major 4×4 bindposes. A file that throws is not cached.
    /// </summary>
    public static Mesh Load(string file)
    {
        if (cache.TryGetValue(file, out var m)) return m;
        using (var r = new BinaryReader(File.OpenRead(file)))
        {
            if (new string(r.ReadChars(4)) != "CWM1") throw new System.Exception("formato inválido: " + file);
            int nv = r.ReadInt32();
            var verts = new Vector3[nv];
            for (int i = 0; i < nv; i++) verts[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            int nn = r.ReadInt32();
            var normals = new Vector3[nn];
            for (int i = 0; i < nn; i++) normals[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            int nu = r.ReadInt32();
            var uvs = new Vector2[nu];
            for (int i = 0; i < nu; i++) uvs[i] = new Vector2(r.ReadSingle(), r.ReadSingle());
            int ns = r.ReadInt32();
            var subs = new int[ns][];
            for (int s = 0; s < ns; s++)
            {
                int n = r.ReadInt32();
                subs[s] = new int[n];
                for (int i = 0; i < n; i++) subs[s][i] = r.ReadInt32();
            }
            int nw = r.ReadInt32();
            var weights = new BoneWeight[nw];
            for (int i = 0; i < nw; i++)
            {
                var bw = new BoneWeight
                {
                    boneIndex0 = r.ReadInt32(), boneIndex1 = r.ReadInt32(), boneIndex2 = r.ReadInt32(), boneIndex3 = r.ReadInt32(),
                    weight0 = r.ReadSingle(), weight1 = r.ReadSingle(), weight2 = r.ReadSingle(), weight3 = r.ReadSingle()
                };
                weights[i] = bw;
            }
            int nb = r.ReadInt32();
            var bind = new Matrix4x4[nb];
            for (int i = 0; i < nb; i++)
            {
                var mat = new Matrix4x4();
                for (int row = 0; row < 4; row++)
                    for (int col = 0; col < 4; col++)
                        mat[row, col] = r.ReadSingle();
                bind[i] = mat;
            }

            var mesh = new Mesh { name = Path.GetFileNameWithoutExtension(file) };
            // Must be set before the triangles, because 16-bit indices cannot address more than
            // 65535 vertices.
            if (nv > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32; // mallas grandes
            mesh.vertices = verts;
            // Normals, UVs and weights are applied only when they have one entry per vertex;
            // otherwise they are dropped without an error.
            if (nn == nv) mesh.normals = normals;
            if (nu == nv) mesh.uv = uvs;
            mesh.subMeshCount = ns;
            for (int s = 0; s < ns; s++) mesh.SetTriangles(subs[s], s);
            if (nw == nv) mesh.boneWeights = weights;   // tiene que ser por VÉRTICE, no por malla
            // The bindpose count is expected to match the bone list given on the skin line.
            if (nb > 0) mesh.bindposes = bind;
            if (nn != nv) mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            cache[file] = mesh;
            return mesh;
        }
    }
}
