/*
 * Retargets monsters at each other, gives each monster a fixed health drawn from its id, replaces
 * the push mod's key handler, and splits or scrolls the shop grid. Infighting.Tick must be called
 * repeatedly; it throttles itself to twice a second, first seeds health through InitHp and then
 * retargets the bots it owns. PushCompat and ShopPages each patch once through Harmony and keep
 * their reflected fields in statics for later calls. ShopPages' prefix swaps the shop's item array
 * for one page and its postfix restores it, so both must wrap the same DrawItems call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Zorro.Core;
using TMPro;

namespace ConsolaCW
{
    // Pelea entre monstruos: cada bot mira a los monstruos cercanos y ataca el
    // más cercano. La vida de cada monstruo sale de su id, entre MinHp y MaxHp.
    // Si un bot usa un arrastre propio (Bot_Drag), queda fuera y mantiene su
    // comportamiento de siempre.
    internal static class Infighting
    {
        /// <summary>
        /// When false, Tick still seeds health but leaves bot targets alone.
        /// </summary>
        public static bool Enabled = true;
        /// <summary>
        /// Search radius for a target; a candidate must be strictly closer than this.
        /// </summary>
        public static float Range = 45f;
        /// <summary>
        /// MinHp and MaxHp are both inclusive bounds for HpFor.
        /// </summary>
        public static int MinHp = 100;
        public static int MaxHp = 180;
        /// <summary>
        /// Instance IDs of monsters already given health; only ResetHp empties it.
        /// </summary>
        private static readonly HashSet<int> hpInitialized = new HashSet<int>();
        /// <summary>
        /// Bots skipped by Tick for good once a Bot_Drag is found under their root; nothing shown
        /// removes entries.
        /// </summary>
        public static readonly HashSet<Bot> Incompatible = new HashSet<Bot>();
        /// <summary>
        /// Time.time before which Tick does nothing.
        /// </summary>
        private static float nextTick;

        // Un bot pelea con un monstruo si su objetivo es un monstruo vivo y el
        // bot es nuestro (o no tiene PhotonView).
        public static bool FightingMonster(Bot b)
        {
            // Requires the bot's target to be an AI player that is still alive.
            if (!Enabled || b == null || b.targetPlayer == null || !b.targetPlayer.ai)
                return false;
            if (b.targetPlayer.data == null || b.targetPlayer.data.dead)
                return false;
            // A bot with no PhotonView above it counts as local.
            PhotonView v = b.GetComponentInParent<PhotonView>();
            return v == null || v.IsMine;
        }

        /// <summary>
        /// Deterministic, so every client that computes it for the same view ID gets the same
        /// health.
        /// </summary>
        public static float HpFor(Player p)
        {
            // Prefers the network view ID, which is shared across clients; the instance ID is only
            // a local fallback.
            int id = p.refs != null && p.refs.view != null ? p.refs.view.ViewID : p.GetInstanceID();
            // If MaxHp is below MinHp the span becomes 1 and every monster gets MinHp.
            int span = Math.Max(1, MaxHp - MinHp + 1);
            // The product is truncated to 32 bits and read as unsigned, so negative IDs also give
            // a valid remainder.
            uint h = (uint)((long)id * (-1640531535));
            // With MinHp 100 and MaxHp 180 the span is 81, off falls in 0..80 and the result in
            // 100..180.
            int off = (int)(h % (uint)span);
            return MinHp + off;
        }

        private static List<Player> Monsters()
        {
            // Scans the whole scene, which is why Tick runs it at most every half second.
            return UnityEngine.Object.FindObjectsOfType<Player>()
                .Where(p => p != null && p.ai && p.data != null && !p.data.dead)
                .ToList();
        }

        public static void Tick()
        {
            if (Time.time < nextTick)
                return;
            // Runs at most once every 0.5 seconds of game time.
            nextTick = Time.time + 0.5f;

            List<Player> monsters = Monsters();
            // La vida arranca siempre (aunque la pelea esté desactivada).
            foreach (Player m in monsters)
                InitHp(m);

            if (!Enabled)
                return;
            foreach (Player me in monsters)
            {
                // Only the owner of a monster's view retargets it, so clients never issue
                // conflicting targets.
                if (me.refs == null || me.refs.view == null || !me.refs.view.IsMine)
                    continue;
                Transform root = me.transform.root;
                // Los monstruos con PassiveWander, FanBlower o VacuumPuller no usan
                // la pelea: la consola no les cambia el objetivo.
                if (root.GetComponent<PassiveWander>() != null ||
                    root.GetComponent<FanBlower>() != null ||
                    root.GetComponent<VacuumPuller>() != null)
                    continue;
                // The Bot is taken from anywhere under the root, not from the Player object
                // itself.
                Bot bot = root.GetComponentInChildren<Bot>();
                if (bot == null || !bot.enabled || Incompatible.Contains(bot))
                    continue;
                // The check includes inactive children; the result is cached in Incompatible so
                // the search is not repeated.
                if (root.GetComponentInChildren<Bot_Drag>(true) != null)
                {
                    Incompatible.Add(bot);
                    continue;
                }
                Player best = null;
                // Starting at Range means that when nothing is closer, best stays null.
                float bestDist = Range;
                foreach (Player other in monsters)
                {
                    // Skips the monster itself and any Player that shares its root.
                    if (other == me || other.transform.root == root)
                        continue;
                    float d = Vector3.Distance(G.Center(other), G.Center(me));
                    if (d < bestDist)
                    {
                        bestDist = d;
                        best = other;
                    }
                }
                // Calls SetTargetPlayer only when the target changes; with nothing in range the
                // bot keeps its current target.
                if (best != null && bot.targetPlayer != best)
                {
                    bot.SetTargetPlayer(best);
                    bot.aggro = true;
                }
            }
        }

        // Vida de un monstruo, una sola vez por instancia: se guarda en el
        // fallback y, si existe el componente de mortalidad, en MaxHealth y Health.
        private static void InitHp(Player m)
        {
            // Keyed by instance ID, while HpFor prefers the view ID.
            int id = m.GetInstanceID();
            if (hpInitialized.Contains(id))
                return;
            // Marked before any work, so a failed reflection write is never retried for this
            // monster.
            hpInitialized.Add(id);
            float hp = HpFor(m);
            // The fallback is always written, even when the mortality component is missing.
            MonsterDamage.SetFallbackHp(m, hp);

            Type mt = MonsterDamage.MortalityType;
            if (mt == null)
                return;
            // Searches the whole hierarchy under the root for the mortality type.
            Component mortality = m.transform.root.GetComponentInChildren(mt);
            if (mortality == null)
                return;
            // Property lookups happen once, on the first monster that has the component, and are
            // then reused for every monster.
            if (mortMax == null)
            {
                mortMax = mt.GetProperty("MaxHealth");
                mortHealth = mt.GetProperty("Health");
            }
            // hp is passed as a boxed float; if a property has another type SetValue throws, and
            // the exception is logged here.
            try
            {
                if (mortMax != null && mortMax.CanWrite)
                    mortMax.SetValue(mortality, hp, null);
                if (mortHealth != null && mortHealth.CanWrite)
                    mortHealth.SetValue(mortality, hp, null);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("No se pudo poner vida a " + m.name + ": " + ex.Message);
            }
        }

        // Solo lectura: devuelve la vida guardada en el fallback.
        public static float CurrentHp(Player m)
        {
            // Reads only the fallback value, not the mortality component's Health.
            return MonsterDamage.GetFallbackHp(m);
        }

        public static void ResetHp()
        {
            // The next Tick seeds every living monster again and overwrites the health it has at
            // that moment.
            hpInitialized.Clear();
        }

        private static PropertyInfo mortMax, mortHealth;
    }

    // Si el mod Push está instalado, su OnKeyDown se sustituye por el nuestro,
    // que empuja jugadores y monstruos según la config de Push.
    internal static class PushCompat
    {
        /// <summary>
        /// Set on the first call, so a missing push mod is looked up only once.
        /// </summary>
        private static bool applied;
        /// <summary>
        /// The push mod's config object, read once in Apply; when it is null every setting falls
        /// back to its default.
        /// </summary>
        private static object cfg;
        private static FieldInfo fForce, fMonsters, fPlayers;

        public static void Apply(HarmonyLib.Harmony h)
        {
            if (applied)
                return;
            applied = true;
            // TypeByName gives null when the push mod is not loaded, and Apply then stops without
            // patching.
            Type t = AccessTools.TypeByName("Push.Input.PushInput");
            Type plugin = AccessTools.TypeByName("Push.Plugin");
            Type conf = AccessTools.TypeByName("Push.ModConfig");
            if (t == null || plugin == null || conf == null)
                return;
            MethodInfo tgt = AccessTools.Method(t, "OnKeyDown");
            if (tgt == null)
                return;
            PropertyInfo pb = AccessTools.Property(plugin, "BoundConfig");
            try
            {
                // BoundConfig is read as a static property; any exception leaves cfg null.
                cfg = pb != null ? pb.GetValue(null, null) : null;
            }
            catch { }
            fForce = AccessTools.Field(conf, "pushForce");
            fMonsters = AccessTools.Field(conf, "canPushMonsters");
            fPlayers = AccessTools.Field(conf, "canPushPlayers");
            // The prefix always returns false, so the original OnKeyDown never runs once the patch
            // is in place.
            h.Patch(tgt, prefix: new HarmonyMethod(typeof(PushCompat), "OnKeyDownPrefix"));
            Plugin.Log.LogInfo("[Push] empujar monstruos activado");
        }

        /// <summary>
        /// Reads the entry's Value on every call, so changes to the other mod's settings apply at
        /// once; a missing field, a null config or an entry of another type gives def.
        /// </summary>
        private static T Cfg<T>(FieldInfo f, T def)
        {
            try
            {
                ConfigEntry<T> e = f != null && cfg != null ? f.GetValue(cfg) as ConfigEntry<T> : null;
                return e != null ? e.Value : def;
            }
            catch
            {
                return def;
            }
        }

        // El jugador dueño del collider, buscando también por su ragdoll y sus
        // partes del cuerpo.
        public static Player Owner(Collider c)
        {
            if (c == null)
                return null;
            // Works when the collider belongs to the Player hierarchy itself.
            Player p = c.GetComponentInParent<Player>();
            if (p != null)
                return p;
            PlayerRagdoll rd = c.GetComponentInParent<PlayerRagdoll>();
            Bodypart bp = c.GetComponentInParent<Bodypart>();
            // For ragdoll colliders, walks every Player and matches either the exact ragdoll or a
            // body part under that ragdoll's transform.
            foreach (Player q in UnityEngine.Object.FindObjectsOfType<Player>())
            {
                if (q == null || q.refs == null || q.refs.ragdoll == null)
                    continue;
                if (rd != null && q.refs.ragdoll == rd)
                    return q;
                if (bp != null && bp.transform.IsChildOf(q.refs.ragdoll.transform))
                    return q;
            }
            return null;
        }

        private static bool OnKeyDownPrefix()
        {
            try
            {
                Player me = Player.localPlayer;
                // With no living local player or head position there is nothing to push from.
                if (me == null || me.data == null || me.data.dead || me.refs == null || me.refs.headPos == null)
                    return false; // se salta el OnKeyDown de Push
                // Aims along the camera when one exists, otherwise along the head.
                Transform cam = MainCamera.instance != null ? MainCamera.instance.transform : me.refs.headPos;
                // Starts 0.3 units ahead of the head along the aim direction.
                Vector3 origin = me.refs.headPos.position + cam.forward * 0.3f;
                // RaycastAll returns hits in no set order, and triggers are ignored.
                RaycastHit[] hits = Physics.RaycastAll(origin, cam.forward, 7f, ~0, QueryTriggerInteraction.Ignore);
                // Sorting nearest first makes the loop below meet blockers before anything behind
                // them.
                Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                foreach (RaycastHit hit in hits)
                {
                    Player owner = Owner(hit.collider);
                    // Hits on your own body are passed over so that it does not block the push.
                    if (owner == me)
                        continue; // tu propio cuerpo, sigue buscando
                    // The first hit that is not a player, such as a wall, ends the search with no
                    // push.
                    if (owner == null)
                        return false; // algo que no es un jugador
                    // A dead target, or a monster or player kind that the config turns off, also
                    // stops the search rather than looking further.
                    if (owner.data == null || owner.data.dead)
                        return false;
                    if (owner.ai && !Cfg(fMonsters, true))
                        return false;
                    if (!owner.ai && !Cfg(fPlayers, true))
                        return false;
                    // Direction from your head to the target's head, or to G.Center of the target
                    // when it has no head position.
                    Vector3 dir = (owner.refs.headPos != null ? owner.refs.headPos.position : G.Center(owner))
                                  - me.refs.headPos.position;
                    float force = Cfg(fForce, 5f);
                    // Damage is zero; the force is the unit direction times the configured force,
                    // 5 by default.
                    G.CallTakeDamageAndAddForceAndFall(owner, 0f, dir.normalized * force, 3f);
                    // Only the nearest valid target is pushed.
                    return false;
                }
            }
            catch (Exception e)
            {
                // Errors are logged and the prefix still returns false, so the original handler
                // stays skipped.
                Plugin.Log.LogWarning("[Push] " + e.Message);
            }
            return false;
        }
    }

    // Tienda paginada: el juego dibuja TODOS los objetos en una grilla que crece
    // hacia abajo y se sale de la pantalla (se pierden los de abajo). Aquí se
    // filtra la lista que dibuja a la página actual y se añaden dos botones
    // genéricos << y >> que cambian de página sin cerrar la tienda. Las páginas
    // solo se usan con la config Tienda Paginas activa y Tienda Scroll apagada.
    internal static class ShopPages
    {
        public static ConfigEntry<bool> EnabledCfg;
        public static ConfigEntry<int> PerPageCfg;
        public static ConfigEntry<bool> ScrollCfg;
        /// <summary>
        /// With no bound config, Scroll counts as on.
        /// </summary>
        public static bool Scroll { get { return ScrollCfg == null || ScrollCfg.Value; } }
        /// <summary>
        /// Pages and scrolling are exclusive: with the default Scroll of true, paging is off.
        /// </summary>
        public static bool Enabled { get { return (EnabledCfg == null || EnabledCfg.Value) && !Scroll; } }
        public static void Bind(BepInEx.Configuration.ConfigFile cfg)
        {
            ScrollCfg = cfg.Bind("Tienda", "Scroll", true,
                "La lista de la tienda se scrollea de arriba hacia abajo con la rueda del mouse (mirando la tienda). Si es false, se usan páginas << >>");
            EnabledCfg = cfg.Bind("Tienda", "Paginas", true,
                "Muestra la tienda por páginas (<< >>) para que no se pierdan objetos");
            // A value of 0 lets Capacity measure the grid.
            PerPageCfg = cfg.Bind("Tienda", "ObjetosPorPagina", 0,
                "Casillas por página contando los botones << >> (0 = automático)");
        }

        /// <summary>
        /// Page state is static and shared by every shop view.
        /// </summary>
        public static int Page;
        public static int Pages = 1;
        public static int LastCapacity = 8; // casillas por página (botones incluidos)
        /// <summary>
        /// lastCat and hasLast let DrawPrefix return to page 0 when the category changes.
        /// </summary>
        private static ShopItemCategory lastCat;
        private static bool hasLast;

        private const BindingFlags SF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
        private static bool applied;
        /// <summary>
        /// Holds the full item array from the prefix until the postfix restores it; null means no
        /// slicing took place.
        /// </summary>
        private static ShopItem[] full;
        private static FieldInfo itemsField, itemCellField, itemsGridField;

        public static void Apply(Harmony h)
        {
            if (applied)
                return;
            applied = true;
            Type view = typeof(ShopViewScreen);
            // Writes the field behind CurrentShopItems directly, which lets the prefix swap the
            // array that DrawItems reads.
            itemsField = AccessTools.Field(view, "<CurrentShopItems>k__BackingField");
            itemCellField = AccessTools.Field(view, "m_ItemCell");
            itemsGridField = AccessTools.Field(view, "m_ItemsGrid");
            Type itemType = typeof(ShopInteractibleItem);
            nameTextField = AccessTools.Field(itemType, "m_ItemNameText");
            priceTextField = AccessTools.Field(itemType, "m_PriceText");
            discountField = AccessTools.Field(itemType, "m_DiscountObject");
            bagField = AccessTools.Field(itemType, "m_NumberInBagObject");
            MethodInfo tgtDraw = AccessTools.Method(view, "DrawItems");
            // Without these members nothing is patched, so the shop is drawn as usual.
            if (itemsField == null || itemCellField == null || itemsGridField == null || tgtDraw == null)
            {
                Plugin.Log.LogWarning("[Tienda] esta versión del juego no tiene la tienda esperada; páginas desactivadas");
                return;
            }
            // CWMissing trae sus propios parches de la tienda. Se quitan los suyos
            // y se quedan los de la consola; sus objetos se mantienen.
            if (Chainloader.PluginInfos.ContainsKey("off_grid.CWMissing"))
            {
                int removed = 0;
                string[] shopMethods = { "Awake", "Init", "DrawItems", "CloseShop", "OpenShop", "ChangeCategory", "SetIndex" };
                foreach (string m in shopMethods)
                {
                    MethodInfo t = AccessTools.Method(view, m);
                    if (t == null)
                        continue;
                    try
                    {
                        HarmonyLib.Patches info = HarmonyLib.Harmony.GetPatchInfo(t);
                        if (info != null && info.Owners.Contains("off_grid.CWMissing"))
                            removed++;
                        h.Unpatch(t, HarmonyPatchType.All, "off_grid.CWMissing");
                    }
                    catch { }
                }
                Plugin.Log.LogInfo("[Tienda] páginas viejas de CWMissing desactivadas (" + removed + " parches; se usan las de ConsolaCW, sus objetos se mantienen)");
            }

            // The prefix slices the list before drawing and the postfix puts it back and adds the
            // buttons.
            h.Patch(tgtDraw,
                prefix: new HarmonyMethod(typeof(ShopPages), "DrawPrefix"),
                postfix: new HarmonyMethod(typeof(ShopPages), "DrawPostfix"));
            Plugin.Log.LogInfo("[Tienda] tienda con páginas activada");
        }

        private static int Capacity(ShopViewScreen v)
        {
            // A configured size above 0 wins and is clamped to 3..60.
            if (PerPageCfg != null && PerPageCfg.Value > 0)
                return Mathf.Clamp(PerPageCfg.Value, 3, 60);
            int cap = 8;
            try
            {
                RectTransform grid = itemsGridField.GetValue(v) as RectTransform;
                if (grid != null)
                {
                    RectTransform area = grid;
                    // A grid with a ContentSizeFitter, or one in ShopScroller's window, grows with
                    // its content, so the visible size is taken from its parent.
                    if (grid.parent is RectTransform && (grid.GetComponent<ContentSizeFitter>() != null || grid.parent.name == "ConsolaCW_ScrollVentana"))
                        area = (RectTransform)grid.parent;
                    GridLayoutGroup g = grid.GetComponent<GridLayoutGroup>();
                    VerticalLayoutGroup lay = grid.GetComponent<VerticalLayoutGroup>();
                    if (g != null)
                    {
                        float w = area.rect.width - g.padding.horizontal;
                        float ht = area.rect.height - g.padding.vertical;
                        // Example: usable width 580, spacing 10 and cell width 140 give
                        // floor(590/150) = 3 columns; a height of 380 with 180-high cells gives
                        // floor(390/190) = 2 rows, so 6 cells.
                        int cols = Mathf.FloorToInt((w + g.spacing.x) / (g.cellSize.x + g.spacing.x));
                        int rows = Mathf.FloorToInt((ht + g.spacing.y) / (g.cellSize.y + g.spacing.y));
                        // A fixed column count replaces the measured column count.
                        if (g.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
                            cols = g.constraintCount;
                        if (cols > 0 && rows > 0)
                            cap = cols * rows;
                    }
                    else if (lay != null)
                    {
                        GameObject cellObj = itemCellField.GetValue(v) as GameObject;
                        RectTransform cell = cellObj != null ? cellObj.transform as RectTransform : null;
                        // Uses the larger of the cell's current height and its preferred height;
                        // at 1 or less the default of 8 stays.
                        float ch = cell != null ? Mathf.Max(cell.rect.height, LayoutUtility.GetPreferredHeight(cell)) : 0f;
                        float ht = area.rect.height - lay.padding.vertical;
                        if (ch > 1f)
                            cap = Mathf.FloorToInt((ht + lay.spacing) / (ch + lay.spacing));
                    }
                }
            }
            catch { }
            // The minimum of 4 guarantees at least two item slots next to the two buttons.
            cap = Mathf.Clamp(cap, 4, 60);
            // Logs only when the capacity changes.
            if (cap != LastCapacity)
                Plugin.Log.LogInfo("[Tienda] casillas por página: " + cap);
            LastCapacity = cap;
            return cap;
        }

        private static void DrawPrefix(ShopViewScreen __instance)
        {
            // Cleared first so that the postfix never restores an array from an earlier draw.
            full = null;
            if (!Enabled || __instance == null)
                return;
            ShopItem[] all = __instance.CurrentShopItems;
            if (all == null)
                return;
            ShopItemCategory cat = __instance.CurrentCategoryIndex;
            // A new category always starts at page 0.
            if (!hasLast || cat != lastCat)
            {
                Page = 0;
                lastCat = cat;
                hasLast = true;
            }
            int capacity = Capacity(__instance);
            // When everything fits, no paging happens and full stays null, so the postfix adds no
            // buttons.
            if (all.Length <= capacity)
            {
                Pages = 1;
                Page = 0;
                return;
            }
            // Two cells per page are kept for the << and >> buttons.
            int per = Mathf.Max(1, capacity - 2);
            // Rounds up: with 10 items and 4 per page there are (10 + 3) / 4 = 3 pages.
            Pages = (all.Length + per - 1) / per;
            // Keeps Page valid if the list has become shorter since the last draw.
            Page = Mathf.Clamp(Page, 0, Pages - 1);
            full = all;
            // DrawItems then draws only this page; for page 1 with 4 per page that is items 4..7.
            itemsField.SetValue(__instance, all.Skip(Page * per).Take(per).ToArray());
        }

        private static void DrawPostfix(ShopViewScreen __instance)
        {
            // Scrolling is set up on every draw, independent of paging.
            if (Scroll && __instance != null)
            {
                try
                {
                    // The existing ShopScroller is reused so draws do not pile up components.
                    ShopScroller s = __instance.GetComponent<ShopScroller>() ?? __instance.gameObject.AddComponent<ShopScroller>();
                    s.Setup(__instance, itemsGridField.GetValue(__instance) as RectTransform);
                }
                catch (Exception e) { Plugin.Log.LogWarning("[Tienda] scroll: " + e.Message); }
            }
            if (full == null)
                return;
            // Puts the full list back so that other code reading CurrentShopItems sees every item.
            itemsField.SetValue(__instance, full);
            full = null;
            try
            {
                // The buttons are added as the last children of the grid, after the page's items.
                AddButton(__instance, -1);
                AddButton(__instance, +1);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("[Tienda] botones de página: " + e.Message);
            }
        }

        private static FieldInfo nameTextField, priceTextField, discountField, bagField;

        // Clon de la CELDA real del juego, con solo su texto cambiado a << o >>:
        // mismo tamaño y posición, así cuadra sin importar cuántas columnas tenga
        // la grilla ni su escala. Se quita el script del objeto y se pone un
        // ShopPageButton que cambia de página.
        private static void AddButton(ShopViewScreen v, int dir)
        {
            GameObject cell = itemCellField.GetValue(v) as GameObject;
            Transform grid = itemsGridField.GetValue(v) as Transform;
            if (cell == null || grid == null)
                return;
            // Clones the game's own item cell into the grid, keeping its world position.
            GameObject b = UnityEngine.Object.Instantiate(cell, grid, true);
            b.name = dir < 0 ? "ConsolaCW_PagAnterior" : "ConsolaCW_PagSiguiente";
            string arrow = dir < 0 ? "<<" : ">>";
            // Example: on the second of 3 pages this reads "2 / 3".
            string pageText = (Page + 1) + " / " + Pages;
            ShopInteractibleItem si = b.GetComponent<ShopInteractibleItem>();
            if (si != null)
            {
                TMP_Text nameTxt = nameTextField != null ? nameTextField.GetValue(si) as TMP_Text : null;
                TMP_Text priceTxt = priceTextField != null ? priceTextField.GetValue(si) as TMP_Text : null;
                GameObject discObj = discountField != null ? discountField.GetValue(si) as GameObject : null;
                GameObject bagObj = bagField != null ? bagField.GetValue(si) as GameObject : null;
                if (nameTxt != null) nameTxt.text = arrow;
                if (priceTxt != null) priceTxt.text = pageText; // el precio pasa a ser la página
                if (discObj != null) discObj.SetActive(false);
                if (bagObj != null) bagObj.SetActive(false);
                if (si.m_icon != null) si.m_icon.enabled = false; // sin dibujo
                // The item script is removed at once, so the clone cannot act as an item to buy.
                UnityEngine.Object.DestroyImmediate(si);
            }
            ShopPageButton sp = b.AddComponent<ShopPageButton>();
            sp.Dir = dir;
            sp.View = v;
            // The hover text shows the page number as it was when the button was built.
            sp.hoverText = (dir < 0 ? "Página anterior / Previous page " : "Página siguiente / Next page ") + "(" + pageText + ")";
            b.SetActive(true);
        }

        /// <summary>
        /// Wraps at both ends: with 3 pages, &gt;&gt; on page index 2 goes to 0 and &lt;&lt; on 0
        /// goes to 2.
        /// </summary>
        public static void Turn(ShopViewScreen v, int dir)
        {
            Page += dir;
            if (Page < 0)
                Page = Pages - 1;
            if (Page >= Pages)
                Page = 0;
            try
            {
                ShopHandler h = ShopHandler.Instance;
                // Failures of the click sound are ignored so the page still turns.
                if (h != null && h.clickSFX != null)
                    h.clickSFX.Play(h.transform.position, false, 1f, null);
            }
            catch { }
            // UpdateView runs DrawItems again, so the prefix slices the new page.
            if (v != null)
                v.UpdateView();
        }

        // Vuelve a dibujar la tienda abierta.
        public static void Refresh()
        {
            // Finds only the first ShopViewScreen in the scene; when there is none it does
            // nothing.
            ShopViewScreen v = UnityEngine.Object.FindObjectOfType<ShopViewScreen>();
            if (v != null)
            {
                try { v.UpdateView(); } catch { }
            }
        }
    }
}
