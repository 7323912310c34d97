/*
 * Replaces a player's skinned body with a robot assembled from generated meshes and primitives.
 * Init gathers the player's bones by name, chooses render layers and materials, and then builds
 * one of two bodies: a tall jointed robot laid over the real bones (Style 1), or a compact welded
 * body of lathed meshes. Both hide the game's own renderers. Each LateUpdate re-hides those
 * renderers and swaps the local player's head and arm layers when the camera moves away. It then
 * poses the robot from the hip and head bones, the microphone level, the crouch and tumble flags,
 * the walking speed and the look direction. CameraPoint and HoldPoint give other code an eye point
 * and an arm-tip point. OnDestroy turns the hidden renderers back on and destroys everything the
 * rig created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ConsolaCW
{
    // La máquina recortada que sustituye al cuerpo del jugador.
    internal class SemibotRig : MonoBehaviour
    {
        /// <summary>
        /// Bone names looked up in Init. Hip and Head are required and Init throws without them;
        /// any other name that is absent only appears in the "missing" part of the log line, and
        /// the parts built on it are skipped.
        /// </summary>
        static readonly string[] Names = new[] {
            "Hip","Spine","Torso","Neck","Head",
            "Arm_L","Elbow_L","Hand_L","Arm_R","Elbow_R","Hand_R",
            "Leg_L","Knee_L","Foot_L","Leg_R","Knee_R","Foot_R" };

        // 1 robot alto; cualquier otro valor, el cuerpo soldado
        public int Style = 0;

        /// <summary>
        /// Set only by the Style 1 build. When true, tumbling, walk bob and lean are off, the body
        /// pivot rides the hip bone exactly, and HoldPoint always declines.
        /// </summary>
        private bool _tall;
        /// <summary>
        /// Starts as the body layer, or as a layer the local camera does draw when it skips the
        /// body's own layer.
        /// </summary>
        private int _seeLayer;       // la capa que dibuja tu cámara, para cuando te ves desde fuera

        Player _p;
        GameObject _root;
        /// <summary>
        /// _body and _bodySeen carry the player's colour and are re-tinted when it changes. For
        /// remote players _bodySeen is the same object as _body. All of these are destroyed in
        /// OnDestroy.
        /// </summary>
        Material _body, _joint, _face, _eye, _pupil;
        /// <summary>
        /// Generated pieces that follow two bones each frame. A Seg with Len0 &gt; 0 is a tapered
        /// cone scaled along its length; otherwise it is a cylinder stretched between the two
        /// bones.
        /// </summary>
        readonly List<Seg> _segs = new List<Seg>();
        /// <summary>
        /// Parts pinned to a single bone, with their offset and rotation stored in that bone's
        /// local frame.
        /// </summary>
        readonly List<Att> _atts = new List<Att>();
        /// <summary>
        /// Game renderers this rig has switched off. LateUpdate switches them off again if they
        /// come back on, and OnDestroy switches them back on.
        /// </summary>
        readonly List<Renderer> _hidden = new List<Renderer>();
        /// <summary>
        /// _topPivot is the mouth hinge: rotating it about X lifts the head top. _topTp is the head
        /// top itself, which carries the eyes and the camera point.
        /// </summary>
        Transform _bodyPivot, _hipBone, _headBone, _topPivot;
        /// <summary>
        /// _torsoH is the unsquashed trunk height and _torsoMin the smallest Y scale the trunk may
        /// reach. _headY is the height, in body-pivot space, about which the head yaws and pitches.
        /// </summary>
        float _mouth, _squash, _torsoH, _torsoMin = 1f, _headY;
        /// <summary>
        /// Every mesh built by MeshPart, kept so OnDestroy can free it.
        /// </summary>
        readonly List<Mesh> _meshes = new List<Mesh>();
        /// <summary>
        /// _pupils and _eyeCenters are parallel lists: entry i of one belongs with entry i of the
        /// other. They are filled together in both build paths.
        /// </summary>
        readonly List<Transform> _pupils = new List<Transform>();
        readonly List<Vector3> _eyeCenters = new List<Vector3>();
        /// <summary>
        /// Time at which the eyes pick a new random glance offset.
        /// </summary>
        float _nextDart;
        /// <summary>
        /// _dart is the current random glance target; _dartNow eases toward it.
        /// </summary>
        Vector2 _dart, _dartNow;
        /// <summary>
        /// Whether the local player's head and arm parts are currently moved to the visible layer.
        /// </summary>
        bool _thirdShown;
        /// <summary>
        /// _torsoGrp is scaled to squash the trunk, while _armGrp and _headGrp are lowered by the
        /// same amount. _torsoGrp and _armGrp exist only in the welded body.
        /// </summary>
        Transform _torsoGrp, _headGrp, _armGrp, _topTp;
        Material _bodySeen;
        /// <summary>
        /// Left and right foot bones. Either may be null.
        /// </summary>
        Transform[] _feet;
        /// <summary>
        /// Blend weights from 0 to 1, moved at a fixed rate in LateUpdate so that poses never jump.
        /// </summary>
        float _tumble, _crouch;
        float _yawNow, _pitchNow;
        Quaternion _headRot = Quaternion.identity;
        Vector3 _eyeMid;
        /// <summary>
        /// Smoothed camera point. _camInit is false until the first sample, and again after each
        /// tumble ends, so the point snaps to its target instead of sliding in from an old
        /// position.
        /// </summary>
        Vector3 _camSmooth;
        bool _camInit;
        /// <summary>
        /// _lastHip holds the previous frame's hip position for the speed estimate. _run, _gait and
        /// _walkPhase drive the walk cycle.
        /// </summary>
        Vector3 _lastHip;
        float _speed, _walkPhase, _run, _gait;
        /// <summary>
        /// _headR sets how far the head's rock pivot sits from its centre. _pupilR is how far a
        /// pupil sits from its eye's centre. BuildTall lowers both for its smaller head.
        /// </summary>
        float _headR = 0.25f, _pupilR = 0.092f;
        /// <summary>
        /// Vertical distance from the hip down to the feet, measured in Init. It also serves as the
        /// fallback foot offset when neither foot bone exists.
        /// </summary>
        float _hipToFoot = 0.9f;
        readonly List<Limb> _limbs = new List<Limb>();
        float _holdAimTime = -10f;
        Vector3 _holdDir;            // el apuntado de hecho, en el mismo frame de la malla
        int _holdCalls;              // cuántas veces el agarre pidió el punto desde el último log
        float _nextHoldLog;
        Vector3 _holdGameTarget;     // a dónde pedía el agarre que se pusiera
        Vector3 _holdSet;            // y dónde se puso
        /// <summary>
        /// The body's forward direction at build time, stored in the hip bone's local frame so that
        /// it turns with the hip from then on.
        /// </summary>
        Vector3 _fwdLocal;
        Color _color;
        /// <summary>
        /// Next unscaled time at which the visor colour is checked again.
        /// </summary>
        float _colorCheck;
        readonly List<HandRig> _hands = new List<HandRig>();
        int _dontSee = -1;                 // la capa del juego para cuando te van a ver
        readonly List<GameObject> _localHidden = new List<GameObject>();           // capa de lo tuyo, que se pinta al verte desde fuera
        /// <summary>
        /// One worn texture shared by every rig and every material. It is built on first use and
        /// never destroyed here.
        /// </summary>
        static Texture2D _worn;
        /// <summary>
        /// Next unscaled time at which Hide scans for further skinned renderers.
        /// </summary>
        float _rescan;

        // Hay que saber si te estás mirando desde dentro o desde fuera. La cámara
        // está en la cabeza, y si ahí hay una pared siempre se ve algo que pincha.
        void ThirdPersonCheck()
        {
            // _dontSee is set only for the local player, and only when the layer exists, so remote
            // rigs return here every frame.
            if (_dontSee < 0 || _headBone == null || MainCamera.instance == null) return;
            var d = Vector3.Distance(MainCamera.instance.transform.position, _headBone.position);
            // con margen, que si no parpadea
            bool on = d > (_thirdShown ? 0.6f : 0.9f) && _tumble < 0.02f;
            // Layers are only rewritten when the state flips, not every frame.
            if (on == _thirdShown) return;
            _thirdShown = on;
            // lo tuyo lleva la capa que tu cámara no dibuja; desde fuera se le da
            // la capa que sí se ve
            foreach (var h in _localHidden)
                if (h != null) h.layer = on ? _seeLayer : _dontSee;
        }

        float SwingAngle(Transform a, Transform b)
        {
            var d = Quaternion.Inverse(_bodyPivot.rotation) * (b.position - a.position);
            return Mathf.Atan2(d.z, -d.y) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Builds one arm or leg of the welded body as a lathed capsule pointing along local +Y,
        /// then turns it with Rest so that +Y lies along dir. dir (0.02, -1, 0) normalises to y ≈
        /// -1.0 and becomes a leg. The arm direction (0.87, -0.5, 0.05) normalises to y ≈ -0.50 and
        /// stays an arm. Side is taken from the sign of dir.x.
        /// </summary>
        void AddLimb(Transform parent, Vector3 pos, Vector3 dir, float len, float r0, float r1,
            Material mat, int layer, Transform a, Transform b, float k, float max)
        {
            var prof = new Profile();
            // The profile runs from (0, -r0) around a quarter circle to (r0, 0), tapers straight
            // up to (r1, len - r1), and closes with a quarter circle to (0, len). The part
            // therefore spans from -r0 to len along its axis.
            prof.Arc(Vector2.zero, r0, r0, -90f, 0f, 6);
            prof.Line(new Vector2(r0, 0), new Vector2(r1, len - r1));
            prof.Arc(new Vector2(0, len - r1), r1, r1, 0f, 90f, 6);
            var go = MeshPart("Limb", parent, pos, prof.Lathe(1), mat, layer);
            var l = new Limb();
            l.T = go.transform; l.A = a; l.B = b; l.K = k; l.Max = max; l.Len = len;
            l.Rest = Quaternion.FromToRotation(Vector3.up, dir);
            l.Leg = dir.y < -0.9f;
            l.Side = dir.x < 0 ? -1 : 1;
            // Rest is also the base rotation that LateUpdate composes the swing with each frame.
            go.transform.localRotation = l.Rest;
            l.Angle0 = float.NaN;
            _limbs.Add(l);
        }

        // el agarre avisa de dónde quería poner el objeto y dónde lo puso
        public void HoldSetDone(Vector3 game, Vector3 set) { _holdCalls++; _holdGameTarget = game; _holdSet = set; }

        /// <summary>
        /// Direction an arm takes while holding: the horizontal part of the look direction, tilted
        /// by the look pitch minus 20° and clamped to [-80°, 70°]. Looking level gives a pitch of 0
        /// - 20 = -20, so the arm points 20° below horizontal. Looking 50° up gives 30° up.
        /// Rotating by -pitch about Cross(up, forward), which is the right axis, tilts positive
        /// pitch upward.
        /// </summary>
        Vector3 HoldDir()
        {
            // The fallback covers a look direction that is empty or zero-length.
            var f = _p.data.lookDirection;
            if (f.sqrMagnitude < 1e-4f) f = Forward();
            f.Normalize();
            // del juego se usa la dirección horizontal; la inclinación se recalcula aparte
            var fl = Vector3.ProjectOnPlane(f, Vector3.up);
            // Looking straight up or down leaves no horizontal part, so the body's forward
            // direction is used instead.
            if (fl.sqrMagnitude < 1e-4f) fl = Forward();
            fl.Normalize();
            // la malla no sigue la mira entera, solo un poco de su cuenta
            float pitch = Mathf.Asin(Mathf.Clamp(f.y, -1, 1)) * Mathf.Rad2Deg;
            pitch = Mathf.Clamp(pitch - 20f, -80f, 70f);
            return Quaternion.AngleAxis(-pitch, Vector3.Cross(Vector3.up, fl)) * fl;
        }

        // Lo que el juego iba a poner el objeto, y dónde quedaría el brazo
        // apuntando por la misma línea
        public bool HoldPoint(Vector3 gameTarget, out Vector3 pos)
        {
            // On every false return, pos is still the game's own target, so callers can use it
            // unchanged.
            pos = gameTarget;
            // The tall robot, a dead or missing player, and a tumble past halfway all decline.
            if (_tall || _p == null || _p.data == null || _p.data.dead || _tumble > .5f) return false;
            var dir = HoldDir();
            // El punto sale de la punta del brazo derecho, en la línea de apuntado.
            foreach (var l in _limbs)
            {
                // Legs and left-side limbs are skipped, along with any limb lacking a parent or a
                // positive length. The first limb that remains supplies the point.
                if (l.Leg || l.Side < 0 || l.T == null || l.T.parent == null || l.Len <= 0) continue;
                // The stored length is scaled by the parent's world Y scale so that the point
                // tracks the squashed or resized arm.
                float dist = l.Len * l.T.parent.lossyScale.y;
                // a la punta, o el juego nos responde a lo que él puso y
                // no a dónde se ve
                pos = l.T.position + dir * dist * 1.08f;
                _holdDir = dir;
                _holdAimTime = Time.time;
                return true;
            }
            return false;
        }

        void HoldLog()
        {
            if (_p == null || !_p.IsLocal || _p.data == null || _p.data.currentItem == null || Time.time < _nextHoldLog) return;
            _nextHoldLog = Time.time + 3f;
            var it = _p.data.currentItem;
            var q = it.itemBody != null
                ? (it.itemBody.GetComponent<Rigidbody>() != null ? it.itemBody.GetComponent<Rigidbody>().worldCenterOfMass : it.itemBody.transform.position)
                : it.transform.position;
            // punta del brazo que agarra
            Vector3 tip = Vector3.zero;
            foreach (var l in _limbs)
                if (!l.Leg && l.Side > 0 && l.T != null && l.T.parent != null)
                    tip = l.T.position + _holdDir * l.Len * l.T.parent.lossyScale.y;
            Plugin.Log.LogInfo("[Semibot] agarre: " + (it.item != null ? it.item.name : it.name)
                + " parche=" + _holdCalls + " juego=" + _holdGameTarget.ToString("F2") + " puesto=" + _holdSet.ToString("F2")
                + " objeto=" + q.ToString("F2") + " punta=" + tip.ToString("F2") + " dist=" + Vector3.Distance(q, tip).ToString("F2"));
            _holdCalls = 0;
        }

        // Punto medio de los pies, o 0.9 por debajo de la cadera si no hay pies.
        static Vector3 FootPoint(Dictionary<string, Transform> bones, Vector3 fallback)
        {
            var s = Vector3.zero; int n = 0;
            foreach (var k in new[] { "Foot_L", "Foot_R" })
                if (bones.ContainsKey(k)) { s += bones[k].position; n++; }
            // With both feet present this is their midpoint; feet at heights 0 and 0.1 give 0.05.
            // With one foot it is that foot alone. With neither, the point lies 0.9 straight below
            // the fallback.
            return n > 0 ? s / n : fallback - Vector3.up * 0.9f;
        }

        // Punto fijo de la cámara: entre los ojos, dentro de la cabeza.
        // Devuelve false si no aplica.
        public bool CameraPoint(out Vector3 pos)
        {
            pos = Vector3.zero;
            // The point applies only while tumbling (_tumble ≥ 0.02) and only once a head top
            // exists. Each decline clears _camInit so the next tumble starts with a snap.
            if (_topTp == null || _tumble < 0.02f) { _camInit = false; return false; }
            var raw = _topTp.TransformPoint(_eyeMid);
            // The first sample snaps so the lerp never starts from a stale point.
            if (!_camInit) { _camSmooth = raw; _camInit = true; }
            // la malla se mueve de un fotograma a otro, así que el punto lleva su propio suavizado
            _camSmooth = Vector3.Lerp(_camSmooth, raw, 1f - Mathf.Exp(-Time.deltaTime * 18f));
            pos = _camSmooth;
            return true;
        }

        /// <summary>
        /// Runs from 0 (upright) to 1 (fully tumbled) and moves at 5 per second, so a full change
        /// takes 0.2 s.
        /// </summary>
        public float TumbleBlend { get { return _tumble; } }

        /// <summary>
        /// Must run once before the rig does anything: LateUpdate returns early until _root exists.
        /// The Head/Hip check throws before any object, material or mesh is created, so a failed
        /// Init leaves the rig inert. On success it builds one body style, hides the game's
        /// renderers and poses the robot once.
        /// </summary>
        public void Init(Player p)
        {
            _p = p;
            var skin = p.refs.bodyMeshRenderer;
            var bones = new Dictionary<string, Transform>();
            // When two skinned bones share a name, the first one found wins.
            if (skin != null)
                foreach (var b in skin.bones)
                    if (b != null && !bones.ContainsKey(b.name)) bones[b.name] = b;
            var root = p.refs.rigRoot != null ? p.refs.rigRoot.transform : p.transform;
            // Names the skin did not list are searched for depth-first under the rig root, or
            // under the player itself if there is no rig root.
            foreach (var n in Names)
                if (!bones.ContainsKey(n))
                {
                    var b = FindDeep(root, n);
                    if (b != null) bones[n] = b;
                }
            string missing = string.Join(", ", Names.Where(n => !bones.ContainsKey(n)).ToArray());
            if (!bones.ContainsKey("Head") || !bones.ContainsKey("Hip"))
                throw new Exception("no encontré los huesos Head/Hip. Huesos del cuerpo: " +
                    (skin != null ? string.Join(", ", skin.bones.Where(b => b != null).Select(b => b.name).ToArray()) : "(sin malla)"));

            int bodyLayer = skin != null ? skin.gameObject.layer : p.gameObject.layer;
            // NameToLayer returns -1 for an unknown layer. In that case the head and arms stay on
            // the body layer and the third-person layer swap never runs.
            int dontSee = LayerMask.NameToLayer("LocalDontSee");
            int headLayer = bodyLayer, armLayer = bodyLayer;
            // For the local player, the head and arms go on the layer your own camera does not
            // draw, so you never see the inside of your own head. Setting _dontSee is also what
            // makes Part and MeshPart record those objects in _localHidden.
            if (p.IsLocal && dontSee >= 0) { headLayer = dontSee; armLayer = dontSee; _dontSee = dontSee; }
            if (p.IsLocal)
            {
                // Si tu cámara no dibuja la capa del cuerpo, se busca una que sí.
                var cam = MainCamera.instance != null
                    ? MainCamera.instance.GetComponent<Camera>()
                    : Camera.main;
                // A layer is drawn when its bit is set in the culling mask.
                if (cam != null && (cam.cullingMask & (1 << bodyLayer)) == 0)
                {
                    int was = bodyLayer;
                    // The search prefers layer 0, then takes the lowest drawn layer other than
                    // _dontSee and stops there. With bit 0 clear and bits 3 and 5 set, the result
                    // is 3. If no layer qualifies, the original layer is kept.
                    bodyLayer = (cam.cullingMask & 1) != 0 ? 0 : bodyLayer;
                    for (int i = 0; i < 32 && (cam.cullingMask & (1 << bodyLayer)) == 0; i++)
                        if ((cam.cullingMask & (1 << i)) != 0 && i != dontSee) bodyLayer = i;
                    Plugin.Log.LogInfo("[Semibot] tu cámara no dibuja la capa " + LayerMask.LayerToName(was)
                        + "; uso " + LayerMask.LayerToName(bodyLayer) + " para el cuerpo");
                }
            }
            _seeLayer = bodyLayer;

            _color = BodyColor();
            _body = Mat(_color, 0f, 0.7f, 0.35f, true);
            // The local player sees their own body through a copy darkened to 85% and made less
            // glossy. Remote players share the plain material.
            _bodySeen = p.IsLocal ? Mat(_color * 0.85f, 0f, 0.4f, 0.12f, true) : _body;
            if (p.IsLocal)
            {
                // Lo que ves tú de tu propio cuerpo va sin brillos ni reflejos.
                _bodySeen.SetFloat("_SpecularHighlights", 0f);
                _bodySeen.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
                _bodySeen.SetFloat("_EnvironmentReflections", 0f);
                _bodySeen.EnableKeyword("_ENVIRONMENTREFLECTIONS_OFF");
            }
            // Joint, face, eye and pupil colours are fixed. Face, eye and pupil pass worn = false
            // and so carry no worn texture.
            _joint = Mat(new Color(0.20f, 0.20f, 0.22f), 0f, 0.8f, 0.45f);
            _face = Mat(new Color(0.03f, 0.03f, 0.035f), 0f, 0f, 0.1f, false);
            _eye = Mat(new Color(0.92f, 0.92f, 0.95f), 0.1f, 0f, 0.7f, false);
            _pupil = Mat(Color.black, 0f, 0f, 0.7f, false);

            _root = new GameObject("ConsolaCW Semibot " + p.name);
            var fwd = Forward();
            var hip = bones["Hip"]; var head = bones["Head"];
            _hipBone = hip; _headBone = head; _lastHip = hip.position;
            // el frente siempre fijo, en la forma del cuerpo parado
            _fwdLocal = Quaternion.Inverse(hip.rotation) * fwd;
            // The hip-to-head distance is clamped: 0.7 stays 0.7, while 1.5 becomes 1.2 and 0.1
            // becomes 0.3.
            float headH = Mathf.Clamp(Vector3.Distance(hip.position, head.position), .3f, 1.2f);
            var pivotGO = new GameObject("Body"); pivotGO.transform.SetParent(_root.transform, false);
            _bodyPivot = pivotGO.transform;
            var bp = _bodyPivot;

            // The tall robot is built over the real bones, and Init returns without building the
            // welded parts.
            if (Style == 1)
            {
                // Humanoide alto sobre los huesos reales: eje vertical de la cadera
                // a la cabeza y el frente el de la mira.
                _tall = true;
                var vert = (head.position - hip.position).normalized;
                var frente = Vector3.ProjectOnPlane(fwd, vert);
                bp.position = hip.position;
                // If the look direction runs along the vertical, the pivot keeps its default
                // rotation.
                if (frente.sqrMagnitude > 1e-4f) bp.rotation = Quaternion.LookRotation(frente, vert);
                BuildTall(bones, bp, headH, bodyLayer, headLayer, armLayer);
                Hide();
                // One pose is applied at once, so the parts do not stay at their build positions
                // until the next frame's pass.
                LateUpdate();
                Plugin.Log.LogInfo("[Semibot] robot alto armado para " + PlayerName() + (missing.Length > 0 ? " (faltan huesos: " + missing + ")" : ""));
                return;
            }

            // Worked sizes for headH = 0.7: topY = 1.0, height = 1.34, shoulders = -0.34 + 1.34 ×
            // 0.56 ≈ 0.41.
            float bottom = -0.34f;
            float topY = headH + 0.30f;
            float height = topY - bottom;
            float shoulders = bottom + height * 0.56f;

            // Una pieza para el cuerpo y otra para la cabeza, una malla cada una.
            Transform hipGrp, headGrp; int hipSeg = 0, headSeg = 0;
            // Cuerpo redondeado por abajo y recto hasta el cuello.
            var prof = new Profile();
            // The trunk profile has a flat base, a 0.07 rounded corner, a straight side of radius
            // 0.285 and a flat top just above the shoulders. Lathing at 0.93 makes it 93% as deep
            // as it is wide.
            prof.Line(new Vector2(0, bottom), new Vector2(0.215f, bottom));
            prof.Arc(new Vector2(0.215f, bottom + 0.07f), 0.07f, 0.07f, -90f, 0f, 6);
            prof.Line(new Vector2(0.285f, bottom + 0.07f), new Vector2(0.285f, shoulders + 0.02f));
            prof.Line(new Vector2(0.285f, shoulders + 0.02f), new Vector2(0, shoulders + 0.02f));
            var body = MeshPart("Torso", bp, Vector3.zero, prof.Lathe(0.93f), _bodySeen, bodyLayer);
            // The hip ring sits 30% of the way up the body. It later joins the torso group so it
            // squashes along with the trunk.
            var hipRing = Part(PrimitiveType.Cylinder, bp, new Vector3(0f, bottom + height * 0.30f, 0f), new Vector3(0.582f, 0.012f, 0.5421f), _joint, bodyLayer);
            Part(PrimitiveType.Cylinder, bp, new Vector3(0f, shoulders + 0.02f, 0f), new Vector3(0.545f, 0.018f, 0.505f), _joint, headLayer);
            // With the worked sizes, headBottom = max(0.53, 0.66) = 0.66. The jaw is tall enough
            // to fill the gap from the shoulders up to that height.
            float headBottom = Mathf.Max(shoulders + 0.12f, topY - 0.34f);
            float headBase = shoulders;
            // boca, cierra piel con piel y además tapa lo que quede del peto
            var jp = new Profile();
            jp.Line(new Vector2(0, headBase), new Vector2(0.262f, headBase));
            jp.Line(new Vector2(0.262f, headBase), new Vector2(0.262f, headBottom));
            jp.Line(new Vector2(0.262f, headBottom), new Vector2(0, headBottom));
            MeshPart("Jaw", bp, Vector3.zero, jp.Lathe(0.94f), _body, headLayer);
            // A thin dark disc on top of the jaw is what shows inside the mouth when the top
            // lifts.
            Part(PrimitiveType.Cylinder, bp, new Vector3(0f, headBottom + 0.006f, 0f), new Vector3(0.496f, 0.008f, 0.46624f), _face, headLayer);
            // bisagra del morro
            var hingeGO = new GameObject("Mouth Hinge");
            hingeGO.transform.SetParent(bp, false);
            // The hinge sits at the back edge of the head, and the top is pushed 0.235 forward
            // again beneath it. The closed head therefore stays centred, and a negative X rotation
            // of the hinge lifts the front.
            hingeGO.transform.localPosition = new Vector3(0f, headBottom + 0.012f, -0.235f);
            _topPivot = hingeGO.transform;
            var topGO = new GameObject("Head Top");
            topGO.transform.SetParent(_topPivot, false);
            topGO.transform.localPosition = new Vector3(0f, 0f, 0.235f);
            var top = topGO.transform;
            _topTp = top;
            // With the worked sizes, domeH = 1.0 + 0.02 - 0.22 - 0.66 = 0.14, never less than
            // 0.02.
            float domeH = Mathf.Max(0.02f, topY + 0.02f - 0.22f - headBottom);
            var dome = new Profile();
            dome.Line(new Vector2(0, 0), new Vector2(0.25f, 0));
            dome.Line(new Vector2(0.25f, 0), new Vector2(0.25f, domeH));
            // The dome arc rises a further 0.22 above domeH. The top therefore ends at 0.66 + 0.14
            // + 0.22 = 1.02, which is topY + 0.02.
            dome.Dome(domeH, 0.25f, 0.22f, 10);
            MeshPart("Top", top, Vector3.zero, dome.Lathe(0.94f), _body, headLayer);
            // A dark disc under the head top shows in the mouth opening from above.
            Part(PrimitiveType.Cylinder, top, new Vector3(0f, -0.003f, 0f), new Vector3(0.46f, 0.004f, 0.4324f), _face, headLayer);

            // Eye height is measured from the head top's origin: 1.0 - 0.20 - 0.66 = 0.14 with the
            // worked sizes.
            float eyeY = topY - 0.20f - headBottom;
            float[] sides = { -0.105f, 0.105f };
            foreach (var side in sides)
            {
                // Eyes are spheres of radius 0.1. Each pupil starts 0.09 ahead of its centre, and
                // LateUpdate moves it to _pupilR (0.092) every frame.
                Part(PrimitiveType.Sphere, top, new Vector3(side, eyeY, 0.200f), new Vector3(0.20f, 0.20f, 0.20f), _eye, headLayer);
                // Pastilla corta y gruesa: no sobrepasa la esfera y no parece una mirilla
                _pupils.Add(Part(PrimitiveType.Sphere, top, new Vector3(side, eyeY, 0.290f), new Vector3(0.075f, 0.075f, 0.04f), _pupil, headLayer).transform);
                _eyeCenters.Add(new Vector3(side, eyeY, 0.200f));
            }
            // Camera point for CameraPoint: between the eyes and slightly behind them, inside the
            // head.
            _eyeMid = new Vector3(0f, eyeY, 0.05f);

            // Los grupos: el tronco y su aro van al grupo del torso, que se aplasta;
            // todo lo demás, al de la cabeza.
            var tg = new GameObject("Torso Group"); tg.transform.SetParent(bp, false);
            // The torso group's origin sits at the base of the body, so scaling its Y shrinks the
            // trunk toward the feet rather than toward its middle.
            tg.transform.localPosition = new Vector3(0f, bottom, 0f);
            var hg = new GameObject("Head Group"); hg.transform.SetParent(bp, false);
            // The children are copied to a list first because reparenting changes the set being
            // walked. World positions are kept: trunk pieces go to the torso group and everything
            // else to the head group.
            foreach (var c in bp.Cast<Transform>().ToList())
                if (c != tg.transform && c != hg.transform)
                    c.SetParent(c == body.transform || c == hipRing.transform ? tg.transform : hg.transform, true);
            _torsoGrp = tg.transform; _headGrp = hg.transform;
            _headY = shoulders;
            // With the worked sizes, _torsoH ≈ 0.41 + 0.34 = 0.75.
            _torsoH = shoulders - bottom;
            // lo más que se puede aplastar el tronco
            float crushLoss = (height * 0.5f - (topY - shoulders)) / _torsoH;
            _torsoMin = Mathf.Clamp(crushLoss, 0.12f, 1f);
            // Brazos en su propio grupo, que baja con el tronco al aplastarse.
            var ag = new GameObject("Arm Group");
            ag.transform.SetParent(bp, false);
            _armGrp = ag.transform;
            var feet = FootPoint(bones, hip.position);
            // Only the vertical part of the hip-to-feet offset counts, clamped to [0.4, 1.6].
            _hipToFoot = Mathf.Clamp(Vector3.Dot(hip.position - feet, Vector3.up), 0.4f, 1.6f);
            // For _hipToFoot = 0.9, the legs are 0.9 - 0.34 + 0.06 = 0.62 long, and never shorter
            // than 0.15.
            float legLen = Mathf.Max(0.15f, _hipToFoot + bottom + 0.06f);
            _feet = new[] { bones.ContainsKey("Foot_L") ? bones["Foot_L"] : null,
                            bones.ContainsKey("Foot_R") ? bones["Foot_R"] : null };

            // -1 builds the left side and 1 the right. Each pass adds an arm and then a leg, so
            // the two kinds alternate in _limbs.
            foreach (int sg in new[] { -1, 1 })
            {
                var sfx = sg < 0 ? "_L" : "_R";
                // brazo colgando hacia fuera y abajo; pierna recta hacia abajo
                var dir = new Vector3(sg * 0.87f, -0.5f, 0.05f).normalized;
                // The arm hangs from the side of the trunk at 0.46 long, tapering from 0.095 to
                // 0.026. It lives in the arm group so it drops when the trunk squashes.
                AddLimb(_armGrp, new Vector3(sg * 0.255f, shoulders - 0.12f, 0f), dir, 0.46f, 0.095f, 0.026f,
                    _body, armLayer, bones.ContainsKey("Arm" + sfx) ? bones["Arm" + sfx] : null,
                    bones.ContainsKey("Elbow" + sfx) ? bones["Elbow" + sfx] : null, 0.35f, 25f);
                // The hand bone is what the arm reaches toward while an item is held.
                if (_limbs.Count > 0 && bones.ContainsKey("Hand" + sfx)) _limbs[_limbs.Count - 1].H = bones["Hand" + sfx];
                dir = new Vector3(sg * 0.02f, -1f, 0).normalized;
                // Legs hang from the body pivot, not from a group, so squashing scales them
                // directly through totalSquash instead.
                AddLimb(bp, new Vector3(sg * 0.1f, bottom + 0.05f, 0.02f), dir, legLen, 0.105f, 0.03f,
                    _bodySeen, bodyLayer, bones.ContainsKey("Leg" + sfx) ? bones["Leg" + sfx] : null,
                    bones.ContainsKey("Knee" + sfx) ? bones["Knee" + sfx] : null, 0.6f, 28f);
            }
            Hide();
            LateUpdate();
            Plugin.Log.LogInfo("[Semibot] robot armado para " + PlayerName() + (missing.Length > 0 ? " (faltan huesos: " + missing + ")" : ""));
        }



        /// <summary>
        /// Uses the Photon owner's nickname when the view and its owner exist, and the object's
        /// name otherwise.
        /// </summary>
        string PlayerName()
        {
            return _p.refs.view != null && _p.refs.view.Owner != null ? _p.refs.view.Owner.NickName : _p.name;
        }

        /// <summary>
        /// Horizontal facing, taken from the animator transform or the player transform, then the
        /// look direction, and finally world forward when all of those are near vertical.
        /// </summary>
        Vector3 Forward()
        {
            var d = _p.refs.animatorTransform != null ? _p.refs.animatorTransform.forward : _p.transform.forward;
            d = Vector3.ProjectOnPlane(d, Vector3.up);
            if (d.sqrMagnitude < 0.01f) d = Vector3.ProjectOnPlane(_p.data.lookDirection, Vector3.up);
            return d.sqrMagnitude < 0.01f ? Vector3.forward : d.normalized;
        }

        /// <summary>
        /// Uses the visor colour once one is set, and a fixed orange until then.
        /// </summary>
        Color BodyColor()
        {
            var visor = _p.refs.visor;
            if (visor != null && visor.visorColor.IsSome) return visor.visorColor.Value;
            return new Color(1f, 0.55f, 0.10f);
        }

        /// <summary>
        /// Material properties are set under both the URP names and the Standard names, so
        /// whichever shader was found reads its own.
        /// </summary>
        static Material Mat(Color c, float glow, float metal, float smooth, bool worn = true)
        {
            var shader = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
            var m = new Material(shader);
            Tint(m, c, glow);
            m.SetFloat("_Metallic", metal);
            m.SetFloat("_Smoothness", smooth);      // URP
            m.SetFloat("_Glossiness", smooth);      // Standard
            if (worn)
            {
                var wt = WornTexture();
                m.SetTexture("_BaseMap", wt); m.SetTexture("_MainTex", wt);
            }
            return m;
        }

        // Textura gastada compartida: ruido que se repite sin costuras y unos rasguños.
        static Texture2D WornTexture()
        {
            // Built once on first use and then shared.
            if (_worn != null) return _worn;
            const int n = 256;
            var tex = new Texture2D(n, n, TextureFormat.RGBA32, true); tex.wrapMode = TextureWrapMode.Repeat;
            // The fixed seed produces the same texture on every run and for every rig.
            var rnd = new System.Random(1234);
            float ox = (float)rnd.NextDouble() * 100f, oy = (float)rnd.NextDouble() * 100f;
            var px = new Color[n * n];
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    float u = x / (float)n, v = y / (float)n;
                    // periódico en los bordes
                    float noise = Tile(u, v, 6f, ox, oy) * .6f + Tile(u, v, 18f, ox + 31f, oy + 7f) * .3f
                              + Tile(u, v, 48f, ox + 5f, oy + 51f) * .1f;
                    // Brightness centres on 0.78, with a slight warm cast from the lower green and
                    // blue.
                    float l = .78f + .30f * noise;
                    px[y * n + x] = new Color(l, l * .98f, l * .95f, 1f);
                }
            // unos rasguños
            for (int i = 0; i < 70; i++)
            {
                float x0 = (float)rnd.NextDouble() * n, y0 = (float)rnd.NextDouble() * n;
                float ang = (float)(rnd.NextDouble() * Math.PI), len = 8f + (float)rnd.NextDouble() * 30f;
                float f = .82f + (float)rnd.NextDouble() * .30f;
                for (int s = 0; s < len; s++)
                {
                    // The double modulo wraps negative coordinates onto the far edge: -3 % 256 is
                    // -3, adding 256 gives 253, and 253 % 256 is 253.
                    int x = ((int)(x0 + Mathf.Cos(ang) * s) % n + n) % n;
                    int y = ((int)(y0 + Mathf.Sin(ang) * s) % n + n) % n;
                    // Multiplying a Color also scales its alpha, so alpha is set back to 1.
                    px[y * n + x] *= f; px[y * n + x].a = 1f;
                }
            }
            // Apply(true) also rebuilds the mipmaps that the texture was created with.
            tex.SetPixels(px); tex.Apply(true);
            _worn = tex; return tex;
        }

        // suavizado con periodo: los bordes tienen el mismo valor en ambos extremos
        static float Tile(float u, float v, float f, float ox, float oy)
        {
            // Four samples are taken: at (u,v) and shifted by one period in u, in v and in both.
            // The lerps by u and v make u = 1 return exactly the u = 0 value, and likewise for v,
            // so the texture tiles. The result is remapped from [0, 1] to [-1, 1].
            float a = Mathf.PerlinNoise(ox + u * f, oy + v * f);
            float b = Mathf.PerlinNoise(ox + (u - 1f) * f, oy + v * f), c = Mathf.PerlinNoise(ox + u * f, oy + (v - 1f) * f);
            float d = Mathf.PerlinNoise(ox + (u - 1f) * f, oy + (v - 1f) * f);
            float a2 = Mathf.Lerp(a, b, u), c2 = Mathf.Lerp(c, d, u);
            return Mathf.Lerp(a2, c2, v) * 2f - 1f;
        }

        /// <summary>
        /// Sets colour under both URP and Standard names. Emission is only switched on when glow
        /// &gt; 0.
        /// </summary>
        static void Tint(Material m, Color c, float glow)
        {
            m.SetColor("_BaseColor", c);        // URP
            m.SetColor("_Color", c);            // Standard
            if (glow > 0f)
            {
                m.EnableKeyword("_EMISSION");
                m.SetColor("_EmissionColor", c * glow);
            }
        }

        // Pieza primitiva sin colisionador; el llamador decide de qué cuelga.
        GameObject Part(PrimitiveType type, Transform parent, Vector3 localPos, Vector3 scale, Material mat, int layer)
        {
            // The collider is removed at once, so the robot's parts never collide with the world
            // or the player.
            var go = GameObject.CreatePrimitive(type);
            var col = go.GetComponent<Collider>();
            if (col != null) DestroyImmediate(col);
            go.layer = layer;
            // Only local-player parts on the hidden layer are recorded, for ThirdPersonCheck to
            // swap.
            if (_dontSee >= 0 && layer == _dontSee) _localHidden.Add(go);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = scale;
            go.GetComponent<Renderer>().sharedMaterial = mat;
            return go;
        }

        void AddSeg(PrimitiveType type, Transform a, Transform b, float thick, Material mat, int layer)
        {
            if (a == null || b == null) return;
            var go = Part(type, _root.transform, Vector3.zero, Vector3.one, mat, layer);
            _segs.Add(new Seg { A = a, B = b, T = go.transform, Thick = thick });
        }

        // Una pieza con malla propia. Si va en la capa que tu cámara no dibuja,
        // se apunta para mostrarla cuando te ves desde fuera.
        GameObject MeshPart(string name, Transform parent, Vector3 localPos, Mesh mesh, Material mat, int layer)
        {
            var go = new GameObject(name);
            go.layer = layer;
            // Same rule as Part: parts on the hidden layer are recorded for the third-person layer
            // swap.
            if (_dontSee >= 0 && layer == _dontSee) _localHidden.Add(go);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = mat;
            // The mesh is tracked for OnDestroy, since meshes made with new Mesh are not freed
            // with their object.
            _meshes.Add(mesh);
            return go;
        }

        /// <summary>
        /// Overload with no extra length past the second bone.
        /// </summary>
        void AddTaper(Transform a, Transform b, float r0, float r1, int layer, Material mat) { AddTaper(a, b, r0, r1, layer, mat, 0f); }

        /// <summary>
        /// Adds a tapered cone from bone a to bone b that LateUpdate keeps in place, aimed at b and
        /// stretched to the current distance. Either bone being null adds nothing.
        /// </summary>
        void AddTaper(Transform a, Transform b, float r0, float r1, int layer, Material mat, float extra)
        {
            if (a == null || b == null) return;
            // El cono va del largo del hueso más la holgura, y luego se estira con él.
            float naturalLen = Vector3.Distance(a.position, b.position);
            // The cone is never shorter than its two end caps plus 0.02. For radii 0.07 and 0.052,
            // that minimum is 0.142.
            float len = Mathf.Max(naturalLen + extra, r0 + r1 + 0.02f);
            // A positive Len0 makes LateUpdate place the cone at bone a and scale its length. For
            // example, with Len0 = 0.4, bones now 0.5 apart and no extra, the scale is 1.25,
            // clamped to [0.6, 1.6].
            _segs.Add(new Seg { A = a, B = b, Len0 = len, Extra = extra,
                T = MeshPart("Limb", _root.transform, Vector3.zero, Cone(len, r0, r1), mat, layer).transform });
        }

        // Cono con casquetes redondeados en los extremos.
        static Mesh Cone(float len, float r0, float r1)
        {
            // Same capsule outline as AddLimb: base centre at the origin, tip along +Y at len.
            var prof = new Profile();
            prof.Arc(Vector2.zero, r0, r0, -90f, 0f, 6);
            prof.Line(new Vector2(r0, 0), new Vector2(r1, len - r1));
            prof.Arc(new Vector2(0, len - r1), r1, r1, 0f, 90f, 6);
            return prof.Lathe(1f);
        }

        // Pinza de tres dedos sobre una palma redonda.
        void AddHand(Transform elbow, Transform hand, int layer)
        {
            // A hand needs both the elbow and the wrist, because LateUpdate aims it along the line
            // between them.
            if (elbow == null || hand == null) return;
            var go = new GameObject("Hand");
            go.transform.SetParent(_root.transform, false);
            Part(PrimitiveType.Sphere, go.transform, Vector3.zero, new Vector3(0.06f, 0.050f, 0.06f), _joint, layer);
            for (int f = 0; f < 3; f++)
            {
                // Fingers sit at 30°, 150° and 270° around the palm, each tipped 30° outward. A
                // second segment starts 0.055 along each finger and bends a further 38°.
                float a = f * 120f + 30f;
                var spread = new GameObject("Finger");
                spread.transform.SetParent(go.transform, false);
                spread.transform.localRotation = Quaternion.Euler(0f, a, 0f) * Quaternion.Euler(0f, 0f, -30f);
                MeshPart("F1", spread.transform, Vector3.zero, Cone(0.06f, 0.012f, 0.009f), _body, layer);
                var tip = new GameObject("Tip");
                tip.transform.SetParent(spread.transform, false);
                tip.transform.localPosition = new Vector3(0f, 0.055f, 0f);
                tip.transform.localRotation = Quaternion.Euler(0f, 0f, 38f);
                MeshPart("F2", tip.transform, Vector3.zero, Cone(0.05f, 0.009f, 0.003f), _body, layer);
            }
            // LateUpdate places the hand 2 cm past the wrist and aims it along elbow → wrist.
            _hands.Add(new HandRig { E = elbow, H = hand, T = go.transform });
        }

        // Robot alto con juntura articulada en cada hueso y esfera en cada bisagra.
        void BuildTall(Dictionary<string, Transform> bones, Transform bp, float L, int bodyLayer, int headLayer, int armLayer)
        {
            // L is the hip-to-head distance. For L = 0.7, the torso ends at topY = 0.53 above the
            // pelvis, which spans -0.17 to 0.10.
            float bottom = -0.17f, top = 0.10f, topY = L - 0.17f;

            var pelvis = new Profile();
            pelvis.Line(new Vector2(0f, bottom), new Vector2(0.185f, bottom));
            pelvis.Arc(new Vector2(0.185f, bottom + 0.03f), 0.03f, 0.03f, -90f, 0f, 4);
            pelvis.Line(new Vector2(0.215f, bottom + 0.03f), new Vector2(0.215f, top - 0.03f));
            pelvis.Arc(new Vector2(0.185f, top - 0.03f), 0.03f, 0.03f, 0f, 90f, 4);
            pelvis.Line(new Vector2(0.185f, top), new Vector2(0f, top));
            MeshPart("Pelvis", bp, Vector3.zero, pelvis.Lathe(0.9f), _bodySeen, bodyLayer);
            var torso = new Profile();
            torso.Line(new Vector2(0f, top - 0.02f), new Vector2(0.200f, top - 0.02f));
            torso.Line(new Vector2(0.200f, top - 0.02f), new Vector2(0.200f, topY - 0.05f));
            torso.Arc(new Vector2(0.150f, topY - 0.05f), 0.05f, 0.05f, 0f, 90f, 6);
            torso.Line(new Vector2(0.150f, topY), new Vector2(0f, topY));
            MeshPart("Torso", bp, Vector3.zero, torso.Lathe(0.88f), _bodySeen, bodyLayer);
            // aro entre pelvis y torso
            Part(PrimitiveType.Cylinder, bp, new Vector3(0f, top + 0.005f, 0f), new Vector3(0.436f, 0.006f, 0.393f), _joint, bodyLayer);

            // cabeza, encima del torso
            var hg = new GameObject("Head Group"); hg.transform.SetParent(bp, false);
            // This build has no torso or arm group and leaves _torsoMin at 1. The squash in
            // LateUpdate therefore leaves it unchanged and its drop stays 0.
            _headGrp = hg.transform; _headY = topY; _headR = 0.19f; _pupilR = 0.08f;
            var head = hg.transform;

            // The jaw runs from just below the torso top to 0.13 above it.
            float jawBot = topY - 0.03f, jawTop = topY + 0.13f;
            var jaw = new Profile();
            jaw.Line(new Vector2(0f, jawBot), new Vector2(0.197f, jawBot));
            jaw.Line(new Vector2(0.197f, jawBot), new Vector2(0.197f, jawTop));
            jaw.Line(new Vector2(0.197f, jawTop), new Vector2(0f, jawTop));
            MeshPart("Jaw", head, Vector3.zero, jaw.Lathe(0.95f), _body, headLayer);
            Part(PrimitiveType.Cylinder, head, new Vector3(0f, jawTop + 0.005f, 0f), new Vector3(0.376f, 0.007f, 0.3572f), _face, headLayer);
            // bisagra del morro
            var hinge = new GameObject("Mouth Hinge");
            hinge.transform.SetParent(head, false);
            // Same hinge arrangement as the welded head: pivot at the back edge, top shifted
            // forward by the same amount.
            hinge.transform.localPosition = new Vector3(0f, jawTop + 0.01f, -0.1805f);
            _topPivot = hinge.transform;
            var ht = new GameObject("Head Top");
            ht.transform.SetParent(_topPivot, false);
            ht.transform.localPosition = new Vector3(0f, 0f, 0.1805f);
            var headTop = ht.transform;
            _topTp = headTop;
            var dome = new Profile();
            dome.Line(new Vector2(0, 0), new Vector2(0.19f, 0)); dome.Line(new Vector2(0.19f, 0), new Vector2(0.19f, 0.07f));
            // The dome is a flat-based cylinder 0.07 high topped by a quarter ellipse 0.19 high.
            dome.Dome(0.07f, 0.19f, 0.19f, 10);
            MeshPart("Top", headTop, Vector3.zero, dome.Lathe(0.95f), _body, headLayer);
            foreach (float side in new[] { -0.095f, 0.095f })
            {
                // Eyes have radius 0.085. Pupils start 0.08 ahead, matching _pupilR.
                var q = new Vector3(side, 0.1f, 0.15f);
                Part(PrimitiveType.Sphere, headTop, q, new Vector3(0.17f, 0.17f, 0.17f), _eye, headLayer);
                _pupils.Add(Part(PrimitiveType.Sphere, headTop, q + Vector3.forward * 0.08f, new Vector3(0.065f, 0.065f, 0.034f), _pupil, headLayer).transform);
                _eyeCenters.Add(q);
            }
            _eyeMid = new Vector3(0f, 0.1f, 0.05f);

            // Brazos y piernas van sobre los huesos reales: un cono por tramo y
            // una esfera en codos y rodillas.
            foreach (var sfx in new[] { "_L", "_R" })
            {
                var arm = bones.ContainsKey("Arm" + sfx) ? bones["Arm" + sfx] : null;
                var elbow = bones.ContainsKey("Elbow" + sfx) ? bones["Elbow" + sfx] : null;
                var hand = bones.ContainsKey("Hand" + sfx) ? bones["Hand" + sfx] : null;
                var leg = bones.ContainsKey("Leg" + sfx) ? bones["Leg" + sfx] : null;
                var knee = bones.ContainsKey("Knee" + sfx) ? bones["Knee" + sfx] : null;
                var foot = bones.ContainsKey("Foot" + sfx) ? bones["Foot" + sfx] : null;
                // el hombro se pone en el flanco del torso, del lado del hueso real
                Transform shoulderGo = arm;
                // The shoulder is placed on the torso's flank instead of at the real arm bone.
                // Without an arm bone, the upper-arm cone starts at nothing and is skipped.
                if (arm != null && _hipBone != null)
                {
                    var right = Vector3.Cross(Vector3.up, Forward());
                    // The side is decided by where the real arm bone lies relative to the hip,
                    // along the body's right axis (Cross(up, forward)). It is not taken from the
                    // "_L"/"_R" suffix.
                    float sign = Vector3.Dot(arm.position - _hipBone.position, right) < 0f ? -1f : 1f;
                    var sh = new GameObject("Shoulder" + sfx);
                    sh.transform.SetParent(bp, false);
                    sh.transform.localPosition = new Vector3(sign * 0.23f, _headY - 0.07f, 0f);
                    shoulderGo = sh.transform;
                    Part(PrimitiveType.Sphere, shoulderGo, Vector3.zero, Vector3.one * 0.085f, _body, armLayer);
                }
                AddTaper(shoulderGo, elbow, 0.040f, 0.032f, armLayer, _body);
                // An elbow sphere pinned to the bone with no offset, so it stays centred on the
                // joint.
                if (elbow != null) AddAtt(PrimitiveType.Sphere, elbow, Vector3.zero, Quaternion.identity, Vector3.one * 0.07f, _joint, armLayer);
                AddTaper(elbow, hand, 0.032f, 0.022f, armLayer, _body);
                AddHand(elbow, hand, armLayer);
                AddTaper(leg, knee, 0.070f, 0.052f, bodyLayer, _bodySeen);
                if (knee != null) AddAtt(PrimitiveType.Sphere, knee, Vector3.zero, Quaternion.identity, Vector3.one * 0.1f, _joint, bodyLayer);
                // The extra 0.09 runs the shin cone past the foot bone so it reaches the ground.
                AddTaper(knee, foot, 0.052f, 0.010f, bodyLayer, _bodySeen, 0.090f);
            }
        }

        void OldLimb(string a, string b, string c, float thick, Dictionary<string, Transform> bones, int layer)
        {
            if (bones.ContainsKey(a) && bones.ContainsKey(b)) AddSeg(PrimitiveType.Cylinder, bones[a], bones[b], thick, _joint, layer);
            if (bones.ContainsKey(b) && bones.ContainsKey(c)) AddSeg(PrimitiveType.Cylinder, bones[b], bones[c], thick * 0.9f, _joint, layer);
        }

        /// <summary>
        /// Converts the offset and rotation into the bone's local frame once. LateUpdate then
        /// rebuilds the world pose from the bone each frame.
        /// </summary>
        void AddAtt(PrimitiveType type, Transform bone, Vector3 worldOffset, Quaternion worldRot, Vector3 scale, Material mat, int layer)
        {
            var go = Part(type, _root.transform, Vector3.zero, scale, mat, layer);
            _atts.Add(new Att { Bone = bone, T = go.transform,
                Pos = Quaternion.Inverse(bone.rotation) * worldOffset,
                Rot = Quaternion.Inverse(bone.rotation) * worldRot });
        }

        /// <summary>
        /// Depth-first search. The first transform with a matching name wins, and null means none
        /// was found.
        /// </summary>
        static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform c in t)
            {
                var f = FindDeep(c, name);
                if (f != null) return f;
            }
            return null;
        }

        /// <summary>
        /// The main body renderer is hidden on every call. Other skinned renderers under the player
        /// are hidden by a scan that runs at most once per second and skips anything belonging to
        /// an ItemInstance, so held items stay visible.
        /// </summary>
        void Hide()
        {
            HideOne(_p.refs.bodyMeshRenderer);
            if (Time.unscaledTime > _rescan)
            {
                _rescan = Time.unscaledTime + 1f;
                foreach (var r in _p.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                    if (r.enabled && r.GetComponentInParent<ItemInstance>() == null)
                    {
                        // Only renderers not already recorded are logged, so each one appears
                        // once.
                        if (!_hidden.Contains(r)) Plugin.Log.LogInfo("[Semibot] escondo malla '" + r.name + "' de " + PlayerName());
                        HideOne(r);
                    }
            }
            // Si algo la reactiva, se vuelve a apagar.
            foreach (var r in _hidden)
                if (r != null && r.enabled) r.enabled = false;
            // El visor y su cara del juego también se ocultan.
            if (_p.refs.visor != null)
            {
                HideOne(_p.refs.visor.visorRenderer);
                if (_p.refs.visor.visorFaceText != null)
                    HideOne(_p.refs.visor.visorFaceText.GetComponent<Renderer>());
            }
        }

        /// <summary>
        /// A renderer that is already disabled is left alone and not recorded, so OnDestroy will
        /// not switch on something the game itself had turned off.
        /// </summary>
        void HideOne(Renderer r)
        {
            if (r == null || !r.enabled) return;
            r.enabled = false;
            if (!_hidden.Contains(r)) _hidden.Add(r);
        }

        /// <summary>
        /// Runs after animation, so the bone positions it reads are this frame's. The order
        /// matters: the body pivot must be placed before head, limbs and pupils are posed relative
        /// to it.
        /// </summary>
        void LateUpdate()
        {
            if (_p == null || _root == null) return;
            Hide();
            ThirdPersonCheck();

            // eslabones genéricos: siguen a sus dos huesos
            foreach (var s in _segs)
            {
                if (s.A == null || s.B == null) continue;
                var a = s.A.position; var b = s.B.position;
                var d = b - a; float len = d.magnitude;
                // Bones that touch leave the piece at identity rotation.
                s.T.rotation = len > 0.0001f ? Quaternion.FromToRotation(Vector3.up, d) : Quaternion.identity;
                if (s.Len0 > 0f)
                { s.T.position = a; s.T.localScale = new Vector3(1f, Mathf.Clamp((len + s.Extra) / s.Len0, 0.6f, 1.6f), 1f); }
                else { s.T.position = (a + b) * 0.5f; s.T.localScale = new Vector3(s.Thick, Mathf.Max(len * .5f, 0.01f), s.Thick); }
            }

            // la boca se abre con el micrófono
            if (_topPivot != null)
            {
                float mic = (_p.data != null && !_p.data.dead) ? _p.data.microphoneValue : 0f;
                // Levels below 0.02 keep the mouth shut. 0.3 gives (0.28 × 3.5) ≈ 0.98, and about
                // 0.306 or more opens it fully.
                float wantOpen = Mathf.Clamp01((mic - 0.02f) * 3.5f);
                // The mouth opens faster (rate 25) than it closes (rate 12).
                _mouth = Mathf.Lerp(_mouth, wantOpen, 1f - Mathf.Exp(-Time.deltaTime * (wantOpen > _mouth ? 25f : 12f)));
                // Fully open lifts the head top 38° about the hinge at its back.
                _topPivot.localRotation = Quaternion.Euler(-38f * _mouth, 0f, 0f);
            }
            // The local player reads Tumble.On and others read Semibot.TumbleFlag. The tall robot
            // never tumbles.
            bool wantTumble = !_tall && _p.data != null && (_p.IsLocal ? Tumble.On : Semibot.TumbleFlag(_p));
            _tumble = Mathf.MoveTowards(_tumble, wantTumble ? 1f : 0f, Time.deltaTime * 5f);
            // Crouch is ignored while a tumble is wanted.
            bool wantCrouch = _p.data != null && _p.data.isCrouching && !wantTumble;
            _crouch = Mathf.MoveTowards(_crouch, wantCrouch ? 1f : 0f, Time.deltaTime * 6f);
            // Standing gives 1, crouching 0.7 and tumbling 0.5. Fully crouched and half tumbled
            // gives lerp(0.7, 0.5, 0.5) = 0.6.
            float totalSquash = Mathf.Lerp(Mathf.Lerp(1f, 0.7f, _crouch), 0.5f, _tumble);

            // velocidad horizontal de la cadera, suavizada y sin saltos bruscos
            if (_hipBone != null && Time.deltaTime > 0f)
            {
                var hp = _hipBone.position;
                // Per-frame hip velocity, horizontal part only.
                var raw = (hp - _lastHip) / Time.deltaTime; _lastHip = hp;
                raw.y = 0f;
                float mag = Mathf.Min(raw.magnitude, 9f);
                // Speeds above 15 are treated as a teleport and count as 0. Speeds between 9 and
                // 15 are capped at 9.
                if (raw.magnitude > 15f) mag = 0f;
                _speed = Mathf.Lerp(_speed, mag, 1f - Mathf.Exp(-Time.deltaTime * 8f));
                // el juego sabe si corres, pero solo cuenta si de verdad te mueves
                bool sprint = _p.data != null && _p.data.isSprinting && _speed > 2f;
                // The run target rises from 0 at 3.8 to 1 at 6, so 4.9 gives 0.5. Sprinting above
                // 2 forces it to 1.
                float target = Mathf.Max(sprint ? 1f : 0f, Mathf.InverseLerp(3.8f, 6f, _speed));
                _run = Mathf.MoveTowards(_run, target, Time.deltaTime * 3f);
                // en el aire camina menos
                float airborne = _p.data != null && !_p.data.isGrounded && _p.data.sinceGrounded > 0.25f ? 0.3f : 1f;
                // Full gait at 2.2 or more, none while tumbling.
                _gait = Mathf.MoveTowards(_gait, Mathf.Clamp01(_speed / 2.2f) * airborne * (1f - _tumble), Time.deltaTime * 4f);
                // The phase advances at 7.5 rad/s walking and 15 rad/s running, scaled by gait.
                // The 1e-3 floor keeps it creeping while standing.
                _walkPhase += Time.deltaTime * Mathf.Lerp(7.5f, 15f, _run) * Mathf.Max(_gait, 1e-3f);
            }

            // El cuerpo entero sigue el eje de la cadera a la cabeza con el frente fijo.
            if (_bodyPivot != null && _hipBone != null && _headBone != null)
            {
                var headDir = _headBone.position - _hipBone.position;
                if (headDir.sqrMagnitude < 1e-4f) headDir = Vector3.up;
                var up = headDir.normalized;
                // The stored forward is turned by the hip's current rotation and flattened onto
                // the plane across the hip-to-head axis.
                var f = Vector3.ProjectOnPlane(_hipBone.rotation * _fwdLocal, up); // frente fijo sobre el hueso
                if (f.sqrMagnitude < 1e-4f) f = Vector3.ProjectOnPlane(Forward(), up);
                _bodyPivot.rotation = Quaternion.LookRotation(f, up);
                _bodyPivot.localScale = Vector3.one;
                // la cadera se ancla donde están los pies
                var feet = _hipBone.position - up * _hipToFoot;
                if (_feet != null)
                {
                    var s = Vector3.zero; int n = 0;
                    foreach (var fo in _feet) if (fo != null) { s += fo.position; n++; }
                    if (n > 0) feet = s / n;
                }
                // altura del cuerpo sobre los pies, aplastada al agacharse o rodar
                float sink = Mathf.Max(0f, _hipToFoot - 0.34f);
                // For _hipToFoot = 0.9 with the feet straight below: sink = 0.56. Standing gives
                // extra = -0.9 + 0.56 + 0.34 = 0, so the pivot sits at the hip. Crouched (squash
                // 0.7) gives -0.9 + 0.392 + 0.34 = -0.168, so the body sinks that far.
                float extra = Vector3.Dot(feet - _hipBone.position, up) + (sink * totalSquash + 0.34f) * 1f;
                _bodyPivot.position = _tall ? _hipBone.position : _hipBone.position + up * extra;
                // Al caminar se balancea en altura y cabecea; al correr se inclina hacia delante.
                if (!_tall && _gait > 1e-3f)
                {
                    // The absolute sine bobs twice per stride, from 0.03 high walking to 0.085
                    // running.
                    float bob = Mathf.Abs(Mathf.Sin(_walkPhase)) * Mathf.Lerp(0.030f, 0.085f, _run) * _gait;
                    float roll = Mathf.Sin(_walkPhase) * Mathf.Lerp(5f, 3f, _run) * _gait;
                    float lean = Mathf.Lerp(3f, 18f, _run) * _gait;
                    _bodyPivot.position += up * bob;
                    // Positive X leans the body forward, up to 18° at a full run. Z rolls it 5° to
                    // 3° side to side.
                    _bodyPivot.rotation = _bodyPivot.rotation * Quaternion.Euler(lean, 0f, roll);
                }
            }
            // El aplastado del tronco y el giro de la cabeza hacia donde se mira.
            if (_headGrp != null)
            {
                // A crouch squashes at most 45% of the way, while a tumble squashes fully.
                _squash = Mathf.Max(_crouch * .45f, _tumble);
                // With _torsoMin = 0.12 and squash 0.45: 1 - 0.88 × 0.45 ≈ 0.60.
                float tScale = Mathf.Lerp(1f, _torsoMin, _squash);
                if (_torsoGrp != null) _torsoGrp.localScale = new Vector3(1f, tScale, 1f);
                // The drop equals the height the trunk lost: 0.75 × (1 - 0.60) ≈ 0.30, so the arms
                // and head settle onto the shorter trunk.
                var drop = new Vector3(0f, -_torsoH * (1f - tScale), 0f);
                if (_armGrp != null) _armGrp.localPosition = drop;

                var look = _p.data != null ? _p.data.lookDirection : Vector3.zero;
                float wantYaw = 0f, wantPitch = 0f;
                if (look.sqrMagnitude > 0.01f && !_p.data.dead && _bodyPivot != null)
                {
                    var loc = Quaternion.Inverse(_bodyPivot.rotation) * look.normalized;
                    // The head takes 75% of the look yaw, clamped at 80°, so looking 80° aside
                    // turns it 60°.
                    wantYaw = Mathf.Clamp(Mathf.Atan2(loc.x, loc.z) * Mathf.Rad2Deg, -80f, 80f) * .75f;
                    // The head takes 40% of the look pitch, clamped to [-18°, 9°]. Looking 30°
                    // down gives 12°, which is clamped to 9°, and positive values nod down.
                    wantPitch = Mathf.Clamp(-Mathf.Asin(Mathf.Clamp(loc.y, -1, 1)) * Mathf.Rad2Deg * .4f, -18f, 9f);
                }
                float k = 1f - Mathf.Exp(-Time.deltaTime * 14f);
                _yawNow = Mathf.LerpAngle(_yawNow, wantYaw, k);
                _pitchNow = Mathf.Lerp(_pitchNow, wantPitch, k);
                var yawQ = Quaternion.Euler(0f, _yawNow, 0f);
                var pitchQ = Quaternion.Euler(_pitchNow, 0f, 0f);
                var pivot = new Vector3(0f, _headY, 0f);
                // Nodding down pivots on the front rim and nodding up on the back rim, so the head
                // tips on its base edge instead of sinking into the body.
                var rockPivot = new Vector3(0f, _headY, _pitchNow > 0f ? _headR : -_headR);
                _headGrp.localRotation = yawQ * pitchQ;
                // This is the composition of pitch about rockPivot followed by yaw about pivot. A
                // point p ends at pivot + yaw·(rock − pitch·rock − pivot) + yaw·pitch·p, and the
                // squash drop is added on top.
                _headGrp.localPosition = drop + yawQ * (rockPivot - pitchQ * rockPivot - pivot) + pivot;
            }

            // Piernas y brazos: equilibrados al andar, balanceo suave al estar de pie.
            float gaitFac = _gait;
            float ws = Mathf.Sin(_walkPhase);
            bool dragging = _p.data != null && _p.data.currentItem != null && !_p.data.dead && _tumble < .5f;
            foreach (var l in _limbs)
            {
                if (l.T == null) continue;
                float want;
                if (l.Leg)
                    want = l.Side * ws * Mathf.Lerp(30f, 52f, _run) * gaitFac;
                else
                    want = -l.Side * ws * Mathf.Lerp(32f, 55f, _run) * gaitFac
                         + Mathf.Sin(Time.time * 1.9f + l.Side) * 7f * (1f - gaitFac);
                // The swing eases toward its target, and does so faster when running.
                l.Swing = Mathf.Lerp(l.Swing, want, 1f - Mathf.Exp(-Time.deltaTime * Mathf.Lerp(14f, 24f, _run)));

                if (l.Leg)
                {
                    // The swing is applied about X after the rest direction, tipping the leg
                    // forward and back.
                    l.T.localRotation = Quaternion.Euler(-l.Swing, 0f, 0f) * l.Rest;
                    // Legs take the body squash as their length and thin to 75% width when
                    // tumbled.
                    float wd = Mathf.Lerp(1f, .75f, _tumble);
                    l.T.localScale = new Vector3(wd, totalSquash, wd);
                }
                else
                {
                    // al correr se abre hacia fuera
                    float roll = l.Side * (18f * _run * gaitFac + Mathf.Abs(ws) * 10f * gaitFac
                        + Mathf.Sin(Time.time * 1.3f + l.Side * 2f) * 4f * (1f - gaitFac));
                    var w = Quaternion.Euler(0f, l.Swing, roll) * l.Rest;
                    // The reach blends in over 0.2 s while an item is carried and a hand bone is
                    // known.
                    l.Hold = Mathf.MoveTowards(l.Hold, dragging && l.H != null ? 1f : 0f, Time.deltaTime * 5f);
                    if (l.Hold > 0.001f && l.H != null && l.T.parent != null)
                    {
                        // The direction toward the real hand bone is taken in the limb's parent
                        // space, because that is the space localRotation uses. The pose then turns
                        // up to 75% of the way toward it.
                        var tp = l.T.parent.InverseTransformDirection(l.H.position - l.T.position);
                        if (tp.sqrMagnitude > 1e-4f) w = Quaternion.Slerp(w, Quaternion.FromToRotation(Vector3.up, tp.normalized), l.Hold * .75f);
                    }
                    l.T.localRotation = w;
                    float wd = Mathf.Lerp(1f, .65f, _tumble);
                    // Arms shrink to 65% overall when tumbled.
                    l.T.localScale = new Vector3(wd, wd, wd);
                }
            }

            // ojos: miran hacia donde mira el jugador, con pequeños saltos al azar.
            if (_pupils.Count > 0 && _p.data != null)
            {
                // Every 0.6 to 2.4 s, a new glance offset is picked within a radius of 0.12.
                if (Time.time > _nextDart)
                {
                    _nextDart = Time.time + UnityEngine.Random.Range(0.6f, 2.4f);
                    _dart = UnityEngine.Random.insideUnitCircle * 0.12f;
                }
                _dartNow = Vector2.Lerp(_dartNow, _dart, 1f - Mathf.Exp(-Time.deltaTime * 25f));
                var look = _p.data.lookDirection;
                for (int i = 0; i < _pupils.Count; i++)
                {
                    var pup = _pupils[i];
                    if (pup == null) continue;
                    var head = pup.parent;
                    // The look direction is converted into the head top's space, so the eyes
                    // follow the look even as the head turns and the mouth opens.
                    var dir = look.sqrMagnitude > 0.01f ? Quaternion.Inverse(head.rotation) * look.normalized : Vector3.forward;
                    dir = (dir + new Vector3(_dartNow.x, _dartNow.y, 0)).normalized;
                    float ang = Vector3.Angle(Vector3.forward, dir);
                    // The angle away from straight ahead is exaggerated by 1.6 and capped at 60°,
                    // so a 20° look becomes 32°.
                    dir = Vector3.RotateTowards(Vector3.forward, dir, Mathf.Min(ang * 1.6f, 60f) * Mathf.Deg2Rad, 0f);
                    // Vuelta completa dentro de su propio ojo: el centro no se mueve.
                    pup.localPosition = _eyeCenters[i] + dir * _pupilR;
                    pup.localRotation = Quaternion.LookRotation(dir, Vector3.up);
                }
            }

            // cada mano en su muñeca, apuntando desde el codo
            foreach (var hr in _hands)
            {
                if (hr.E == null || hr.H == null || hr.T == null) continue;
                var u = hr.H.position - hr.E.position;
                // The hand sits 2 cm past the wrist along the forearm. If the elbow and wrist
                // coincide, it sits at the wrist and keeps its rotation.
                hr.T.position = hr.H.position + (u.sqrMagnitude > 1e-4f ? u.normalized * 0.02f : Vector3.zero);
                if (u.sqrMagnitude > 1e-4f) hr.T.rotation = Quaternion.FromToRotation(Vector3.up, u);
            }

            foreach (var at in _atts)
            {
                if (at.Bone == null) continue;
                // The world pose is rebuilt from the bone and the offsets stored in AddAtt.
                at.T.position = at.Bone.position + at.Bone.rotation * at.Pos;
                at.T.rotation = at.Bone.rotation * at.Rot;
            }

            if (Time.unscaledTime > _colorCheck)
            {
                // The visor colour is polled once per second.
                _colorCheck = Time.unscaledTime + 1f;
                var ncol = BodyColor();
                // The local player's own view stays at 85% brightness after a re-tint.
                if (ncol != _color) { _color = ncol; Tint(_body, ncol, 0f); if (_bodySeen != _body) Tint(_bodySeen, ncol * .85f, 0f); }
            }
        }

        /// <summary>
        /// Switches back on only the renderers this rig switched off. Destroying _root takes every
        /// generated part with it. Materials and meshes made with new are destroyed explicitly,
        /// while the shared worn texture is kept for other rigs.
        /// </summary>
        void OnDestroy()
        {
            foreach (var r in _hidden) if (r != null) r.enabled = true;
            _hidden.Clear();
            if (_root != null) Destroy(_root);
            foreach (var m in new[] { _body, _bodySeen, _joint, _face, _eye, _pupil })
                if (m != null) Destroy(m);
            foreach (var me in _meshes) if (me != null) Destroy(me);
        }

        /// <summary>
        /// One piece following two bones. A and B are the bones and T the piece. Thick applies to
        /// cylinders, while Len0 &gt; 0 and Extra describe cones.
        /// </summary>
        class Seg
        {
            public Transform A, B, T;
            public float Thick, Len0, Extra;
        }

        /// <summary>
        /// A part pinned to Bone. Pos and Rot are the part's offset and rotation in that bone's
        /// local frame.
        /// </summary>
        class Att
        {
            public Transform Bone, T;
            public Vector3 Pos;
            public Quaternion Rot;
        }

        // Malla de revolución sobre un eje vertical: el perfil da radio y altura
        // con sus normales, y zr ensancha o estrecha la sección en profundidad.
        class Profile
        {
            /// <summary>
            /// P and N are parallel: each profile point has its own normal. Line adds both of its
            /// end points, so the corners between segments keep separate normals and render as hard
            /// edges.
            /// </summary>
            public readonly List<Vector2> P = new List<Vector2>(), N = new List<Vector2>();
            public void Line(Vector2 a, Vector2 b)
            {
                // The normal is the segment direction turned clockwise. For a profile traced from
                // the axis outward and upward, it points away from the solid; the base line (0,b)
                // → (0.215,b) gets (0, -1).
                var d = (b - a); var n = new Vector2(d.y, -d.x).normalized;
                P.Add(a); N.Add(n); P.Add(b); N.Add(n);
            }
            public void Arc(Vector2 c, float rx, float ry, float a0, float a1, int steps)
            {
                // Adds steps + 1 points. The normals use the ellipse gradient (cos/rx, sin/ry), so
                // stretched arcs shade correctly.
                for (int s = 0; s <= steps; s++)
                {
                    float a = Mathf.Lerp(a0, a1, s / (float)steps) * Mathf.Deg2Rad;
                    float co = Mathf.Cos(a), si = Mathf.Sin(a);
                    P.Add(new Vector2(c.x + rx * co, c.y + ry * si));
                    N.Add(new Vector2(co / rx, si / ry).normalized);
                }
            }
            public void Dome(float y, float r, float h, int steps)
            {
                // A quarter ellipse from (r, y) up to (0, y + h).
                Arc(new Vector2(0, y), r, h, 0f, 90f, steps);
            }
            public Mesh Lathe(float zr)
            {
                var v = new List<Vector3>(); var nr = new List<Vector3>();
                var uv = new List<Vector2>(); var tri = new List<int>();
                // 18 slices around. Each ring has 19 vertices because the seam is duplicated,
                // letting U run cleanly from 0 to 2.
                const int rings = 18;
                for (int i = 0; i < P.Count; i++)
                    for (int j = 0; j <= rings; j++)
                    {
                        float a = j * Mathf.PI * 2f / rings, co = Mathf.Cos(a), si = Mathf.Sin(a);
                        // zr scales the depth of each ring, turning circles into ellipses.
                        v.Add(new Vector3(P[i].x * co, P[i].y, P[i].x * si * zr));
                        // The normal's depth is divided by zr instead of multiplied, which keeps
                        // it perpendicular to the squashed surface.
                        nr.Add(new Vector3(N[i].x * co, N[i].y, N[i].x * si / zr).normalized);
                        uv.Add(new Vector2(j * 2f / rings, P[i].y * 1.5f + P[i].x * 0.5f));
                    }
                for (int i = 0; i + 1 < P.Count; i++)
                    for (int j = 0; j < rings; j++)
                    {
                        // a and b are neighbours on one ring and c and d the matching vertices on
                        // the next ring up. Each cell becomes two triangles.
                        int a = i * (rings + 1) + j, b = a + 1, c = a + rings + 1, d = c + 1;
                        tri.Add(a); tri.Add(c); tri.Add(d); tri.Add(a); tri.Add(d); tri.Add(b);
                    }
                var m = new Mesh();
                m.SetVertices(v); m.SetNormals(nr); m.SetUVs(0, uv); m.SetTriangles(tri, 0);
                m.RecalculateBounds();
                return m;
            }
        }

        // Un brazo o una pierna del cuerpo soldado y su balanceo.
        class Limb
        {
            /// <summary>
            /// T is the generated limb and H the hand bone an arm reaches toward while holding. A
            /// and B are the bones passed in when the limb was built.
            /// </summary>
            public Transform T, A, B, H;
            public Quaternion Rest;
            public float Angle0, K, Max, Swing, Side, Hold, Len;
            public bool Leg;
        }

        // La mano: sigue a la muñeca, apuntando desde el codo.
        class HandRig
        {
            /// <summary>
            /// E is the elbow bone, H the wrist bone and T the generated hand.
            /// </summary>
            public Transform E, H, T;
        }
    }
}
