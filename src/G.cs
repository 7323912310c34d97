/*
 * Wraps game methods and fields that may be non-public so the rest of the mod can call them as
 * plain static methods. Each public wrapper checks its cached delegate or FieldInfo, builds it on
 * first use through D or Fld with the shared binding flags, then either calls it or falls back:
 * Center returns the transform position, getters return null, and actions do nothing. A missing
 * member only logs a warning; because the cache stays null, the lookup and the warning repeat on
 * every later call. All caches are plain static fields with no locking.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace ConsolaCW
{
    internal static class G
    {
        /// <summary>
        /// Covers instance and static, public and non-public members, so private game methods and
        /// fields are found; it is used for both method and field lookups.
        /// </summary>
        private const BindingFlags F = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Kept apart from the getBodypart delegate because HipPart calls the method through
        /// MethodInfo.Invoke rather than through a typed delegate.
        /// </summary>
        private static MethodInfo _getBodypart;

        private static Func<Player, Vector3> pCenter;
        private static Func<Bot, Vector3> bCenter;
        private static Action<Bot, Vector3> worldMoveTo;
        private static Action<Player> callDie;
        private static Action<Player, float, Vector3, float> takeDmgForceFall;
        private static Action<Player.PlayerInput> resetInput;
        private static Action<Player, Vector3, Vector3> teleport;
        private static Action<PlayerRagdoll, Vector3, ForceMode> addForce;
        private static Action<PlayerRagdoll, float> callFall;
        private static Action<PlayerRagdoll, float> fall;
        private static Func<PlayerRagdoll, BodypartType, Bodypart> getBodypart;
        private static Func<PlayerRagdoll, int, Bodypart> getBodypartFromId;
        private static Func<PlayerVisor, System.Collections.IEnumerator> deadAnim;
        private static FieldInfo visorMaterial;
        private static FieldInfo bodypartRig;
        private static Action<Player, float> callTakeDamage;

        // Busca un método así sea privado y lo convierte en delegado. Null si no existe.
        private static T D<T>(Type type, string name, params Type[] args) where T : class
        {
            // With no argument types, lookup is by name alone and an overloaded name throws
            // AmbiguousMatchException; passing argument types picks one exact signature.
            MethodInfo m = args.Length > 0 ? type.GetMethod(name, F, null, args, null) : type.GetMethod(name, F);
            if (m == null) { Plugin.Log.LogWarning("No existe " + type.Name + "." + name); return null; }
            // With a null target, an instance method becomes an open delegate whose first
            // parameter (for example the Player) is used as this; a signature that does not match
            // T makes CreateDelegate throw rather than return null.
            return Delegate.CreateDelegate(typeof(T), null, m) as T;
        }

        // La parte del cuerpo 0 del ragdoll.
        public static Bodypart HipPart(PlayerRagdoll r)
        {
            if (r == null) return null;
            if (_getBodypart == null) _getBodypart = typeof(PlayerRagdoll).GetMethod("GetBodypart", F);
            if (_getBodypart == null) return null;
            // Enum.ToObject builds the BodypartType whose underlying value is 0 without naming a
            // member; each call also allocates a new argument array for Invoke.
            return _getBodypart.Invoke(r, new object[] { Enum.ToObject(typeof(BodypartType), 0) }) as Bodypart;
        }

        /// <summary>
        /// Same as D but for fields: it returns the FieldInfo, or null after logging a warning.
        /// </summary>
        private static FieldInfo Fld(Type type, string name)
        {
            FieldInfo f = type.GetField(name, F);
            if (f == null) Plugin.Log.LogWarning("No existe " + type.Name + "." + name);
            return f;
        }

        /// <summary>
        /// If Player.Center cannot be found, every call returns p.transform.position instead, and
        /// the lookup is retried on the next call.
        /// </summary>
        public static Vector3 Center(Player p) { if (pCenter == null) pCenter = D<Func<Player, Vector3>>(typeof(Player), "Center"); return pCenter == null ? p.transform.position : pCenter(p); }
        public static Vector3 Center(Bot b) { if (bCenter == null) bCenter = D<Func<Bot, Vector3>>(typeof(Bot), "Center"); return bCenter == null ? b.transform.position : bCenter(b); }

        /// <summary>
        /// Every wrapper from here on follows one pattern: it builds the delegate on first use and
        /// does nothing, or returns null, when the method is absent.
        /// </summary>
        public static void WorldMoveTo(Bot b, Vector3 pos) { if (worldMoveTo == null) worldMoveTo = D<Action<Bot, Vector3>>(typeof(Bot), "WorldMoveTo", typeof(Vector3)); if (worldMoveTo != null) worldMoveTo(b, pos); }
        public static void CallDie(Player p) { if (callDie == null) callDie = D<Action<Player>>(typeof(Player), "CallDie"); if (callDie != null) callDie(p); }
        public static void CallTakeDamage(Player p, float dmg) { if (callTakeDamage == null) callTakeDamage = D<Action<Player, float>>(typeof(Player), "CallTakeDamage", typeof(float)); if (callTakeDamage != null) callTakeDamage(p, dmg); }
        /// <summary>
        /// The argument types passed to D must match the game method's parameters exactly (float,
        /// Vector3, float), or the lookup finds nothing.
        /// </summary>
        public static void CallTakeDamageAndAddForceAndFall(Player p, float dmg, Vector3 force, float fallTime) { if (takeDmgForceFall == null) takeDmgForceFall = D<Action<Player, float, Vector3, float>>(typeof(Player), "CallTakeDamageAndAddForceAndFall", typeof(float), typeof(Vector3), typeof(float)); if (takeDmgForceFall != null) takeDmgForceFall(p, dmg, force, fallTime); }
        public static void ResetInput(Player.PlayerInput i) { if (resetInput == null) resetInput = D<Action<Player.PlayerInput>>(typeof(Player.PlayerInput), "ResetInput"); if (resetInput != null) resetInput(i); }
        public static void Teleport(Player p, Vector3 pos, Vector3 forward) { if (teleport == null) teleport = D<Action<Player, Vector3, Vector3>>(typeof(Player), "Teleport", typeof(Vector3), typeof(Vector3)); if (teleport != null) teleport(p, pos, forward); }
        public static void AddForce(PlayerRagdoll r, Vector3 force, ForceMode mode) { if (addForce == null) addForce = D<Action<PlayerRagdoll, Vector3, ForceMode>>(typeof(PlayerRagdoll), "AddForce", typeof(Vector3), typeof(ForceMode)); if (addForce != null) addForce(r, force, mode); }
        public static void CallFall(PlayerRagdoll r, float s) { if (callFall == null) callFall = D<Action<PlayerRagdoll, float>>(typeof(PlayerRagdoll), "CallFall", typeof(float)); if (callFall != null) callFall(r, s); }
        public static void Fall(PlayerRagdoll r, float s) { if (fall == null) fall = D<Action<PlayerRagdoll, float>>(typeof(PlayerRagdoll), "Fall", typeof(float)); if (fall != null) fall(r, s); }
        public static Bodypart GetBodypart(PlayerRagdoll r, BodypartType t) { if (getBodypart == null) getBodypart = D<Func<PlayerRagdoll, BodypartType, Bodypart>>(typeof(PlayerRagdoll), "GetBodypart", typeof(BodypartType)); return getBodypart == null ? null : getBodypart(r, t); }
        public static Bodypart GetBodypartFromID(PlayerRagdoll r, int id) { if (getBodypartFromId == null) getBodypartFromId = D<Func<PlayerRagdoll, int, Bodypart>>(typeof(PlayerRagdoll), "GetBodypartFromID", typeof(int)); return getBodypartFromId == null ? null : getBodypartFromId(r, id); }
        /// <summary>
        /// Returns the coroutine object without starting it; the caller still has to run it, and
        /// must handle null when the method is absent.
        /// </summary>
        public static System.Collections.IEnumerator DeadAnim(PlayerVisor v) { if (deadAnim == null) deadAnim = D<Func<PlayerVisor, System.Collections.IEnumerator>>(typeof(PlayerVisor), "DeadAnim"); return deadAnim == null ? null : deadAnim(v); }

        /// <summary>
        /// GetValue reads the private m_material field; as returns null if the stored value is not
        /// a Material.
        /// </summary>
        public static Material VisorMaterial(PlayerVisor v) { if (visorMaterial == null) visorMaterial = Fld(typeof(PlayerVisor), "m_material"); return visorMaterial == null ? null : visorMaterial.GetValue(v) as Material; }
        public static Rigidbody Rig(Bodypart b) { if (bodypartRig == null) bodypartRig = Fld(typeof(Bodypart), "rig"); return bodypartRig == null ? null : bodypartRig.GetValue(b) as Rigidbody; }
    }
}
