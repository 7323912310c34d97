// Stand-in only (no game counterpart): puts the surface's customize corner in the match — a PlayerCustomizer with its mirror (a MirrorToggler facing the room and a mirror renderer with an M_Mirror material).
using UnityEngine;

public static class Customizer
{
    public static void Make()
    {
        var pc = new GameObject("PlayerCustomizer").AddComponent<PlayerCustomizer>();
        pc.transform.position = new Vector3(-4.5f, 0f, 0f);
        var toggler = new GameObject("MirrorToggler").AddComponent<MirrorToggler>();
        toggler.transform.SetParent(pc.transform, false);
        toggler.transform.position = new Vector3(-5.5f, 1.3f, 0f);
        toggler.transform.rotation = Quaternion.LookRotation(Vector3.right); // faces the room
        GameObject glass = GameObject.CreatePrimitive(PrimitiveType.Cube);
        glass.name = "Mirror";
        glass.AddComponent<Mirror>();
        glass.transform.SetParent(toggler.transform, false);
        glass.transform.localScale = new Vector3(1f, 1.8f, 0.05f);
        glass.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "M_Mirror" };
    }
}
