using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;

namespace ConsolaCW;

/// <summary>
/// Monstruos descartados: se arman sobre una copia del Toolkit_Wisk a partir de
/// la carpeta 'descartados' (layout.txt + mallas CWM1) y se registran en Photon.
/// </summary>
internal static class Discarded
{
    private static GameObject holder;
    public static bool Loaded;
    private static string folder;

    public static readonly Dictionary<string, GameObject> Templates = new Dictionary<string, GameObject>(System.StringComparer.OrdinalIgnoreCase);
    public static string Status = "sin cargar";

    /// <summary>
    /// Candidates are tried in order: next to the plugin assembly, then config/ConsolaCW, then
    /// every plugin subfolder. The first one holding layout.txt wins, and the result is cached for
    /// the rest of the session.
    /// </summary>
    public static string Folder
    {
        get
        {
            if (folder != null) return folder;
            var candidates = new List<string>
            {
                Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "descartados"),
                Path.Combine(Path.Combine(BepInEx.Paths.ConfigPath, "ConsolaCW"), "descartados")
            };
            // If the plugin directory can't be listed, only the first two candidates are tried.
            try
            {
                foreach (var dir in Directory.GetDirectories(BepInEx.Paths.PluginPath))
                    candidates.Add(Path.Combine(dir, "descartados"));
            }
            catch
            {
            }
            foreach (var c in candidates)
            {
                if (File.Exists(Path.Combine(c, "layout.txt")))
                {
                    folder = c;
                    return folder;
                }
            }
            // When no layout.txt exists anywhere, the config folder is reported, so the "missing
            // folder" status points at a sensible place.
            folder = candidates[1];
            return folder;
        }
    }

    public static void Load()
    {
        // Loaded is set before any check, so a failed load (no folder, no Toolkit_Wisk) is never
        // retried.
        if (Loaded) return;
        Loaded = true;

        var layout = Path.Combine(Folder, "layout.txt");
        if (!File.Exists(layout))
        {
            Status = "no está la carpeta 'descartados'";
            return;
        }
        var wisk = Resources.Load<GameObject>("Toolkit_Wisk");
        if (wisk == null)
        {
            Status = "no existe Toolkit_Wisk en esta versión";
            return;
        }

        // Templates live under an inactive holder, so their components don't run until a copy is
        // spawned. DontDestroyOnLoad keeps them across scenes.
        holder = new GameObject("ConsolaCW_Descartados");
        holder.SetActive(false);
        holder.hideFlags = HideFlags.HideAndDontSave;
        Object.DontDestroyOnLoad(holder);

        var lines = File.ReadAllLines(layout);
        // The variant name is the second space-separated field; blank lines and lines with fewer
        // fields are skipped.
        var variants = lines.Where(l => l.Trim().Length > 0 && l.Split(' ').Length > 1).Select(l => l.Split(' ')[1]).Distinct().ToList();
        var count = 0;
        foreach (var variant in variants)
        {
            // A variant that fails to build is logged and skipped, and the rest still load.
            try
            {
                // Line matching is case-sensitive but Templates is not. Variants differing only in
                // case share one key, and the last one built wins.
                var template = Build(wisk, variant, lines.Where(l => l.Split(' ').Length > 1 && l.Split(' ')[1] == variant).ToArray());
                Templates[variant] = template;
                RegisterInPhoton(variant, template);
                count++;
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("No se pudo armar " + variant + ": " + e);
            }
        }
        Status = count + " monstruos descartados cargados (" + string.Join(", ", Templates.Keys.ToArray()) + ")";
        Plugin.Log.LogInfo(Status);
    }

    /// <summary>
    /// Putting the template in DefaultPool's ResourceCache lets PhotonNetwork.Instantiate resolve
    /// it by variant name. With any other pool it stays unregistered.
    /// </summary>
    private static void RegisterInPhoton(string name, GameObject template)
    {
        if (PhotonNetwork.PrefabPool is DefaultPool pool)
        {
            pool.ResourceCache[name] = template;
            return;
        }
        Plugin.Log.LogWarning("PrefabPool no es DefaultPool: " + name + " solo se podrá spawnear sin conexión");
    }

    /// <summary>
    /// Depth-first search that includes root itself. The first match wins, so duplicate bone names
    /// resolve to the earliest one in hierarchy order.
    /// </summary>
    private static Transform FindDeep(Transform root, string name)
    {
        if (root.name == name) return root;
        foreach (Transform child in root)
        {
            var found = FindDeep(child, name);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same on every system locale. A missing or malformed
    /// field throws and aborts that variant.
    /// </summary>
    private static float[] Floats(string[] p, int from, int count)
    {
        var values = new float[count];
        for (int i = 0; i < count; i++)
            values[i] = float.Parse(p[from + i], CultureInfo.InvariantCulture);
        return values;
    }

    /// <summary>
    /// Line formats: "bone variant parent name" + 10 floats; "skin variant mesh rootBone|-
    /// b1,b2,..."; "part variant parent name mesh" + 10 floats. The floats are position xyz,
    /// rotation xyzw and scale xyz.
    /// </summary>
    private static GameObject Build(GameObject wisk, string variant, string[] lines)
    {
        var go = Object.Instantiate(wisk, holder.transform);
        go.name = variant;
        go.SetActive(false);

        var visual = go.transform.Find("Visual");
        if (visual == null) throw new System.Exception("el Toolkit_Wisk no tiene 'Visual'");

        foreach (var t in go.GetComponentsInChildren<Transform>(true))
            if (t.name == "Visp") t.gameObject.SetActive(false);

        var body = visual.GetComponentsInChildren<SkinnedMeshRenderer>(true).FirstOrDefault(s => s.name == "BasicBody");
        if (body == null) throw new System.Exception("no encontré BasicBody");
        // Captured before any skin line runs. Every part reuses BasicBody's shared material.
        var material = body.sharedMaterial;

        // Primero los huesos nuevos, para que las pieles y las partes puedan colgarse de ellos.
        foreach (var line in lines)
        {
            // Bones are created in file order, so a bone can only hang from a bone declared on an
            // earlier line.
            var p = line.Trim().Split(' ');
            if (p[0] != "bone") continue;
            var parent = FindDeep(visual, p[2]);
            if (parent == null) throw new System.Exception("hueso padre no encontrado: " + p[2]);
            var f = Floats(p, 4, 10);
            var bone = new GameObject(p[3]).transform;
            bone.SetParent(parent, false);
            bone.localPosition = new Vector3(f[0], f[1], f[2]);
            bone.localRotation = new Quaternion(f[3], f[4], f[5], f[6]);
            bone.localScale = new Vector3(f[7], f[8], f[9]);
        }

        foreach (var line in lines)
        {
            var p = line.Trim().Split(' ');
            if (p[0] == "skin")
            {
                var mesh = MeshFile.Load(Path.Combine(Folder, p[2]));
                // The order of this list must match the bone indices in the mesh's BoneWeights and
                // its bindposes.
                var names = p[4].Split(',');
                var bones = new Transform[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    bones[i] = FindDeep(visual, names[i]);
                    if (bones[i] == null) throw new System.Exception("hueso no encontrado: " + names[i]);
                }
                // Every skin line overwrites the same BasicBody, so only the last one takes
                // effect.
                body.sharedMesh = mesh;
                body.bones = bones;
                // "-" keeps the existing root bone. A name that isn't found sets rootBone to null
                // without throwing.
                if (p[3] != "-") body.rootBone = FindDeep(visual, p[3]);
                // The fixed 30-unit box and off-screen updating keep the renderer from being
                // culled by bounds left over from the old mesh.
                body.localBounds = new Bounds(Vector3.zero, Vector3.one * 30f);
                body.updateWhenOffscreen = true;
            }
            else if (p[0] == "part")
            {
                var parent = FindDeep(visual, p[2]);
                if (parent == null) throw new System.Exception("padre no encontrado: " + p[2]);
                var f = Floats(p, 5, 10);
                var part = new GameObject(p[3]);
                part.transform.SetParent(parent, false);
                part.transform.localPosition = new Vector3(f[0], f[1], f[2]);
                part.transform.localRotation = new Quaternion(f[3], f[4], f[5], f[6]);
                part.transform.localScale = new Vector3(f[7], f[8], f[9]);
                part.AddComponent<MeshFilter>().sharedMesh = MeshFile.Load(Path.Combine(Folder, p[4]));
                part.AddComponent<MeshRenderer>().sharedMaterial = material;
                // Any part whose name contains "Blade", in any case, spins.
                if (p[3].IndexOf("Blade", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    part.AddComponent<Spinner>();
            }
        }

        if (variant.IndexOf("Fan", System.StringComparison.OrdinalIgnoreCase) >= 0)
            go.AddComponent<FanBlower>();
        if (variant.IndexOf("Vac", System.StringComparison.OrdinalIgnoreCase) >= 0)
            go.AddComponent<VacuumPuller>();
        return go;
    }
}
