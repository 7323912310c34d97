/*
 * Lets the player scroll a shop grid vertically with the mouse wheel. Setup wraps the grid in a
 * masked viewport, or reuses its parent when the grid already sizes itself. It records the grid's
 * resting position and jumps back to the top when the shop category changes. Recalc measures the
 * content to bound the scroll offset, and Apply moves the grid and enables only the colliders
 * whose centres lie inside the viewport. Update turns wheel input into offset only while the
 * camera is close to the shop and facing it, and otherwise re-measures every 15 frames.
 * ShopPageButton only forwards its view and Dir to ShopPages.Turn.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ConsolaCW
{
    /// <summary>
    /// Scroll de la tienda de arriba hacia abajo con la rueda del mouse. Se pone la
    /// grilla dentro de una ventana con máscara; se activan los colliders que están
    /// adentro y se apagan los de afuera, para que un botón invisible nunca responda
    /// ni pueda comprarse.
    /// </summary>
    public class ShopScroller : MonoBehaviour
    {
        private ShopViewScreen view;
        private RectTransform grid;
        private RectTransform viewport;
        /// <summary>
        /// Anchored position of the grid at offset zero; Apply adds the offset to it.
        /// </summary>
        private Vector2 basePos;
        /// <summary>
        /// How far the grid is pushed up, in viewport-local units, kept between 0 and maxOffset.
        /// </summary>
        private float offset;
        /// <summary>
        /// Content height minus viewport height, never below zero, so a list that fits cannot
        /// scroll.
        /// </summary>
        private float maxOffset;
        private ShopItemCategory lastCat;
        /// <summary>
        /// False until the first category is read, so the first Setup always stores lastCat and
        /// starts at the top.
        /// </summary>
        private bool hasCat;
        /// <summary>
        /// Makes the "list is taller than the window" message log only once per component.
        /// </summary>
        private bool logged;

        /// <summary>
        /// Safe to call repeatedly: the viewport is built only when a different grid arrives, while
        /// the category check, Recalc and Apply run on every call.
        /// </summary>
        public void Setup(ShopViewScreen v, RectTransform g)
        {
            if (g == null) return;
            view = v;
            if (grid != g)
            {
                grid = g;
                RectTransform par = g.parent as RectTransform;
                // Si la grilla ya se ajusta sola a su contenido, su padre hace de ventana.
                if (g.GetComponent<ContentSizeFitter>() != null && par != null)
                {
                    viewport = par;
                }
                else
                {
                    // The new window takes the grid's place: same parent, sibling index, anchors,
                    // pivot, position, size, rotation and scale, so the surrounding layout does
                    // not shift.
                    GameObject win = new GameObject("ConsolaCW_ScrollVentana", typeof(RectTransform));
                    viewport = (RectTransform)win.transform;
                    viewport.SetParent(par, false);
                    viewport.SetSiblingIndex(g.GetSiblingIndex());
                    viewport.anchorMin = g.anchorMin; viewport.anchorMax = g.anchorMax;
                    viewport.pivot = g.pivot; viewport.anchoredPosition = g.anchoredPosition;
                    viewport.sizeDelta = g.sizeDelta;
                    viewport.localRotation = g.localRotation; viewport.localScale = g.localScale;
                    // A LayoutElement on the grid is copied onto the window so a parent layout
                    // group sizes the window as it sized the grid.
                    LayoutElement le = g.GetComponent<LayoutElement>();
                    if (le != null)
                    {
                        LayoutElement copy = win.AddComponent<LayoutElement>();
                        copy.ignoreLayout = le.ignoreLayout;
                        copy.preferredWidth = le.preferredWidth;
                        copy.preferredHeight = le.preferredHeight;
                        copy.flexibleWidth = le.flexibleWidth;
                        copy.flexibleHeight = le.flexibleHeight;
                    }
                    // The size is read before reparenting. The grid then stretches across the
                    // window's width, hangs from its top edge and keeps its old height, so offset
                    // 0 shows the first row.
                    Vector2 sz = g.rect.size;
                    g.SetParent(viewport, false);
                    g.anchorMin = new Vector2(0f, 1f);
                    g.anchorMax = new Vector2(1f, 1f);
                    g.pivot = new Vector2(0.5f, 1f);
                    g.localRotation = Quaternion.identity; g.localScale = Vector3.one;
                    g.sizeDelta = new Vector2(0f, sz.y);
                    g.anchoredPosition = Vector2.zero;
                }
                // RectMask2D clips every child to the viewport rect; it is only added when
                // missing.
                if (viewport.GetComponent<RectMask2D>() == null) viewport.gameObject.AddComponent<RectMask2D>();
                // Read after reparenting, so it is the grid's position inside the viewport.
                basePos = g.anchoredPosition;
                offset = 0f;
                Plugin.Log.LogInfo("[Tienda] scroll de arriba hacia abajo activado (ventana " + viewport.name + ")");
            }
            if (view != null)
            {
                ShopItemCategory cat = view.CurrentCategoryIndex;
                // A new category starts from the top, since its list may be shorter than the old
                // scroll position.
                if (!hasCat || cat != lastCat)
                {
                    offset = 0f;
                    lastCat = cat;
                    hasCat = true;
                }
            }
            Recalc();
            Apply();
        }

        /// <summary>
        /// Inactive children are not counted. With a GridLayoutGroup the height is rebuilt from
        /// rows: 7 items in 3 columns, cell 100, spacing 10 and padding 20 gives 3 rows and 20 +
        /// 300 + 20 = 340.
        /// </summary>
        private float ContentHeight()
        {
            GridLayoutGroup gl = grid.GetComponent<GridLayoutGroup>();
            int count = 0;
            foreach (Transform t in grid)
            {
                if (t.gameObject.activeSelf) count++;
            }
            if (gl != null)
            {
                float width = grid.rect.width - gl.padding.horizontal;
                // A fixed column count is used as given. Otherwise it is how many cells fit in the
                // padded width with one spacing each, at least 1: width 330, cell 100 and spacing
                // 10 give floor(340 / 110) = 3.
                int cols = gl.constraint == GridLayoutGroup.Constraint.FixedColumnCount
                    ? gl.constraintCount
                    : Mathf.Max(1, Mathf.FloorToInt((width + gl.spacing.x) / (gl.cellSize.x + gl.spacing.x)));
                // Ceiling division, so a partial last row still counts as a row.
                int rows = (count + cols - 1) / Mathf.Max(1, cols);
                return gl.padding.vertical + rows * gl.cellSize.y + Mathf.Max(0, rows - 1) * gl.spacing.y;
            }
            return LayoutUtility.GetPreferredHeight(grid);
        }

        private void Recalc()
        {
            if (grid == null || viewport == null) return;
            // Forces a layout pass so the rect sizes read below are current.
            Canvas.ForceUpdateCanvases();
            float h = ContentHeight();
            maxOffset = Mathf.Max(0f, h - viewport.rect.height);
            // A grid this component reparented does not grow on its own, so its height is raised
            // to the content height; it is never shrunk.
            if (grid.parent == viewport && grid.GetComponent<ContentSizeFitter>() == null)
            {
                if (h > grid.rect.height)
                {
                    grid.sizeDelta = new Vector2(grid.sizeDelta.x, h);
                }
            }
            // Re-clamped because the content may have shrunk since the last scroll.
            offset = Mathf.Clamp(offset, 0f, maxOffset);
            if (!logged && maxOffset > 0f)
            {
                logged = true;
                Plugin.Log.LogInfo("[Tienda] la lista mide " + h.ToString("0") + " y se ve " + viewport.rect.height.ToString("0") + ": rueda del mouse para bajar");
            }
        }

        // Los botones que quedan fuera de la ventana apagan sus colliders.
        private void Apply()
        {
            if (grid == null || viewport == null) return;
            // A positive offset moves the grid up, revealing lower rows.
            grid.anchoredPosition = basePos + new Vector2(0f, offset);
            Vector3[] c = new Vector3[4];
            viewport.GetWorldCorners(c);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so c[1] and
            // c[0] give the top and bottom edges in viewport space.
            float top = viewport.InverseTransformPoint(c[1]).y;
            float bot = viewport.InverseTransformPoint(c[0]).y;
            foreach (Transform t in grid)
            {
                RectTransform rt = t as RectTransform;
                if (rt == null) continue;
                // A child counts as visible when its centre is inside the window with a 1-unit
                // margin. A button that is half showing but whose centre is outside stays
                // disabled.
                float y = viewport.InverseTransformPoint(rt.TransformPoint(rt.rect.center)).y;
                bool on = y <= top + 1f && y >= bot - 1f;
                // Includes colliders on inactive objects, and only writes when the state changes.
                foreach (Collider col in t.GetComponentsInChildren<Collider>(true))
                {
                    if (col.enabled != on) col.enabled = on;
                }
            }
        }

        private void Update()
        {
            if (grid == null || viewport == null || !grid.gameObject.activeInHierarchy) return;
            float delta = Input.mouseScrollDelta.y;
            if (Mathf.Abs(delta) < 0.01f)
            {
                // With no wheel input, every 15th frame re-measures and refreshes the colliders,
                // catching items shown or hidden since Setup.
                if (Time.frameCount % 15 == 0) { Recalc(); Apply(); }
                return;
            }
            // solo mientras estás parado frente a la pared (si no, la rueda hacía scroll
            // en la tienda desde otro cuarto)
            Camera cam = Camera.main;
            if (cam == null) return;
            Vector3 viewp = viewport.TransformPoint(viewport.rect.center);
            Vector3 to = viewp - cam.transform.position;
            // The viewport centre must be within 6 units and inside roughly 53 degrees of the view
            // direction (a dot product of 0.6).
            if (to.magnitude > 6f || Vector3.Dot(cam.transform.forward, to.normalized) < 0.6f) return;
            Recalc();
            GridLayoutGroup gl = grid.GetComponent<GridLayoutGroup>();
            float step = gl != null ? (gl.cellSize.y + gl.spacing.y) : 60f;
            // A positive delta (wheel up) lowers the offset toward the top. Each notch moves half
            // a row, for example (100 + 10) × 0.5 = 55 units.
            offset = Mathf.Clamp(offset - delta * step * 0.5f, 0f, maxOffset);
            Apply();
        }
    }

    /// <summary>Flecha de una o dos páginas en el buscador de la tienda.</summary>
    public class ShopPageButton : Interactable
    {
        public int Dir;
        public ShopViewScreen View;
        public override void Interact(Player player)
        {
            ShopPages.Turn(View, Dir);
        }
    }
}
