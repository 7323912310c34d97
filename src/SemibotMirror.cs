/*
 * Puts two pressable panels above the mirror nearest each PlayerCustomizer in the scene, and
 * drives an optional monster plugin by reflection. SemibotMirror.Tick is meant to be called
 * repeatedly. Every two seconds it finds customizers without buttons, locates their mirror, works
 * out a spot above its frame that faces the viewer, and builds two SemibotButton objects there.
 * Each button flips Semibot's local state when pressed, and repaints only when that state changes.
 * It tears down its own hierarchy once its owner is gone. RepoCompat resolves the plugin's types
 * once, reads its monster cache into Def records, matches queries against them and forwards spawn,
 * clear and horde requests to the plugin's network instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ConsolaCW
{
    /// <summary>
    /// Botones reales sobre el espejo del Semibot.
    ///
    /// Los botones se montan ARRIBA del marco del espejo, dentro de la escena,
    /// para que el jugador los pueda pulsar al apuntarles. Como son objetos
    /// reales, también aparecen reflejados en el espejo.
    /// </summary>
    internal static class SemibotMirror
    {
        /// <summary>
        /// Every button built so far. A customizer counts as served while any button naming it as
        /// Owner is alive, so a customizer whose buttons were all destroyed gets a fresh pair on
        /// the next scan.
        /// </summary>
        static readonly List<SemibotButton> _made = new List<SemibotButton>();
        static float _nextScan;
        /// <summary>
        /// Customizers whose build threw. Nothing removes them, so they are skipped on every later
        /// scan.
        /// </summary>
        static readonly HashSet<PlayerCustomizer> _failed = new HashSet<PlayerCustomizer>();

        public static void Tick()
        {
            // Unity's overloaded == treats destroyed objects as null, so this drops buttons whose
            // GameObject was destroyed, for example by SemibotButton.Update after its owner
            // vanished.
            _made.RemoveAll(b => b == null);

            // Uses unscaled time, so a timeScale of zero does not stop the two-second scan cycle.
            if (Time.unscaledTime < _nextScan) return;
            _nextScan = Time.unscaledTime + 2f;

            // Un par de botones por cada PlayerCustomizer que todavía no tenga.
            PlayerCustomizer[] customizers = UnityEngine.Object.FindObjectsOfType<PlayerCustomizer>();
            for (int i = 0; i < customizers.Length; i++)
            {
                PlayerCustomizer pc = customizers[i];
                if (pc == null || _failed.Contains(pc)) continue;
                // One surviving button is enough to skip this customizer, so a pair with one
                // destroyed member is not completed.
                if (_made.Any(b => b.Owner == pc)) continue;
                try { Make(pc); }
                catch (Exception e)
                {
                    Plugin.Log.LogError("[Semibot] no se pudo poner el botón en el espejo: " + e);
                    _failed.Add(pc);
                }
            }
        }

        /// <summary>Desde dónde mira el jugador local: su cabeza; si no hay
        /// jugador, la cámara principal; si tampoco, la pantalla.</summary>
        static Vector3 ViewPoint(PlayerCustomizer pc)
        {
            Player local = Player.localPlayer;
            if (local != null) return local.HeadPosition();
            if (Camera.main != null) return Camera.main.transform.position;
            // This last fallback only decides which side of the mirror counts as the front.
            return pc.transform.position;
        }

        static void Make(PlayerCustomizer pc)
        {
            Vector3 origin = pc.transform.position;

            // El espejo: el MeshRenderer más cercano que cuelga de un
            // MirrorToggler, tiene el componente Mirror o usa un material M_Mirror*.
            Renderer mirror = null;
            float mirrorDistance = float.MaxValue;
            // Only a strictly smaller distance replaces the current pick, so on a tie the first
            // renderer found wins.
            foreach (MeshRenderer r in UnityEngine.Object.FindObjectsOfType<MeshRenderer>())
            {
                if (r == null) continue;
                bool isMirror = r.GetComponentInParent<MirrorToggler>() != null
                             || r.GetComponent<Mirror>() != null;
                if (!isMirror)
                {
                    foreach (Material m in r.sharedMaterials)
                    {
                        if (m != null && m.name.StartsWith("M_Mirror", StringComparison.OrdinalIgnoreCase))
                        {
                            isMirror = true;
                            break;
                        }
                    }
                }
                if (!isMirror) continue;

                Bounds b = r.bounds;
                float d = Vector3.Distance(b.center, origin);
                if (d < mirrorDistance)
                {
                    mirrorDistance = d;
                    mirror = r;
                }
            }

            // El MirrorToggler solo sirve de orientación y de red de seguridad.
            MirrorToggler anchor = null;
            float best = float.MaxValue;
            // Nearest MirrorToggler to the mirror's center, or to the customizer when no mirror
            // was found. Its distance stays in best for the 3 m check below.
            foreach (MirrorToggler mt in UnityEngine.Object.FindObjectsOfType<MirrorToggler>())
            {
                float d = Vector3.Distance(mt.transform.position, mirror != null ? mirror.bounds.center : origin);
                if (d >= best) continue;
                best = d;
                anchor = mt;
            }

            Bounds area;
            string what;
            // Area used for placement, in priority order: the mirror's world bounds, then a 0.6 x
            // 1.6 x 0.6 box around the toggler, then a 0.5 m cube around the customizer.
            if (mirror != null)
            {
                area = mirror.bounds;
                what = "espejo '" + mirror.name + "' (a " + mirrorDistance.ToString("F1") + " m de la pantalla)";
            }
            else if (anchor != null)
            {
                area = new Bounds(anchor.transform.position, new Vector3(0.6f, 1.6f, 0.6f));
                what = "MirrorToggler '" + anchor.name + "'";
            }
            else
            {
                area = new Bounds(origin, Vector3.one * 0.5f);
                what = "pantalla (no encontré el espejo)";
            }

            // Hacia dónde mira el espejo: el frente del MirrorToggler si está
            // cerca; si no, un eje según la forma del marco. Para no depender
            // de un eje fijo se mira además hacia dónde está el jugador.
            Vector3 normal;
            // Example: a toggler 1.2 m away uses its forward, flattened onto the horizontal plane.
            // Without one, bounds 0.1 wide on x and 1.0 deep on z give x < z, so the normal is the
            // thin x axis.
            if (anchor != null && best < 3f)
            {
                Vector3 f = Vector3.ProjectOnPlane(anchor.transform.forward, Vector3.up);
                normal = f.normalized;
            }
            else
            {
                normal = area.size.x < area.size.z ? Vector3.right : Vector3.forward;
            }
            // A toggler facing straight up or down projects to nearly zero length, and normalizing
            // leaves a zero vector, which would break LookRotation.
            if (normal.sqrMagnitude < 0.5f) normal = Vector3.forward;
            Vector3 toPlayer = ViewPoint(pc) - area.center;
            // Flips the normal toward the viewer. Example: with normal (0,0,1) and the viewer at
            // center + (0,0,-2), the dot product is -2, so the normal becomes (0,0,-1).
            if (Vector3.Dot(normal, toPlayer) < 0f) normal = -normal;

            // ARRIBA del marco, 20 cm sobre el borde y 8 cm adelantados hacia
            // el jugador para quedar FUERA de la superficie del espejo.
            Vector3 center = new Vector3(area.center.x, area.max.y + 0.20f, area.center.z) + normal * 0.08f;
            // El botón apunta hacia el espejo, así el texto queda legible
            // desde el lado del jugador.
            Quaternion rot = Quaternion.LookRotation(-normal, Vector3.up);
            // Buttons sit 0.26 m either side of center, 0.52 m apart. With 0.46 m panels that
            // leaves a 6 cm gap. Since the button faces the same way as a viewer looking at the
            // mirror, style 0 lands on the viewer's left.
            Vector3 right = rot * Vector3.right;

            MakeButton(pc, center - right * 0.26f, rot, 0);
            MakeButton(pc, center + right * 0.26f, rot, 1);
            Plugin.Log.LogInfo("[Semibot] botones flotantes puestos arriba del " + what + " en " + center.ToString("F2") + ", tamaño " + area.size.ToString("F2") + " (frente " + normal + ")");
        }

        static void MakeButton(PlayerCustomizer pc, Vector3 pos, Quaternion rot, int style)
        {
            var root = new GameObject("ConsolaCW Semibot Button");
            root.transform.position = pos;
            root.transform.rotation = rot;

            // Capa Interactable, para que el visor de interacción lo encuentre.
            int layer = LayerMask.NameToLayer("Interactable");

            // CreatePrimitive gives the cube a BoxCollider, which is what the interaction ray
            // hits. If the layer lookup returned -1, the cube stays on its default layer.
            GameObject press = GameObject.CreatePrimitive(PrimitiveType.Cube);
            press.name = "Press";
            if (layer >= 0) press.layer = layer;
            press.transform.SetParent(root.transform, false);
            press.transform.localScale = new Vector3(0.46f, 0.14f, 0.05f);

            // Each button gets its own material, so recoloring one does not affect the other.
            // OnDestroy frees it.
            Shader shader = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
            var mat = new Material(shader);
            press.GetComponent<Renderer>().sharedMaterial = mat;

            var labelGo = new GameObject("Label");
            labelGo.transform.SetParent(root.transform, false);
            // The press cube's front face is at local z -0.025. The label sits 5 mm beyond it, on
            // the viewer's side.
            labelGo.transform.localPosition = new Vector3(0f, 0f, -0.03f);
            var label = labelGo.AddComponent<TextMesh>();
            // Hay que traer la fuente del builtin, porque el TextMesh no la pone
            // sola, y usar su material para que el texto se vea.
            Font font = null;
            // Tries one built-in font, then another. A throw or null from either just moves on,
            // and if neither loads the label keeps its defaults.
            try { font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); }
            catch (Exception) { }
            if (font == null)
            {
                try { font = Resources.GetBuiltinResource<Font>("Arial.ttf"); } catch (Exception) { }
            }
            if (font != null)
            {
                label.font = font;
                var fontRenderer = labelGo.GetComponent<MeshRenderer>();
                fontRenderer.sharedMaterial = font.material;
            }
            // characterSize tiene que ser del mismo orden que la escala del panel:
            // si el texto mide mucho más que el panel, se ve enorme y pixelado.
            label.fontSize = 64;
            label.characterSize = 0.0105f;
            label.anchor = TextAnchor.MiddleCenter;
            label.alignment = TextAlignment.Center;
            label.color = Color.white;

            var glowGo = new GameObject("Glow");
            glowGo.transform.SetParent(root.transform, false);
            // The light sits 15 cm in front of the panel on the viewer's side, with a 1.2 m range.
            glowGo.transform.localPosition = new Vector3(0f, 0f, -0.15f);
            var glow = glowGo.AddComponent<Light>();
            glow.type = LightType.Point;
            glow.range = 1.2f;
            glow.intensity = 0.5f;

            // The component goes on the press cube, the object that has the collider and layer, so
            // interaction reaches it. Root is kept so the whole hierarchy can be removed.
            var button = press.AddComponent<SemibotButton>();
            button.Owner = pc;
            button.Style = style;
            button.Root = root;
            button.Mat = mat;
            button.Label = label;
            button.Glow = glow;

            // _first forces this call to paint the initial state.
            button.Refresh();
            _made.Add(button);
        }
    }

    /// <summary>
    /// Un botón real dentro de la escena que activa o desactiva la forma de
    /// Semibot del jugador local, y muestra su estado con color, texto y luz.
    /// </summary>
    internal class SemibotButton : Interactable
    {
        /// <summary>
        /// When this customizer is destroyed, Update tears the button down.
        /// </summary>
        public PlayerCustomizer Owner;
        /// <summary>
        /// 0 or 1. It is passed to Semibot.SetLocal and compared with Semibot.Style.
        /// </summary>
        public int Style;
        public GameObject Root;
        public Material Mat;
        public TextMesh Label;
        public Light Glow;
        /// <summary>
        /// Last state painted. _first forces the first paint whatever that state is.
        /// </summary>
        bool _shown;
        bool _first = true;

        /// <summary>
        /// On only when the local form is active in this button's own style. With style 1 active,
        /// the style 0 button reads OFF.
        /// </summary>
        bool IsOn { get { return Semibot.LocalOn && Semibot.Style == Style; } }

        public override void Interact(Player player)
        {
            if (player == null || !player.IsLocal) return;
            // If this style is on, this turns the form off. Otherwise, including when the other
            // style is active, it switches to this style.
            Semibot.SetLocal(!IsOn, Style);
            Refresh();
        }

        public void Refresh()
        {
            bool on = IsOn;
            string label = Style == 1 ? "robot alto" : "robot R.E.P.O.";
            // The hover text is set on every call, before the early return.
            hoverText = on ? "Volver a la forma normal" : "Convertirse en " + label;
            // Update calls this every frame, so material and text writes happen only on a state
            // change.
            if (!_first && on == _shown) return;
            _first = false;
            _shown = on;
            Color c = on ? new Color(0.2f, 0.9f, 0.3f) : new Color(0.9f, 0.25f, 0.2f);
            if (Mat != null)
            {
                // Sets both the URP and the Standard color property names, because the shader may
                // be either one. Emission runs at 35% of the base color.
                Mat.SetColor("_BaseColor", c);
                Mat.SetColor("_Color", c);
                Mat.EnableKeyword("_EMISSION");
                Mat.SetColor("_EmissionColor", c * 0.35f);
            }
            if (Label != null)
                Label.text = (Style == 1 ? "ROBOT ALTO" : "ROBOT REPO") + "\n" + (on ? "ON" : "OFF");
            if (Glow != null) Glow.color = c;
        }

        void Update()
        {
            if (Owner == null)
            {
                // El PlayerCustomizer del que colgaba ya no existe.
                UnityEngine.Object.Destroy(Root != null ? Root : gameObject);
                return;
            }
            Refresh();
        }

        void OnDestroy()
        {
            // A material made with new belongs to no GameObject, so it is destroyed here. Root is
            // also destroyed, so removing only the press cube does not leave the label and light
            // behind.
            if (Mat != null) UnityEngine.Object.Destroy(Mat);
            if (Root != null) UnityEngine.Object.Destroy(Root);
        }
    }

    /// <summary>
    /// Lee el catálogo de monstruos de CWRepoMonsters y le pide acciones por
    /// reflexión, así ese plugin es opcional.
    /// </summary>
    internal static class RepoCompat
    {
        /// <summary>
        /// Look returns early once _plugin is set, so _net is never searched again, even when it
        /// was missing from that assembly.
        /// </summary>
        static Type _plugin;
        static Type _net;

        static void Look()
        {
            if (_plugin != null) return;
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t;
                // GetType can throw for some assemblies. Those are skipped.
                try { t = a.GetType("CWRepoMonsters.Plugin", false); }
                catch (Exception) { continue; }
                if (t == null) continue;
                _plugin = t;
                _net = a.GetType("CWRepoMonsters.MonsterNet", false);
                return;
            }
        }

        public static bool Installed { get { Look(); return _plugin != null && _net != null; } }

        /// <summary>
        /// Index is the position in the plugin's Monsters enumeration, which is the number Spawn
        /// passes on.
        /// </summary>
        public class Def { public int Index; public string Id; public string Name; }

        public static List<Def> Monsters()
        {
            var list = new List<Def>();
            Look();
            if (_plugin == null) return list;
            // Reads the plugin's static Cache field, then that object's Monsters field, both by
            // name.
            object cache = _plugin.GetField("Cache").GetValue(null);
            if (cache == null) return list;
            var monsters = cache.GetType().GetField("Monsters").GetValue(cache) as System.Collections.IEnumerable;
            if (monsters == null) return list;
            int i = 0;
            foreach (object m in monsters)
            {
                Type t = m.GetType();
                list.Add(new Def { Index = i++, Id = (string)t.GetField("Id").GetValue(m), Name = (string)t.GetField("Name").GetValue(m) });
            }
            return list;
        }

        static string Norm(string s)
        {
            // Lowercases and keeps only letters and digits. Example: "Big-Slime 2" becomes
            // "bigslime2". Null becomes empty.
            return new string((s ?? "").ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
        }

        /// <summary>
        /// Three tiers, checked in order: exact match, then prefix, then substring, each on Id or
        /// Name. Within a tier the first entry in list order wins. A query with no letters or
        /// digits returns null.
        /// </summary>
        public static Def Find(List<Def> all, string query)
        {
            string q = Norm(query);
            if (q.Length == 0) return null;
            Def exact = all.FirstOrDefault(x => Norm(x.Id) == q || Norm(x.Name) == q);
            if (exact != null) return exact;
            Def starts = all.FirstOrDefault(x => Norm(x.Id).StartsWith(q) || Norm(x.Name).StartsWith(q));
            if (starts != null) return starts;
            return all.FirstOrDefault(x => Norm(x.Id).Contains(q) || Norm(x.Name).Contains(q));
        }

        static object Net()
        {
            Look();
            // A missing type or a null Instance both end in the same not-ready exception.
            object n = _net != null ? _net.GetField("Instance").GetValue(null) : null;
            if (n == null) throw new Exception("ContentRepo todavía no está listo (entra a una partida).");
            return n;
        }

        static void Call(string method, params object[] args)
        {
            object n = Net();
            // Unwraps the reflection wrapper, so callers see the plugin's own exception. Arguments
            // are matched to the method's parameters by position only.
            try { _net.GetMethod(method).Invoke(n, args); }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException ?? e; }
        }

        public static void Spawn(int index, Vector3 pos, float yaw)
        {
            Call("RequestSpawn", new object[] { index, pos, yaw, 0f });
        }

        public static void Clear(Vector3 center)
        {
            Call("RequestClear", new object[] { center, 100000f });
        }

        public static void Horde()
        {
            Call("RequestHorde", new object[0]);
        }
    }
}
