// Stand-in for Unity's Transform and RectTransform (not the real engine): local position/rotation/scale in a parent-child hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public enum Space { World, Self }

public class Transform : Component, IEnumerable
{
    internal Vector3 lp, ls = Vector3.one;
    internal Quaternion lr = Quaternion.identity;
    internal Transform parentT;
    internal List<Transform> kids = new List<Transform>();
    protected internal Transform() { }

    public Vector3 localPosition { get => lp; set => lp = value; }
    public Quaternion localRotation { get => lr; set => lr = value; }
    public Vector3 localScale { get => ls; set => ls = value; }
    public Transform parent => parentT;
    public Transform root { get { var t = this; while (t.parentT is not null) t = t.parentT; return t; } }
    public Vector3 position
    {
        get => parentT is null ? lp : parentT.TransformPoint(lp);
        set => lp = parentT is null ? value : parentT.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => parentT is null ? lr : parentT.rotation * lr;
        set => lr = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
    }
    public Vector3 lossyScale => parentT is null ? ls : Vector3.Scale(parentT.lossyScale, ls);
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;

    public Vector3 TransformPoint(Vector3 p)
    {
        p = lp + lr * Vector3.Scale(ls, p);
        return parentT is null ? p : parentT.TransformPoint(p);
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
        if (parentT is not null) p = parentT.InverseTransformPoint(p);
        p = Quaternion.Inverse(lr) * (p - lp);
        return new Vector3(Div(p.x, ls.x), Div(p.y, ls.y), Div(p.z, ls.z));
    }
    static float Div(float a, float b) => b == 0 ? 0 : a / b;
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

    public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
    {
        var q = Quaternion.Euler(xAngle, yAngle, zAngle);
        if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
    }

    public void SetParent(Transform parent, bool worldPositionStays) { Reparent(parent, worldPositionStays); go.RefreshTree(); }
    internal void Reparent(Transform p, bool stays)
    {
        if (p == this || (p is not null && p.IsChildOf(this))) return;
        Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
        parentT?.kids.Remove(this);
        parentT = p is null || p.dead ? null : p;
        parentT?.kids.Add(this);
        if (!stays) return;
        position = wp; rotation = wr;
        Vector3 s = parentT is null ? Vector3.one : parentT.lossyScale;
        ls = new Vector3(Div(ws.x, s.x), Div(ws.y, s.y), Div(ws.z, s.z));
    }
    public bool IsChildOf(Transform parent)
    {
        for (var t = this; t is not null; t = t.parentT) if (t == parent) return true;
        return false;
    }
    public Transform Find(string n)
    {
        Transform t = this;
        foreach (var part in n.Split('/'))
        {
            Transform hit = null;
            foreach (var k in t.kids) if (k.name == part) { hit = k; break; }
            if (hit is null) return null;
            t = hit;
        }
        return t;
    }
    public int GetSiblingIndex() => parentT is null ? 0 : parentT.kids.IndexOf(this);
    public void SetSiblingIndex(int index)
    {
        if (parentT is null) return;
        var l = parentT.kids;
        l.Remove(this);
        l.Insert(Math.Clamp(index, 0, l.Count), this);
    }
    public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
}

// Rect geometry in the parent's rect: size from sizeDelta plus the anchor span, pivot inside it.
public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
    Rect Parent => parentT is RectTransform p ? p.rect : default;
    public Rect rect
    {
        get
        {
            Rect p = Parent;
            float w = sizeDelta.x + p.width * (anchorMax.x - anchorMin.x), h = sizeDelta.y + p.height * (anchorMax.y - anchorMin.y);
            return new Rect(-pivot.x * w, -pivot.y * h, w, h);
        }
    }
    Vector2 Anchor
    {
        get
        {
            Rect p = Parent;
            return new Vector2(p.x + p.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), p.y + p.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
        }
    }
    public Vector2 anchoredPosition
    {
        get => new Vector2(lp.x, lp.y) - Anchor;
        set { Vector2 a = Anchor + value; lp = new Vector3(a.x, a.y, lp.z); }
    }
    public void GetWorldCorners(Vector3[] fourCornersArray)
    {
        Rect r = rect;
        fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0));
        fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0));
        fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0));
        fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0));
    }
}
