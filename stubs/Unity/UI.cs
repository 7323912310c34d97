// Stand-in for Unity's UI layout components (UnityEngine.UI, not the real package): grid/vertical groups with plain preferred-height math; a grid places its active children in cells when the canvases update.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class ContentSizeFitter : Behaviour { }
    public class RectMask2D : Behaviour { }

    public class LayoutElement : Behaviour
    {
        public bool ignoreLayout { get; set; }
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
    }

    public class VerticalLayoutGroup : Behaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public float spacing { get; set; }
        internal float PreferredHeight(RectTransform rt)
        {
            List<RectTransform> kids = LayoutUtility.Children(rt);
            float h = padding.vertical + spacing * Mathf.Max(0, kids.Count - 1);
            foreach (RectTransform k in kids) h += LayoutUtility.GetPreferredHeight(k);
            return h;
        }
    }

    public class GridLayoutGroup : Behaviour
    {
        public enum Constraint { Flexible, FixedColumnCount }
        public RectOffset padding { get; set; } = new RectOffset();
        public Constraint constraint { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public int constraintCount { get; set; } = 2;

        // Fixed count, or as many cells as fit the padded width (at least 1).
        int Columns(RectTransform rt) => constraint == Constraint.FixedColumnCount ? Mathf.Max(1, constraintCount)
            : Mathf.Max(1, Mathf.FloorToInt((rt.rect.width - padding.horizontal + spacing.x) / (cellSize.x + spacing.x)));

        internal float PreferredHeight(RectTransform rt)
        {
            int cols = Columns(rt), rows = (LayoutUtility.Children(rt).Count + cols - 1) / cols;
            return padding.vertical + rows * cellSize.y + Mathf.Max(0, rows - 1) * spacing.y;
        }

        // Fits the height first when a ContentSizeFitter is present, then places children row by row from the top-left.
        internal void SetLayout()
        {
            if (!(transform is RectTransform rt)) return;
            if (GetComponent<ContentSizeFitter>() != null)
            {
                float span = rt.parent is RectTransform p ? (rt.anchorMax.y - rt.anchorMin.y) * p.rect.height : 0f;
                rt.sizeDelta = new Vector2(rt.sizeDelta.x, PreferredHeight(rt) - span);
            }
            int cols = Columns(rt), i = 0;
            foreach (RectTransform c in LayoutUtility.Children(rt))
            {
                int col = i % cols, row = i / cols;
                i++;
                c.anchorMin = c.anchorMax = new Vector2(0f, 1f);
                c.sizeDelta = cellSize;
                c.anchoredPosition = new Vector2(padding.left + col * (cellSize.x + spacing.x) + c.pivot.x * cellSize.x,
                    -(padding.top + row * (cellSize.y + spacing.y) + (1f - c.pivot.y) * cellSize.y));
            }
        }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredHeight(RectTransform rect)
        {
            LayoutElement le = rect.GetComponent<LayoutElement>();
            if (le != null && le.enabled && le.preferredHeight >= 0) return le.preferredHeight;
            GridLayoutGroup g = rect.GetComponent<GridLayoutGroup>();
            if (g != null && g.enabled) return g.PreferredHeight(rect);
            VerticalLayoutGroup v = rect.GetComponent<VerticalLayoutGroup>();
            if (v != null && v.enabled) return v.PreferredHeight(rect);
            return rect.rect.height;
        }

        // Active RectTransform children not marked ignoreLayout.
        internal static List<RectTransform> Children(RectTransform rt)
        {
            List<RectTransform> l = new List<RectTransform>();
            foreach (Transform t in rt)
            {
                LayoutElement le = t.GetComponent<LayoutElement>();
                if (t is RectTransform c && t.gameObject.activeSelf && !(le != null && le.enabled && le.ignoreLayout)) l.Add(c);
            }
            return l;
        }

        // Layout pass over every enabled grid in the scene (Canvas.ForceUpdateCanvases calls it).
        internal static void Rebuild()
        {
            foreach (GridLayoutGroup g in Object.FindObjectsOfType<GridLayoutGroup>())
                if (g.enabled) g.SetLayout();
        }
    }
}
