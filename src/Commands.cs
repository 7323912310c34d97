/*
 * Registers a table of named console commands and runs them by name. Register fills the
 * case-insensitive cmds table once with Cmd entries, and each entry's Run delegate receives only
 * the words after the command name. Run splits a typed line and dispatches it, while Suggest
 * builds autocomplete rows from the same table, adding argument candidates for a few commands. All
 * feedback goes to ConsoleUI through Ok, Err and Info. Any exception a command throws is caught in
 * Run, printed and logged, which is why helpers such as Local, AllItems and FindItem report
 * problems by throwing. Monster commands share a lazily built prefab cache, and every monster
 * spawn goes through SpawnMonster, which checks host rights, resolves the name, prepares
 * navigation and instantiates over the network when in a room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.AI;
using Zorro.Core;
using Zorro.Core.CLI;

namespace ConsolaCW;

/// <summary>
/// Static, so the command table and the monster cache live as long as the process and are shared by
/// every caller.
/// </summary>
internal static class Commands
{
    /// <summary>
    /// One registered command: Name is the lookup key, Usage and Help are printed by help and shown
    /// in suggestion details, and Run receives the arguments without the command word.
    /// </summary>
    private class Cmd
    {
        public string Name;
        public string Usage;
        public string Help;
        public Action<string[]> Run;
    }

    /// <summary>
    /// Keys compare case-insensitively, so "HELP" and "help" reach the same entry.
    /// </summary>
    private static readonly Dictionary<string, Cmd> cmds = new Dictionary<string, Cmd>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Add assigns by indexer, so registering a name twice keeps the last definition instead of
    /// throwing.
    /// </summary>
    private static void Add(string name, string usage, string help, Action<string[]> run)
    {
        cmds[name] = new Cmd { Name = name, Usage = usage, Help = help, Run = run };
    }

    /// <summary>
    /// Ok, Err and Info differ only in the rich-text color wrapper placed around the message before
    /// it is printed.
    /// </summary>
    private static void Ok(string s)
    {
        ConsoleUI.Print("<color=#8f8>" + s + "</color>");
    }

    private static void Err(string s)
    {
        ConsoleUI.Print("<color=#f77>" + s + "</color>");
    }

    private static void Info(string s)
    {
        ConsoleUI.Print(s);
    }

    /// <summary>
    /// Splits on single spaces and drops empty pieces, so "give  lamp 3" becomes give, lamp, 3; the
    /// first word selects the command and the rest is passed on.
    /// </summary>
    public static void Run(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (!cmds.TryGetValue(words[0], out var cmd))
        {
            Err("Comando desconocido: " + words[0] + "  (usa help)");
            return;
        }
        // A command that throws becomes a printed message plus a log entry, which lets any helper
        // abort a command simply by throwing with a readable message.
        try
        {
            cmd.Run(words.Skip(1).ToArray());
        }
        catch (Exception ex)
        {
            Err("Error: " + ex.Message);
            Plugin.Log.LogError(ex);
        }
    }

    // Coincidencia al estilo consola asistida: prefijo > contiene
    private static int Score(string candidate, string q)
    {
        // Ranks a candidate against the typed text: 2 for a case-insensitive prefix, 1 for a
        // substring or an empty query, 0 for no match. For example, q "pi" scores 2 on "Pickup"
        // and 1 on "Spiral".
        if (q.Length == 0) return 1;
        if (candidate.StartsWith(q, StringComparison.OrdinalIgnoreCase)) return 2;
        if (candidate.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0) return 1;
        return 0;
    }

    /// <summary>
    /// Inserts the name plus a trailing space so the user can go straight on to the argument; the
    /// label is the bare name and the detail combines usage and help.
    /// </summary>
    private static Suggestion CmdSuggestion(Cmd c)
    {
        return new Suggestion(c.Name + " ", c.Name, "<color=#7fd>" + c.Usage + "</color>  <color=#ccc>" + c.Help + "</color>");
    }

    // Sugerencias de autocompletado (estilo consola asistida)
    public static List<Suggestion> Suggest(string text)
    {
        List<Suggestion> suggestions = new List<Suggestion>();
        // Leading blanks are ignored for matching, but the original text is kept for the fallback
        // rows, which insert it unchanged.
        string trimmed = text.TrimStart();
        if (trimmed.Length == 0)
        {
            return suggestions;
        }
        // No space yet means the command word is still being typed. Otherwise everything before
        // the first space is the command and the trimmed rest is the argument filter.
        int space = trimmed.IndexOf(' ');
        if (space < 0)
        {
            // primera palabra: comandos
            foreach (Cmd cmd in (from x in cmds.Values
                                 select new { c = x, s = Math.Max(Score(x.Name, trimmed), (Score(x.Help, trimmed) > 0) ? 1 : 0) }
                into x
                                 where x.s > 0
                                 orderby x.s descending, x.c.Name
                                 select x.c).ToList())
            {
                // Commands are ranked by name score, and any hit inside the help text counts as 1,
                // so a word from a description still lists its command; ties sort by name.
                suggestions.Add(CmdSuggestion(cmd));
            }
            return suggestions;
        }
        string q = trimmed.Substring(0, space);
        string arg = trimmed.Substring(space + 1).Trim();
        // An unknown command word produces a single row that re-inserts the text as typed, so
        // accepting it changes nothing.
        if (!cmds.TryGetValue(q, out var c))
        {
            suggestions.Add(new Suggestion(text, "<color=#f77>" + q + "</color>", "<color=#f77>Comando desconocido.</color> Borra y escribe para ver opciones."));
            return suggestions;
        }
        // The same usage and help detail is reused on every argument row and on the fallback row
        // at the end.
        string detail = "<color=#7fd>" + c.Usage + "</color>  <color=#ccc>" + c.Help + "</color>";
        // Argument lookups touch game data, and any exception is swallowed. A missing database or
        // player list therefore just leaves the list empty, and the fallback row is used.
        try
        {
            switch (c.Name)
            {
                // Items match on asset name or display name, whichever scores higher, with the
                // best first. The inserted text uses the asset name, which FindItem accepts as an
                // exact match.
                case "give":
                    {
                        foreach (Item item in (from x in AllItems().Select(i => new { i, s = Math.Max(Score(i.name, arg), (i.displayName != null) ? Score(i.displayName, arg) : 0) })
                                               where x.s > 0
                                               orderby x.s descending, x.i.name
                                               select x.i).ToList())
                        {
                            // No tag for purchasable items, one tag for items that are spawnable
                            // but not sold, and another for items that are neither.
                            string tag = (item.purchasable ? "" : (item.spawnable ? "  <color=#fc6>[no tienda]</color>" : "  <color=#f9f>[oculto]</color>"));
                            suggestions.Add(new Suggestion("give " + item.name + " ", item.name, detail + "   <color=#888>| id " + item.id + " · " + item.displayName + "</color>" + tag));
                        }
                        break;
                    }
                case "spawn":
                    {
                        HashSet<string> normalSpawns = NormalSpawns();
                        foreach (string name in (from k in Monsters().Keys
                                                 where Score(k, arg) > 0
                                                 orderby Score(k, arg) descending, k
                                                 select k).ToList())
                        {
                            // A monster is tagged only when at least one RoundSpawner list was
                            // found; with an empty set nothing can be judged, so nothing is
                            // marked.
                            string tag = ((normalSpawns.Count > 0 && !normalSpawns.Contains(name)) ? "  <color=#f9f>[no aparece normalmente]</color>" : "");
                            suggestions.Add(new Suggestion("spawn " + name + " ", name, detail + tag));
                        }
                        break;
                    }
                // Offers the two sub-words first, then the add-on's definitions matched on id or
                // name. Only the definitions insert a trailing space, since only they take a
                // count.
                case "repo":
                    {
                        foreach (string word in new[] { "horda", "limpiar" })
                        {
                            if (Score(word, arg) > 0)
                            {
                                suggestions.Add(new Suggestion("repo " + word, word, detail));
                            }
                        }
                        foreach (RepoCompat.Def def in (from d in RepoCompat.Monsters()
                                                        where Score(d.Id, arg) > 0 || Score(d.Name, arg) > 0
                                                        orderby Math.Max(Score(d.Id, arg), Score(d.Name, arg)) descending, d.Id
                                                        select d).ToList())
                        {
                            suggestions.Add(new Suggestion("repo " + def.Id + " ", def.Id, detail + "   <color=#888>| " + def.Name + "</color>"));
                        }
                        break;
                    }
                // Lists every command whose name matches, alphabetically, without the help-text
                // matching used for the first word.
                case "help":
                    foreach (Cmd cmd in (from k in cmds.Values
                                         where Score(k.Name, arg) > 0
                                         orderby k.Name
                                         select k).ToList())
                    {
                        suggestions.Add(new Suggestion("help " + cmd.Name, cmd.Name, "<color=#7fd>" + cmd.Usage + "</color>  <color=#ccc>" + cmd.Help + "</color>"));
                    }
                    break;
                // Only players with a network view and an owner appear, by nickname, because the
                // tp command matches on that nickname.
                case "tp":
                    if (PlayerHandler.instance != null)
                    {
                        foreach (Player player in PlayerHandler.instance.players)
                        {
                            if (player != null && player.refs.view != null && player.refs.view.Owner != null)
                            {
                                string nickName = player.refs.view.Owner.NickName;
                                if (Score(nickName, arg) > 0)
                                {
                                    suggestions.Add(new Suggestion("tp " + nickName, nickName, detail));
                                }
                            }
                        }
                    }
                    break;
                // The three toggle commands share the on/off suggestions; the inserted line uses
                // c.Name, so each keeps its own command word.
                case "god":
                case "stamina":
                case "oxygen":
                    {
                        foreach (string word in new[] { "on", "off" })
                        {
                            if (Score(word, arg) > 0)
                            {
                                suggestions.Add(new Suggestion(c.Name + " " + word, word, detail));
                            }
                        }
                        break;
                    }
            }
        }
        catch (Exception)
        {
        }
        // When nothing matched, one row still re-inserts the typed text and shows the usage and
        // help of the recognised command.
        if (suggestions.Count == 0)
        {
            suggestions.Add(new Suggestion(text, c.Name, detail));
        }
        return suggestions;
    }

    // ---- utilidades

    private static Player Local()
    {
        // Used both for its result and as a guard: commands that need a match in progress call it
        // first, and Run prints the thrown message.
        Player player = Player.localPlayer;
        if (player == null)
        {
            throw new Exception("No hay jugador local (entra a una partida).");
        }
        return player;
    }

    private static bool CanHostAction()
    {
        // Allowed when the HostOnly setting is off, when not in a room, or when this client is the
        // master client. Otherwise it prints the reason and returns false, and callers stop.
        if (!Plugin.HostOnly.Value || !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient)
        {
            return true;
        }
        Err("Solo el host puede usar este comando (HostOnlySpawns = true en la config).");
        return false;
    }

    private static float F(string[] a, int i, float def)
    {
        // Parses with the invariant culture, so "1.5" works on any system locale. A missing or
        // unparsable argument yields def; for example, F(new[]{"x"}, 0, 1f) returns 1.
        if (a.Length <= i || !float.TryParse(a[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var result))
        {
            return def;
        }
        return result;
    }

    private static int I(string[] a, int i, int def)
    {
        // Unlike F, this parses with the current culture; a missing or non-integer argument yields
        // def.
        if (a.Length <= i || !int.TryParse(a[i], out var result))
        {
            return def;
        }
        return result;
    }

    private static string Rest(string[] a, int from)
    {
        // Rejoins the words from index from with single spaces, so multi-word names survive the
        // split in Run; starting past the end gives an empty string.
        return string.Join(" ", a.Skip(from).ToArray());
    }

    private static Vector3 SpawnPoint(float dist)
    {
        // Without a main camera it falls back to one metre above the local player's head, which
        // throws through Local when no player exists.
        Transform transform = ((MainCamera.instance != null) ? MainCamera.instance.transform : null);
        if (transform == null)
        {
            return Local().HeadPosition() + Vector3.up;
        }
        RaycastHit hitInfo;
        Vector3 point = transform.position + transform.forward * dist;
        // If a collider lies within dist along the view, the point is pulled back half a metre
        // from the hit toward the camera. For example, with dist 8 and a wall at 3 m, the point
        // lands 2.5 m out, then is raised 0.5 m.
        if (Physics.Raycast(transform.position, transform.forward, out hitInfo, dist))
        {
            point = hitInfo.point - transform.forward * 0.5f;
        }
        return point + Vector3.up * 0.5f;
    }

    private static bool Toggle(string[] a, bool current)
    {
        // With no argument the current state flips.
        if (a.Length == 0)
        {
            return !current;
        }
        string word = a[0].ToLowerInvariant();
        // Only "1", "on", "true" or "si", in any case, give true; every other word gives false, so
        // "off" and typos both switch the feature off.
        return word == "1" || word == "on" || word == "true" || word == "si";
    }

    private static string OnOff(bool b)
    {
        return b ? "<color=#8f8>ON</color>" : "<color=#f77>OFF</color>";
    }

    // ---- items

    private static List<Item> AllItems()
    {
        ItemDatabase db = SingletonAsset<ItemDatabase>.Instance;
        // Throws when the database asset or its object list is missing; the filter then drops
        // entries that Unity reports as null or destroyed.
        if (db == null || db.Objects == null)
        {
            throw new Exception("La base de datos de items no está cargada.");
        }
        return db.Objects.Where((Item x) => x != null).ToList();
    }

    private static Item FindItem(string q)
    {
        List<Item> items = AllItems();
        // A whole number is looked up only as an id, with no name fallback, so "12" finds id 12
        // even if some item name contains "12".
        if (int.TryParse(q, out var id))
        {
            return items.FirstOrDefault((Item x) => x.id == id);
        }
        // Next comes an exact case-insensitive match on asset name or display name, which wins
        // over any substring hits.
        Item item = items.FirstOrDefault((Item x) => string.Equals(x.name, q, StringComparison.OrdinalIgnoreCase) || string.Equals(x.displayName, q, StringComparison.OrdinalIgnoreCase));
        if (item != null)
        {
            return item;
        }
        // Last comes a substring search: one hit is returned, several throw with up to 15 names
        // listed, and none returns null for the caller to report.
        List<Item> matches = items.Where((Item x) => x.name.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0 || (x.displayName != null && x.displayName.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
        if (matches.Count == 1)
        {
            return matches[0];
        }
        if (matches.Count > 1)
        {
            throw new Exception("Varios items coinciden: " + string.Join(", ", matches.Select(x => x.name).Take(15).ToArray()));
        }
        return null;
    }

    // ---- monstruos

    private static bool LooksLikeMonster(GameObject go)
    {
        // Heuristic, in order: any Bot component anywhere makes it a monster; without a PhotonView
        // it never is; with a NavMeshAgent it is.
        if (go.GetComponentInChildren<Bot>(includeInactive: true) != null)
        {
            return true;
        }
        if (go.GetComponentInChildren<PhotonView>(includeInactive: true) == null)
        {
            return false;
        }
        if (go.GetComponentInChildren<NavMeshAgent>(includeInactive: true) != null)
        {
            return true;
        }
        // Otherwise only the first behaviour whose type name starts with Bot_ or Attacks_, ends
        // with Spawner, or contains Monster decides the result, and PickupSpawner as that first
        // match means not a monster.
        foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>(includeInactive: true))
        {
            if (behaviour == null)
            {
                continue;
            }
            string name = behaviour.GetType().Name;
            if (name.StartsWith("Bot_") || name.EndsWith("Spawner") || name.StartsWith("Attacks_") || name.Contains("Monster"))
            {
                return name != "PickupSpawner";
            }
        }
        return false;
    }

    /// <summary>
    /// Null until Monsters first runs; ResetMonsterCache sets it back to null, so the next call
    /// rescans all resources.
    /// </summary>
    private static Dictionary<string, GameObject> monsterCache;

    public static void ResetMonsterCache()
    {
        monsterCache = null;
    }

    private static Dictionary<string, GameObject> Monsters()
    {
        if (monsterCache != null)
        {
            return monsterCache;
        }
        // Keys are case-insensitive, and in the resource scan the first prefab seen under a name
        // wins.
        monsterCache = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        // Loads every GameObject under any Resources folder; this is the costly step the cache
        // exists to avoid repeating.
        foreach (GameObject prefab in Resources.LoadAll<GameObject>(""))
        {
            if (prefab != null && !monsterCache.ContainsKey(prefab.name) && LooksLikeMonster(prefab))
            {
                monsterCache[prefab.name] = prefab;
            }
        }
        // Los monstruos en prefabs nuevos (Toolkits) se reconstruyen a partir de
        // sus partes aparte: siempre tienen prioridad.
        foreach (KeyValuePair<string, GameObject> template in Discarded.Templates)
        {
            // Indexer assignment, so a template replaces any scanned prefab with the same key.
            monsterCache[template.Key] = template.Value;
        }
        foreach (string path in ExtraMonsterNames)
        {
            // Extra names skip the monster heuristic and only need a PhotonView. They are stored
            // under the loaded prefab's own name and never replace an entry that is already there.
            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab != null && !monsterCache.ContainsKey(prefab.name) && prefab.GetComponentInChildren<PhotonView>(true) != null)
            {
                monsterCache[prefab.name] = prefab;
            }
        }
        return monsterCache;
    }

    // Prefabs cargados que llevan un componente con ese nombre (Bot_Ghost,
    // Bot_Angler, Bot_AnglerMimic, ...).
    // Una lista vacía = ese prefab NO está en los archivos del juego.
    private static List<string> PrefabsWithBehaviour(string typeName)
    {
        // Matches the exact runtime type name, not a prefix, and lists each prefab name once.
        List<string> names = new List<string>();
        foreach (GameObject prefab in Resources.LoadAll<GameObject>(""))
        {
            if (prefab != null && !names.Contains(prefab.name) && prefab.GetComponentsInChildren<MonoBehaviour>(includeInactive: true).Any((MonoBehaviour m) => m != null && m.GetType().Name == typeName))
            {
                names.Add(prefab.name);
            }
        }
        // Names without "group" sort before those with it, then shorter names first, so callers
        // taking [0] get the plainest single prefab; for example, "Angler" comes before
        // "AnglerGroup".
        return (from n in names
                orderby (n.IndexOf("group", StringComparison.OrdinalIgnoreCase) < 0) ? 0 : 1, n.Length
                select n).ToList();
    }

    private static string PlayerName(Player p)
    {
        // Falls back to "?" when the player, its view or the view's owner is missing.
        if (p != null && p.refs.view != null && p.refs.view.Owner != null)
        {
            return p.refs.view.Owner.NickName;
        }
        return "?";
    }

    // Configura un Bot_Infiltrator recién creado: qué jugador imita y a cuál
    // persigue.
    public static void SetupInfiltratorPublic(GameObject go)
    {
        // Passes no forced mimic, so both the imitated player and the chased player are picked at
        // random.
        SetupInfiltrator(go, null);
    }

    private static Player SetupInfiltrator(GameObject go, Player forcedMimic)
    {
        // Returns null and does nothing when the object has no Bot_Infiltrator or no PlayerHandler
        // exists, so SpawnMonster can call it after every spawn.
        Bot_Infiltrator infiltrator = (go != null) ? go.GetComponentInChildren<Bot_Infiltrator>() : null;
        if (infiltrator == null || PlayerHandler.instance == null)
        {
            return null;
        }
        // Candidates are living players only; with none, no setup happens.
        List<Player> alive = PlayerHandler.instance.playersAlive.Where((Player p) => p != null && !p.data.dead).ToList();
        if (alive.Count == 0)
        {
            return null;
        }
        // forcedMimic overrides the random pick. The chase target is drawn from the other players,
        // and with one living player the imitated player is also the target.
        Player mimic = forcedMimic ?? alive[UnityEngine.Random.Range(0, alive.Count)];
        List<Player> others = alive.Where((Player p) => p != mimic).ToList();
        Player target = ((others.Count > 0) ? others[UnityEngine.Random.Range(0, others.Count)] : mimic);
        // The target is passed first and the imitated player second; the message below reports the
        // same pairing.
        infiltrator.Init(target, mimic);
        Info("<color=#c9f>Infiltrator imitando a " + PlayerName(mimic) + " (" + alive.Count + " jugador(es) vivos), persigue a " + PlayerName(target) + ".</color>");
        // Returns the imitated player, which the infiltrator command compares with the caller to
        // word its message.
        return mimic;
    }

    private static GameObject SpawnMonster(string query, int count, bool passive)
    {
        // The host check runs first, then Local throws outside a match, both before any resource
        // loading.
        if (!CanHostAction())
        {
            return null;
        }
        Local();
        Dictionary<string, GameObject> monsters = Monsters();
        string name = query;
        // Name resolution: an exact cache key is used as is; otherwise a single key containing the
        // text is adopted, several abort with the list, and none falls back to a raw Resources
        // path.
        if (!monsters.ContainsKey(name))
        {
            List<string> matches = monsters.Keys.Where((string k) => k.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            if (matches.Count == 1)
            {
                name = matches[0];
            }
            else if (matches.Count > 1)
            {
                Err("Varios coinciden: " + string.Join(", ", matches.ToArray()));
                return null;
            }
            else if (Resources.Load<GameObject>(name) == null)
            {
                Err("Monstruo no encontrado: " + name + " (usa monsters)");
                return null;
            }
        }
        // Reached with a raw path only when Resources.Load already succeeded above, so prefab is
        // the one loaded there.
        if (!monsters.TryGetValue(name, out var prefab))
        {
            prefab = Resources.Load<GameObject>(name);
        }
        else
        {
            // La caché acepta cualquier mayúscula y el pool de Photon no: se usa el nombre del prefab.
            name = prefab.name;
        }
        // One centre 8 m ahead is shared by all copies, and each copy is jittered up to 1.5 m on x
        // and z.
        Vector3 center = SpawnPoint(8f);
        try
        {
            // SurfaceNav is asked to prepare navigation for this prefab at the spot, and a
            // positive return is reported as generated. A failure only warns, and spawning
            // continues.
            if (SurfaceNav.EnsureFor(prefab, center) > 0)
            {
                Info("<color=#fc6>No había NavMesh aquí (superficie): generado para que pueda moverse.</color>");
            }
        }
        catch (Exception ex)
        {
            Err("Aviso: no se pudo generar NavMesh (" + ex.Message + "). Puede quedarse quieto.");
        }
        GameObject result = null;
        for (int i = 0; i < count; i++)
        {
            Vector3 position = center + new Vector3(UnityEngine.Random.Range(-1.5f, 1.5f), 0f, UnityEngine.Random.Range(-1.5f, 1.5f));
            GameObject spawned;
            // The InOwnSpawn flag is raised only around the instantiate call, and the finally
            // lowers it even when instantiation throws.
            MonsterSpawnerCompat.InOwnSpawn = true;
            try
            {
                // In a room it spawns by resource name over the network, so name must be loadable
                // as a Resources path; offline it clones the prefab locally.
                spawned = (PhotonNetwork.InRoom ? PhotonNetwork.Instantiate(name, position, Quaternion.identity) : UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity));
            }
            finally
            {
                MonsterSpawnerCompat.InOwnSpawn = false;
            }
            if (spawned == null)
            {
                continue;
            }
            // Inactive prefabs are activated so their behaviours start running.
            if (!spawned.activeSelf)
            {
                spawned.SetActive(true);
            }
            // Only the first successful copy is returned; copies that come back null are skipped.
            if (result == null)
            {
                result = spawned;
            }
            // Passive mode adds PassiveWander, except to objects carrying FanBlower or
            // VacuumPuller.
            if (passive && spawned.GetComponentInChildren<FanBlower>(true) == null && spawned.GetComponentInChildren<VacuumPuller>(true) == null)
            {
                spawned.AddComponent<PassiveWander>();
            }
            // Called for every copy; anything without a Bot_Infiltrator returns early.
            SetupInfiltrator(spawned, null);
        }
        Ok("Spawneado " + count + "x " + name + (passive ? " <color=#9cf>(pasivo: camina, no persigue)</color>" : ""));
        return result;
    }

    // ---- spawns normales

    private static HashSet<string> NormalSpawns()
    {
        // Collects the names of prefabs that any loaded RoundSpawner may spawn, and
        // FindObjectsOfTypeAll also sees inactive objects and assets.
        HashSet<string> set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // The set stays empty until such spawners are loaded, and callers treat an empty set as
        // unknown and mark nothing.
        foreach (RoundSpawner spawner in Resources.FindObjectsOfTypeAll<RoundSpawner>())
        {
            if (spawner.possibleSpawns != null)
            {
                foreach (GameObject prefab in spawner.possibleSpawns)
                {
                    if (prefab != null)
                    {
                        set.Add(prefab.name);
                    }
                }
            }
        }
        return set;
    }

    // ============================================================ registro

    public static void Register()
    {
        // ---------------- basicos
        Add("help", "help [comando]", "Lista los comandos", delegate (string[] a)
        {
            // With a known command name, only its usage and help are printed; any other argument
            // falls through to the full alphabetical list.
            if (a.Length > 0 && cmds.TryGetValue(a[0], out var cmd))
            {
                Info(cmd.Usage + " - " + cmd.Help);
            }
            else
            {
                foreach (Cmd c in cmds.Values.OrderBy((Cmd x) => x.Name))
                {
                    Info("<color=#7fd>" + c.Usage + "</color>  " + c.Help);
                }
                Info("Tab autocompleta, flechas = historial.");
            }
        });
        // Ignores any arguments.
        Add("clear", "clear", "Limpia la consola", delegate
        {
            ConsoleUI.Clear();
        });

        Add("unlock", "unlock", "Destraba cámara/cursor si otro mod (ej. TipeMod) los dejó pegados", delegate
        {
            // Clears the three terminal flags on the local player's data and passes its input to
            // G.ResetInput.
            Player player = Player.localPlayer;
            if (player != null && player.data != null)
            {
                player.data.hookedIntoTerminal = false;
                player.data.isInCostomizeTerminal = false;
                player.data.isInTitleCardTerminal = false;
                if (player.input != null)
                {
                    G.ResetInput(player.input);
                }
                // The feedback overlay's Revive is called only for a living player.
                if (!player.data.dead && UI_Feedback.instance != null)
                {
                    UI_Feedback.instance.Revive();
                }
            }
            // The debug UI is hidden only if one exists and is open.
            DebugUIHandler debugUIHandler = UnityEngine.Object.FindObjectOfType<DebugUIHandler>();
            if (debugUIHandler != null && debugUIHandler.IsOpen)
            {
                debugUIHandler.Hide();
            }
            Ok("Input reiniciado. Cierra la consola y la cámara vuelve a funcionar.");
        });

        Add("tienda", "tienda [scroll/paginas/on/off/auto/N]", "Tienda con scroll (rueda del mouse) o por páginas (<< >>); N = casillas por página", delegate (string[] a)
        {
            // The first word picks the mode: "scroll" turns scrolling on; "paginas" (with or
            // without the accent) turns scrolling off and pages on; "auto" sets per-page to 0.
            if (a.Length > 0 && a[0].ToLower() == "scroll")
            {
                ShopPages.ScrollCfg.Value = true;
            }
            else if (a.Length > 0 && (a[0].ToLower() == "paginas" || a[0].ToLower() == "páginas"))
            {
                ShopPages.ScrollCfg.Value = false;
                ShopPages.EnabledCfg.Value = true;
            }
            else if (a.Length > 0 && a[0].ToLower() == "auto")
            {
                ShopPages.PerPageCfg.Value = 0;
            }
            else if (a.Length > 0 && int.TryParse(a[0], out var perPage))
            {
                ShopPages.PerPageCfg.Value = Mathf.Clamp(perPage, 3, 60);
            }
            else
            {
                ShopPages.EnabledCfg.Value = Toggle(a, ShopPages.EnabledCfg.Value);
            }
            // Refresh runs after every variant. The summary prints "auto (LastCapacity)" when
            // per-page is 0.
            ShopPages.Refresh();
            Info("Scroll de tienda: " + OnOff(ShopPages.Scroll) + " | páginas: " + OnOff(ShopPages.Enabled) + " | casillas por página: " + ((ShopPages.PerPageCfg.Value > 0) ? ShopPages.PerPageCfg.Value.ToString() : ("auto (" + ShopPages.LastCapacity + ")")));
        });

        // ---------------- jugador

        Add("god", "god [on/off]", "Vida infinita de verdad: sin daño ni instakills (el vacío del Viejo Mundo sí mata; en la superficie vas al hospital)", delegate (string[] a)
        {
            // Uses Toggle, so a bare "god" flips the state and any unrecognised word turns it off.
            Cheats.God = Toggle(a, Cheats.God);
            Info("God: " + OnOff(Cheats.God));
            // The extra note appears only when the other add-on was detected, and mentions when
            // its use is switched off.
            if (GodMode.InfiniteHealthModLoaded)
            {
                Info("<color=#888>Detecté el mod Infinite Health: con él activado ya estás protegido de instakills aunque god esté en off" + (GodMode.UseInfiniteHealthMod ? "" : " (desactivado con 'protegerinfinite off')") + ".</color>");
            }
        });
        Add("protegerinfinite", "protegerinfinite [on/off]", "Usar el mod Infinite Health como god real (bloquea instakills)", delegate (string[] a)
        {
            GodMode.UseInfiniteHealthMod = Toggle(a, GodMode.UseInfiniteHealthMod);
            // The state flips even when the add-on is absent; the message only notes that it is
            // not loaded.
            Info("Protección con Infinite Health: " + OnOff(GodMode.UseInfiniteHealthMod) + (GodMode.InfiniteHealthModLoaded ? "" : "  (el mod no está cargado)"));
        });
        Add("stamina", "stamina [on/off]", "Stamina infinita", delegate (string[] a)
        {
            Cheats.InfStamina = Toggle(a, Cheats.InfStamina);
            Info("Stamina infinita: " + OnOff(Cheats.InfStamina));
        });
        Add("oxygen", "oxygen [on/off]", "Oxígeno infinito", delegate (string[] a)
        {
            Cheats.InfOxygen = Toggle(a, Cheats.InfOxygen);
            Info("Oxígeno infinito: " + OnOff(Cheats.InfOxygen));
        });
        Add("speed", "speed <mult>", "Multiplicador de velocidad (1 = normal)", delegate (string[] a)
        {
            // A missing or unparsable multiplier resets speed to 1; values are clamped to 0.1..20,
            // so 50 gives 20.
            Cheats.SpeedMult = Mathf.Clamp(F(a, 0, 1f), 0.1f, 20f);
            Ok("Velocidad x" + Cheats.SpeedMult);
        });
        Add("jump", "jump <mult>", "Multiplicador de salto (1 = normal)", delegate (string[] a)
        {
            // Same parsing and clamp as speed: "jump 0" becomes 0.1.
            Cheats.JumpMult = Mathf.Clamp(F(a, 0, 1f), 0.1f, 20f);
            Ok("Salto x" + Cheats.JumpMult);
        });
        Add("heal", "heal", "Te cura al máximo", delegate
        {
            Player player = Local();
            // Sets health to the shared maximum from PlayerData directly.
            player.data.health = Player.PlayerData.maxHealth;
            Ok("Curado.");
        });
        Add("kill", "kill", "Te mata (aunque tengas god o Infinite Health)", delegate
        {
            // Both GodMode values are set before the death call, so they are already in place when
            // it runs.
            GodMode.AllowDeath = true;
            GodMode.KillTime = Time.time;
            G.CallDie(Local());
        });
        Add("revive", "revive [all]", "Te revive (all = a todos, solo host)", delegate (string[] a)
        {
            // "all" requires the master client directly, whatever the HostOnly setting; only
            // players marked dead are revived.
            if (a.Length > 0 && a[0].ToLowerInvariant() == "all")
            {
                if (!PhotonNetwork.IsMasterClient)
                {
                    Err("Solo el host puede revivir a todos.");
                }
                else
                {
                    foreach (Player player in PlayerHandler.instance.players)
                    {
                        if (player != null && player.data.dead)
                        {
                            player.CallRevive();
                        }
                    }
                    Ok("Todos revividos.");
                }
            }
            else
            {
                Local().CallRevive();
                Ok("Revivido.");
            }
        });
        Add("ragdoll", "ragdoll [segundos]", "Te caes como ragdoll", delegate (string[] a)
        {
            // Duration defaults to 3 seconds when missing or unparsable.
            G.CallFall(Local().refs.ragdoll, F(a, 0, 3f));
        });
        Add("players", "players", "Lista de jugadores", delegate
        {
            if (PlayerHandler.instance == null)
            {
                Err("No hay partida.");
            }
            else
            {
                // The index counts only non-null players, the same filtering tp applies, so "tp 2"
                // reaches the third listed player.
                int index = 0;
                foreach (Player player in PlayerHandler.instance.players)
                {
                    if (player != null)
                    {
                        // Shows the network nickname when available, otherwise the object's name.
                        string name = ((player.refs.view != null && player.refs.view.Owner != null) ? player.refs.view.Owner.NickName : player.name);
                        Info(index++ + ": " + name + (player.data.dead ? " <color=#f77>(muerto)</color>" : "") + (player.IsLocal ? " (tú)" : ""));
                    }
                }
            }
        });
        Add("tp", "tp <jugador|número>", "Te teletransporta a un jugador", delegate (string[] a)
        {
            if (a.Length == 0)
            {
                Err("Uso: tp <jugador>");
            }
            else
            {
                // The whole argument string is the query, so nicknames with spaces work.
                string q = Rest(a, 0);
                List<Player> players = PlayerHandler.instance.players.Where((Player x) => x != null).ToList();
                Player player = null;
                int index;
                // A number in range is taken as a list index; otherwise the first nickname
                // containing the text, case-insensitively, is used.
                if (int.TryParse(q, out index) && index >= 0 && index < players.Count)
                {
                    player = players[index];
                }
                else
                {
                    player = players.FirstOrDefault((Player x) => x.refs.view != null && x.refs.view.Owner != null && x.refs.view.Owner.NickName.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0);
                }
                if (player == null)
                {
                    Err("Jugador no encontrado.");
                }
                else
                {
                    // Lands one metre above the target's centre and takes on the target's look
                    // direction.
                    G.Teleport(Local(), G.Center(player) + Vector3.up, player.data.lookDirection);
                    Ok("Teletransportado.");
                }
            }
        });

        // ---------------- items

        Add("items", "items [filtro]", "Lista TODOS los items del juego (incluye ocultos/no comprables)", delegate (string[] a)
        {
            // An empty filter lists every item, sorted by id.
            string filter = Rest(a, 0);
            List<Item> items = AllItems().OrderBy((Item x) => x.id).ToList();
            int count = 0;
            foreach (Item item in items)
            {
                // Matches the filter against the asset name or the display name,
                // case-insensitively.
                if (filter.Length <= 0 || item.name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 || (item.displayName != null && item.displayName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    string tag = (item.purchasable ? "" : (item.spawnable ? " <color=#fc6>[no tienda]</color>" : " <color=#f9f>[oculto]</color>"));
                    Info(item.id + ": " + item.name + " <color=#888>(" + item.displayName + ")</color>" + tag);
                    count++;
                }
            }
            Ok(count + " items. Usa: give <nombre|id> [cantidad]");
        });
        Add("give", "give <nombre|id> [cantidad]", "Spawnea un item delante tuyo", delegate (string[] a)
        {
            if (a.Length == 0)
            {
                Err("Uso: give <nombre|id> [cantidad]");
            }
            else
            {
                // A trailing integer counts as the amount only when there are at least two words,
                // so "give 5" means item id 5 and "give lamp 3" means three lamps.
                int amount = 1;
                string q = Rest(a, 0);
                if (a.Length > 1 && int.TryParse(a[a.Length - 1], out amount))
                {
                    q = Rest(a.Take(a.Length - 1).ToArray(), 0);
                }
                else
                {
                    amount = 1;
                }
                // The amount is clamped to 1..50.
                amount = Mathf.Clamp(amount, 1, 50);
                Item item = FindItem(q);
                if (item == null)
                {
                    Err("Item no encontrado: " + q + " (usa items)");
                }
                else
                {
                    Player player = Local();
                    for (int i = 0; i < amount; i++)
                    {
                        // Each pickup gets a fresh Guid and its own point 2 m ahead, jittered
                        // within 0.3 m, so copies do not stack exactly.
                        player.RequestCreatePickup(item, new ItemInstanceData(Guid.NewGuid()), SpawnPoint(2f) + UnityEngine.Random.insideUnitSphere * 0.3f, Quaternion.identity);
                    }
                    Ok("Spawneado " + amount + "x " + item.name);
                }
            }
        });

        // ---------------- monstruos

        Add("monsters", "monsters [filtro]", "Lista TODOS los monstruos en los archivos (marca los descartados)", delegate (string[] a)
        {
            string filter = Rest(a, 0);
            // Looked up once per command; an empty set means no tags are printed and the hint
            // below is shown.
            HashSet<string> normal = NormalSpawns();
            int count = 0;
            foreach (string name in Monsters().Keys.OrderBy((string x) => x))
            {
                if (filter.Length <= 0 || name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string tag = ((normal.Count == 0) ? "" : (normal.Contains(name) ? "" : " <color=#f9f>[no aparece normalmente]</color>"));
                    Info(name + tag);
                    count++;
                }
            }
            if (normal.Count == 0)
            {
                Info("<color=#888>(entra al Viejo Mundo para marcar cuáles no aparecen normalmente)</color>");
            }
            Ok(count + " monstruos. Usa: spawn <nombre> [cantidad]");
        });
        Add("spawn", "spawn <nombre> [cantidad] [pasivo]", "Spawnea un monstruo delante tuyo. 'pasivo' = camina por ahí y no te persigue", delegate (string[] a)
        {
            if (a.Length == 0)
            {
                Err("Uso: spawn <nombre> [cantidad] [pasivo]");
            }
            else
            {
                // "pasivo" or "passive" anywhere enables passive mode. The name is the first word
                // only, and the count comes from the second word, clamped to 1..20.
                bool passive = a.Any((string x) => x.ToLowerInvariant() == "pasivo" || x.ToLowerInvariant() == "passive");
                SpawnMonster(a[0], Mathf.Clamp(I(a, 1, 1), 1, 20), passive);
            }
        });

        Add("semibot", "semibot [on/off/chico/alto]", "Te convierte en un robot estilo R.E.P.O.: 'chico' o 'alto' (también con los botones arriba del espejo). Los demás te ven así si tienen ConsolaCW", delegate (string[] a)
        {
            // "alto"/"tall" selects mode 1, "chico"/"small"/"normal" selects mode 0, and anything
            // else goes through Toggle against the current state.
            string word = ((a.Length != 0) ? a[0].ToLowerInvariant() : "");
            if (word == "alto" || word == "tall")
            {
                Semibot.SetLocal(true, 1);
            }
            else if (word == "chico" || word == "small" || word == "normal")
            {
                Semibot.SetLocal(true, 0);
            }
            else
            {
                Semibot.SetLocal(Toggle(a, Semibot.LocalOn));
            }
            // The summary also shows the configured tumble key from Tumble.KeyBind.
            Info("Robot REPO: " + OnOff(Semibot.LocalOn) + "  <color=#888>(el color es el de tu visor; tecla " + Tumble.KeyBind.Value + " = tumble)</color>");
        });
        Add("tumble", "tumble", "Modo tumble del robot REPO: te tirás y rodás (WASD empuja, Espacio te lanza). También con la tecla Q", delegate
        {
            // Tumble is refused unless robot mode is on locally.
            if (!Semibot.LocalOn)
            {
                Err("Primero prendé el modo robot (semibot on).");
            }
            else
            {
                Tumble.Toggle();
                Info("Tumble: " + OnOff(Tumble.On));
            }
        });

        Add("repo", "repo [nombre|horda|limpiar] [cantidad]", "Monstruos del mod ContentRepo (REPO, Lethal Company, L4D2): sin nombre los lista", delegate (string[] a)
        {
            // Nothing runs unless the add-on is detected.
            if (!RepoCompat.Installed)
            {
                Err("ContentRepo no está cargado. Tiene que estar en Content Warning\\Plugins\\ContentRepo.");
            }
            else
            {
                List<RepoCompat.Def> defs = RepoCompat.Monsters();
                // Listing needs no host rights and prints each definition's id and name.
                if (a.Length == 0)
                {
                    if (defs.Count == 0)
                    {
                        Err("ContentRepo todavía no cargó sus monstruos (entra a una partida).");
                        return;
                    }
                    foreach (RepoCompat.Def def in defs)
                    {
                        Info("<color=#7fd>" + def.Id + "</color>  " + def.Name);
                    }
                    Ok(defs.Count + " monstruos de ContentRepo. Usa: repo <nombre> [cantidad], repo horda, repo limpiar");
                }
                else if (CanHostAction())
                {
                    string word = a[0].ToLowerInvariant();
                    if (word == "horda" || word == "horde")
                    {
                        RepoCompat.Horde();
                        Ok("Horda de ContentRepo pedida (solo funciona abajo, en el Viejo Mundo: lejos de la campana).");
                    }
                    else if (word == "limpiar" || word == "clear")
                    {
                        // Clearing passes the caller's head position.
                        RepoCompat.Clear(Local().HeadPosition());
                        Ok("Monstruos de ContentRepo eliminados.");
                    }
                    else
                    {
                        // RepoCompat.Find resolves the typed word against the loaded definitions;
                        // a null result is reported.
                        RepoCompat.Def def = RepoCompat.Find(defs, a[0]);
                        if (def == null)
                        {
                            Err("No encontré '" + a[0] + "' en ContentRepo. Escribe 'repo' para ver la lista.");
                        }
                        else
                        {
                            // The count is clamped to 1..20.
                            int count = Mathf.Clamp(I(a, 1, 1), 1, 20);
                            Vector3 center = SpawnPoint(7f);
                            Vector3 head = Local().HeadPosition();
                            Transform transform = ((MainCamera.instance != null) ? MainCamera.instance.transform : null);
                            Vector3 right = ((transform != null) ? Vector3.ProjectOnPlane(transform.right, Vector3.up).normalized : Vector3.right);
                            for (int i = 0; i < count; i++)
                            {
                                // Copies form a row along the camera's horizontal right vector, 2
                                // m apart and centred on the spawn point; for 3 copies the offsets
                                // are -2, 0 and +2 m.
                                Vector3 position = center + right * (i - (count - 1) * 0.5f) * 2f;
                                // Each copy turns to face the caller's head on the horizontal
                                // plane.
                                Vector3 forward = Vector3.ProjectOnPlane(head - position, Vector3.up);
                                // When a copy is within 0.1 m of the head horizontally, its yaw
                                // falls back to 0.
                                float rot = ((forward.sqrMagnitude > 0.01f) ? Quaternion.LookRotation(forward).eulerAngles.y : 0f);
                                RepoCompat.Spawn(def.Index, position, rot);
                            }
                            Ok("Spawneado: " + def.Name + ((count > 1) ? (" x" + count) : ""));
                        }
                    }
                }
            }
        });

        Add("toolkit", "toolkit [wisk|fan|hammer|iron|vaccuum|todos] [agresivo] [cantidad]", "Spawnea UN Toolkit (no el grupo). Por defecto pasivo: camina pero no te persigue", delegate (string[] a)
        {
            // Passive unless the word "agresivo" appears anywhere.
            bool passive = !a.Any((string x) => x.ToLowerInvariant() == "agresivo");
            int count = 1;
            // Every integer word overwrites the count, so the last one wins, clamped to 1..20.
            foreach (string word in a)
            {
                if (int.TryParse(word, out var n))
                {
                    count = Mathf.Clamp(n, 1, 20);
                }
            }
            // Maps Spanish words and alternate spellings to the key words used in prefab names.
            Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "batidor", "wisk" },
                { "whisk", "wisk" },
                { "ventilador", "fan" },
                { "martillo", "hammer" },
                { "plancha", "iron" },
                { "aspiradora", "vaccuum" },
                { "vacuum", "vaccuum" }
            };
            string kind = a.Select((string x) => x.ToLowerInvariant()).FirstOrDefault((string x) => aliases.ContainsKey(x) || x == "todos" || x == "wisk" || x == "fan" || x == "hammer" || x == "iron" || x == "vaccuum");
            // An alias is then swapped for its key word.
            if (kind != null && aliases.ContainsKey(kind))
            {
                kind = aliases[kind];
            }
            // Candidates are cached monster names starting with "toolkit" that do not contain
            // "group", sorted.
            List<string> toolkits = Monsters().Keys.Where((string k) => k.StartsWith("toolkit", StringComparison.OrdinalIgnoreCase) && k.IndexOf("group", StringComparison.OrdinalIgnoreCase) < 0).OrderBy((string k) => k).ToList();
            if (toolkits.Count == 0)
            {
                Err("No encontré ningún Toolkit en los archivos.");
            }
            else
            {
                List<string> chosen;
                if (kind == "todos")
                {
                    chosen = toolkits;
                }
                else if (kind != null)
                {
                    chosen = toolkits.Where((string k) => k.IndexOf(kind, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                }
                else
                {
                    // With no kind, it picks the first name containing "wisk", or failing that the
                    // first candidate.
                    chosen = new List<string> { toolkits.FirstOrDefault((string k) => k.IndexOf("wisk", StringComparison.OrdinalIgnoreCase) >= 0) ?? toolkits[0] };
                }
                if (chosen.Count == 0)
                {
                    Err("No existe ese Toolkit en esta versión. Disponibles: " + string.Join(", ", toolkits.ToArray()));
                }
                else
                {
                    foreach (string name in chosen)
                    {
                        // Each chosen prefab spawns count times through SpawnMonster, which repeats
                        // the host check per prefab.
                        SpawnMonster(name, count, passive);
                    }
                    // The list of alternatives is printed only when no kind was given and there is
                    // more than one.
                    if (kind == null && toolkits.Count > 1)
                    {
                        Info("<color=#888>Otros: " + string.Join(", ", toolkits.ToArray()) + "  (ej: toolkit fan, toolkit todos)</color>");
                    }
                }
            }
        });

        // ---------------- fantasma y Angler

        Add("ghost", "ghost [pasivo]", "Spawnea el fantasma (Bot_Ghost) que huye de la luz, si está en los archivos", delegate (string[] a)
        {
            // Only prefabs whose components include the exact Bot_Ghost type qualify; the first in
            // PrefabsWithBehaviour order is spawned.
            List<string> ghosts = PrefabsWithBehaviour("Bot_Ghost");
            if (ghosts.Count == 0)
            {
                Err("El código del fantasma (Bot_Ghost) existe, pero su modelo no está en los archivos del juego. No se puede spawnear.");
            }
            else
            {
                // Only the Spanish word "pasivo" is recognised here.
                bool passive = a.Any((string x) => x.ToLowerInvariant() == "pasivo");
                SpawnMonster(ghosts[0], 1, passive);
                if (ghosts.Count > 1)
                {
                    Info("Otros con Bot_Ghost: " + string.Join(", ", ghosts.Skip(1).ToArray()));
                }
                Info("<color=#888>Apúntale con la linterna: se asusta con la luz.</color>");
            }
        });
        Add("angler", "angler", "Spawnea el Angler y luego su mimic sin cara (te atrae para comerte)", delegate (string[] a)
        {
            // Both lookups run before the host check; an empty Angler list ends the command with
            // an explanation.
            List<string> anglers = PrefabsWithBehaviour("Bot_Angler");
            List<string> mimics = PrefabsWithBehaviour("Bot_AnglerMimic");
            if (anglers.Count == 0)
            {
                Err("El código del Angler (Bot_Angler) y su mimic (Bot_AnglerMimic) están en el juego, junto con sus sonidos, pero el modelo/prefab 'Angler' y 'AnglerMimic' NO viene en los archivos. No se puede spawnear.");
            }
            else if (CanHostAction())
            {
                GameObject angler = SpawnMonster(anglers[0], 1, passive: false);
                if (angler != null && mimics.Count > 0)
                {
                    Bot_Angler bot = angler.GetComponentInChildren<Bot_Angler>();
                    // A mimic is created only when the spawned Angler has none assigned.
                    if (bot != null && bot.mimic == null)
                    {
                        // Placed 10 m ahead of the Angler along its forward axis and 1 m up.
                        Vector3 position = angler.transform.position + angler.transform.forward * 10f + Vector3.up;
                        // Offline, the mimic prefab is loaded by the same name and cloned locally.
                        GameObject mimic = (PhotonNetwork.InRoom ? PhotonNetwork.Instantiate(mimics[0], position, Quaternion.identity) : UnityEngine.Object.Instantiate(Resources.Load<GameObject>(mimics[0]), position, Quaternion.identity));
                        DefaultNamespace.Bot_AnglerMimic mimicBot = ((mimic != null) ? mimic.GetComponentInChildren<DefaultNamespace.Bot_AnglerMimic>() : null);
                        if (mimicBot != null)
                        {
                            // Linked to the Angler through AssignAngler when the new object
                            // carries a Bot_AnglerMimic.
                            mimicBot.AssignAngler(bot);
                        }
                    }
                    Ok("Angler + mimic spawneados. No sigas al que no tiene cara...");
                }
            }
        });

        // ---------------- infighting y vida

        Add("peleas", "peleas [on/off] [alcance]", "Los monstruos se atacan entre ellos (solo host)", delegate (string[] a)
        {
            // Only the exact lowercase words "on" and "off" set the state, and no words toggle it;
            // any other first word leaves it unchanged.
            if (a.Length > 0 && (a[0] == "on" || a[0] == "off"))
            {
                Infighting.Enabled = a[0] == "on";
            }
            else if (a.Length == 0)
            {
                Infighting.Enabled = !Infighting.Enabled;
            }
            // A second word sets the range, clamped to 5..200 and defaulting to 45 when
            // unparsable, so "peleas on 300" gives 200.
            if (a.Length > 1)
            {
                Infighting.Range = Mathf.Clamp(F(a, 1, 45f), 5f, 200f);
            }
            Info("Peleas entre monstruos: " + OnOff(Infighting.Enabled) + "  (alcance " + Infighting.Range + " m)");
            // Warns a non-master client in a room.
            if (Infighting.Enabled && PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient)
            {
                Err("Ojo: solo funciona en los monstruos que controla el host.");
            }
            // Hints when monster damage is off.
            if (Infighting.Enabled && !MonsterDamage.Enabled)
            {
                Info("<color=#fc6>Activa 'danomonstruos on' para que se hagan daño.</color>");
            }
        });
        Add("danorecibido", "danorecibido [mult] [on/off]", "Multiplica el daño que recibes (1 = normal) y activa/desactiva el limitador de golpes seguidos", delegate (string[] a)
        {
            // Each word is handled on its own: "on" and "off" set the limiter, and any other word
            // is read as the multiplier.
            foreach (string word in a)
            {
                switch (word)
                {
                    case "on":
                    case "off":
                        DamageLimiter.Enabled = word == "on";
                        break;
                    default:
                        // The multiplier is clamped to 0..10, with unparsable words giving 1, and
                        // the last multiplier wins; "danorecibido 2 off" gives x2 with the limiter
                        // off.
                        DamageLimiter.PlayerMult = Mathf.Clamp(F(new[] { word }, 0, 1f), 0f, 10f);
                        break;
                }
            }
            // RepeatFactor is printed as a percentage, so a factor of 0.5 shows as 50%.
            Info("Daño a jugadores x" + DamageLimiter.PlayerMult + " · limitador de golpes seguidos: " + OnOff(DamageLimiter.Enabled) + " (golpes a menos de " + DamageLimiter.Window + " s valen " + DamageLimiter.RepeatFactor * 100f + "%)");
        });
        Add("vidamonstruos", "vidamonstruos <min> <max>", "Vida aleatoria de los monstruos (por defecto 100-180)", delegate (string[] a)
        {
            // Nothing changes unless both bounds are given.
            if (a.Length >= 2)
            {
                // Min is at least 1 and max at least min, with unparsable words giving 100 and
                // 180; "vidamonstruos 200 150" becomes 200-200.
                Infighting.MinHp = Mathf.Max(1, I(a, 0, 100));
                Infighting.MaxHp = Mathf.Max(Infighting.MinHp, I(a, 1, 180));
                // ResetHp is called only after both bounds are stored.
                Infighting.ResetHp();
            }
            Info("Vida de monstruos: " + Infighting.MinHp + "-" + Infighting.MaxHp);
        });
        Add("barras", "barras [on/off]", "Barra de vida sobre los monstruos que reciben daño", delegate (string[] a)
        {
            // Uses Toggle, so a bare "barras" flips the bars.
            HealthBars.Enabled = Toggle(a, HealthBars.Enabled);
            Info("Barras de vida: " + OnOff(HealthBars.Enabled));
        });
        Add("vidas", "vidas", "Muestra la vida de los monstruos cercanos", delegate
        {
            Player me = Local();
            int count = 0;
            // Monsters are found as Player objects with ai set and data present; the 15 nearest to
            // the caller are listed.
            foreach (Player monster in (from p in UnityEngine.Object.FindObjectsOfType<Player>()
                                        where p != null && p.ai && p.data != null
                                        orderby Vector3.Distance(G.Center(p), G.Center(me))
                                        select p).Take(15))
            {
                float dist = Vector3.Distance(G.Center(monster), G.Center(me));
                // "(Clone)" is stripped from the root name, current HP is rounded up, and distance
                // is rounded to whole metres.
                Info(monster.transform.root.name.Replace("(Clone)", "") + ": " + (monster.data.dead ? "<color=#f77>muerto</color>" : (Mathf.CeilToInt(Infighting.CurrentHp(monster)) + " / " + Infighting.HpFor(monster))) + " <color=#888>(" + Mathf.RoundToInt(dist) + " m)</color>");
                count++;
            }
            if (count == 0)
            {
                Info("No hay monstruos.");
            }
        });
        Add("luz", "luz", "Diagnóstico: shaders de monstruos/jugador en esta escena (se guarda en el log)", delegate
        {
            // The whole report goes to the log at once, then it is printed to the console line by
            // line.
            string report = LightDiag.Report();
            Plugin.Log.LogInfo(report);
            foreach (string line in report.Split('\n'))
            {
                Info("<color=#888>" + line + "</color>");
            }
        });

        Add("arreglarmano", "arreglarmano", "Destraba la mano si quedó agarrando un objeto fantasma (ej. la cámara de ContentPOVs)", delegate
        {
            Player player = Local();
            // When FixHand reports nothing changed but an item is still held, the held item is
            // cleared and counted as fixed.
            bool fixedHand = Patches.FixHand(player);
            if (!fixedHand && player.data.currentItem != null)
            {
                player.data.currentItem = null;
                fixedHand = true;
            }
            // The slot selection is reset to -1 in every case.
            player.data.selectedItemSlot = -1;
            Ok(fixedHand ? "Mano destrabada. Vuelve a elegir un objeto (1, 2, 3)." : "Tu mano estaba bien; reinicié la selección de objeto.");
        });
        Add("spawnerkill", "spawnerkill [cadaver/borrar]", "Kill del Monster Spawner: matar dejando cadáver (para todos) o borrar como antes", delegate (string[] a)
        {
            if (a.Length > 0)
            {
                // Any word other than "borrar" selects leaving a corpse; no word only prints the
                // current setting.
                MonsterSpawnerCompat.KillLeavesCorpse = a[0].ToLowerInvariant() != "borrar";
            }
            Info("Kill del Monster Spawner: " + (MonsterSpawnerCompat.KillLeavesCorpse ? "mata y deja cadáver (para todos)" : "borra el monstruo"));
            Info("Monster Spawner enganchado: " + OnOff(MonsterSpawnerCompat.Done));
        });

        // ---------------- CW Skate

        Add("skateinfinito", "skateinfinito [on/off]", "CW Skate: cohete con combustible infinito y tabla que no se gasta ni se rompe", delegate (string[] a)
        {
            SkateCompat.Infinite = Toggle(a, SkateCompat.Infinite);
            // Set receives the new state and returns the text that is printed.
            Info(SkateCompat.Set(SkateCompat.Infinite));
        });

        // ---------------- Mime

        Add("mimefluido", "mimefluido [on/off]", "on = el Mime se mueve normal; off = estilo original a tirones (stop-motion)", delegate (string[] a)
        {
            // Uses Toggle on the current MimeSmooth value.
            Patches.MimeSmooth = Toggle(a, Patches.MimeSmooth);
            // Turning it off hides the body mesh of every Player that has a BlinkRenderer below
            // it; turning it on changes no renderers here.
            if (!Patches.MimeSmooth)
            {
                foreach (BlinkRenderer blink in UnityEngine.Object.FindObjectsOfType<BlinkRenderer>())
                {
                    Player player = blink.GetComponentInParent<Player>();
                    if (player != null && player.refs != null && player.refs.bodyMeshRenderer != null)
                    {
                        player.refs.bodyMeshRenderer.enabled = false;
                    }
                }
            }
            Info("Mime fluido: " + OnOff(Patches.MimeSmooth));
        });

        // ---------------- Unlisted Entities (armas)

        Add("armasinfinitas", "armasinfinitas [on/off]", "Sniper, lanzallamas y tranquilizador sin gastar batería; los bates no se rompen (Unlisted Entities)", delegate (string[] a)
        {
            // Plain Toggle on the shared flag.
            WeaponCompat.InfiniteWeapons = Toggle(a, WeaponCompat.InfiniteWeapons);
            Info("Armas infinitas: " + OnOff(WeaponCompat.InfiniteWeapons));
        });
        Add("batesolido", "batesolido [on/off]", "on = el bate sólido nunca se rompe (solo el frágil)", delegate (string[] a)
        {
            // Plain Toggle on the shared flag.
            WeaponCompat.SolidBatUnbreakable = Toggle(a, WeaponCompat.SolidBatUnbreakable);
            Info("Bate sólido irrompible: " + OnOff(WeaponCompat.SolidBatUnbreakable));
        });

        Add("ventilador", "ventilador [fuerza] [alcance]", "Ajusta el viento del Toolkit ventilador (fuerza 1 = normal)", delegate (string[] a)
        {
            // Strength scales fixed bases of 30 and 14, clamped to 0.1..10, so "ventilador 2"
            // gives push 60 and blast 28.
            if (a.Length > 0)
            {
                float strength = Mathf.Clamp(F(a, 0, 1f), 0.1f, 10f);
                FanBlower.PushForce = 30f * strength;
                FanBlower.BlastForce = 14f * strength;
            }
            // The second word sets the range, clamped to 5..60 and defaulting to 14 when
            // unparsable.
            if (a.Length > 1)
            {
                FanBlower.BlowRange = Mathf.Clamp(F(a, 1, 14f), 5f, 60f);
            }
            Info("Ventilador: empuje " + FanBlower.PushForce + ", golpe de cerca " + FanBlower.BlastForce + ", alcance " + FanBlower.BlowRange + " m, ragdoll a menos de " + FanBlower.CloseRange + " m");
        });
        Add("aspiradora", "aspiradora [fuerza] [alcance]", "Ajusta la succión y la escupida del Toolkit aspiradora (fuerza 1 = normal)", delegate (string[] a)
        {
            // Strength scales bases of 26, 15 and 24, clamped to 0.1..10, so "aspiradora 0.5"
            // gives 13, 7.5 and 12.
            if (a.Length > 0)
            {
                float strength = Mathf.Clamp(F(a, 0, 1f), 0.1f, 10f);
                VacuumPuller.PullForce = 26f * strength;
                VacuumPuller.ThrowMedium = 15f * strength;
                VacuumPuller.ThrowStrong = 24f * strength;
            }
            // The second word sets the pull range, clamped to 5..60 and defaulting to 16 when
            // unparsable.
            if (a.Length > 1)
            {
                VacuumPuller.PullRange = Mathf.Clamp(F(a, 1, 16f), 5f, 60f);
            }
            Info("Aspiradora: succión " + VacuumPuller.PullForce + ", escupida " + VacuumPuller.ThrowMedium + "/" + VacuumPuller.ThrowStrong + " (mediana/fuerte al azar), chupa hasta " + VacuumPuller.PullRange + " m, ragdoll a menos de " + VacuumPuller.RagdollRange + " m, te ve hasta " + VacuumPuller.DetectRange + " m, descansa " + VacuumPuller.PauseAfterThrow + " s tras escupir");
        });

        Add("descartados", "descartados", "Estado de los monstruos descartados reconstruidos (Toolkits de la 1.19)", delegate
        {
            Info("Carpeta: " + Discarded.Folder);
            Info("Estado: " + Discarded.Status);
            // The usage hint is shown only when Discarded has templates.
            if (Discarded.Templates.Count > 0)
            {
                Info("Usa: toolkit fan / hammer / iron / vaccuum / todos   (o spawn Toolkit_Fan)");
            }
        });

        Add("buscar", "buscar [palabra]", "Revisa los archivos cargados: qué IA (Bot_*) tiene cada prefab y modelos con ese nombre", delegate (string[] a)
        {
            // Without words it searches a built-in keyword list; with words, the whole rest of the
            // line is one keyword.
            string[] words = ((a.Length != 0) ? new[] { Rest(a, 0) } : new[] { "angler", "ghost", "toolkit", "hammer", "fan", "iron", "vacuum", "vaccum", "mimic" });
            int prefabs = 0;
            Info("<b>Prefabs con IA:</b>");
            foreach (GameObject prefab in from g in Resources.LoadAll<GameObject>("")
                                          where g != null
                                          orderby g.name
                                          select g)
            {
                // Collects the distinct Bot_ type names in each prefab, leaving out
                // Bot_Nav_Navmesh.
                string bots = string.Join(", ", prefab.GetComponentsInChildren<MonoBehaviour>(true).Where((MonoBehaviour m) => m != null && m.GetType().Name.StartsWith("Bot_") && m.GetType().Name != "Bot_Nav_Navmesh").Select((MonoBehaviour m) => m.GetType().Name).Distinct().ToArray());
                bool nameHit = words.Any((string w) => prefab.name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
                bool botHit = words.Any((string w) => bots.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
                // Prefabs with no AI and no name hit are skipped.
                if (bots.Length == 0 && !nameHit)
                {
                    continue;
                }
                // With no arguments every remaining prefab is listed; with a keyword, the name or
                // an AI type name must contain it.
                if (a.Length <= 0 || nameHit || botHit)
                {
                    Info("  " + prefab.name + ((bots.Length > 0) ? ("  <color=#7fd>[" + bots + "]</color>") : ""));
                    prefabs++;
                }
            }
            int assets = 0;
            Info("<b>Modelos / materiales / texturas que coinciden:</b>");

            // Covers meshes, materials and textures Unity knows about, including ones outside any
            // scene.
            IEnumerable<UnityEngine.Object> allAssets = Resources.FindObjectsOfTypeAll<Mesh>().Cast<UnityEngine.Object>()
                .Concat(Resources.FindObjectsOfTypeAll<Material>().Cast<UnityEngine.Object>())
                .Concat(Resources.FindObjectsOfTypeAll<Texture2D>().Cast<UnityEngine.Object>());

            foreach (UnityEngine.Object asset in allAssets)
            {
                if (asset != null && !string.IsNullOrEmpty(asset.name) && words.Any((string w) => asset.name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    Info("  " + asset.name + " <color=#888>(" + asset.GetType().Name + ")</color>");
                    // Output stops after 60 matches, with "..." marking the cut.
                    if (++assets >= 60)
                    {
                        Info("  ...");
                        break;
                    }
                }
            }
            Ok(prefabs + " prefabs, " + assets + " assets. (Solo ve lo que el juego tiene cargado; entra al Viejo Mundo para ver más.)");
        });
        Add("infiltrator", "infiltrator [ya] [jugador]", "Infiltrator (monstruo que imita jugadores). 2+ jugadores: en cualquier lado. 1 jugador: solo en el Viejo Mundo", delegate (string[] a)
        {
            // Refused only for a non-master client inside a room; offline it always runs.
            if (!PhotonNetwork.IsMasterClient && PhotonNetwork.InRoom)
            {
                Err("Solo el host puede usar el Infiltrator.");
            }
            else
            {
                Player localPlayer = Local();
                List<Player> alive = PlayerHandler.instance.playersAlive.Where((Player p) => p != null && !p.data.dead).ToList();
                // En la superficie también funciona Infiltrator2 (lo prepara SurfaceNav más abajo).
                bool offWorld = !PhotonGameLobbyHandler.IsSurface && Level.currentLevel != null;
                // "ya" as the first word forces an immediate spawn, and the remaining words name
                // the player to imitate.
                bool force = a.Length > 0 && a[0].ToLowerInvariant() == "ya";
                string who = Rest(a, force ? 1 : 0);
                // With fewer than two living players, it runs only below ground.
                if (alive.Count < 2 && !offWorld)
                {
                    Err("Con 1 jugador el Infiltrator solo funciona en el Viejo Mundo. (Con 2 o más funciona también en la superficie.)");
                }
                else
                {
                    // With two or more players below ground, no "ya" and no name, it spawns the
                    // InfiltratorSpawner at the caller instead of a monster.
                    if (!force && alive.Count >= 2 && offWorld && who.Length == 0)
                    {
                        PhotonNetwork.Instantiate("InfiltratorSpawner", G.Center(localPlayer), Quaternion.identity);
                        Ok("InfiltratorSpawner activado: cuando alguien se aleje solo del grupo, aparecerá un Infiltrator imitando a otro jugador.");
                        Info("<color=#888>Usa 'infiltrator ya' para que aparezca al instante.</color>");
                    }
                    else
                    {
                        // Placement is always relative to the caller; the imitated player handed
                        // to SetupInfiltrator is the named one, or null for a random pick.
                        Player named = null;
                        if (who.Length > 0)
                        {
                            named = alive.FirstOrDefault((Player p) => p.refs.view != null && p.refs.view.Owner != null && p.refs.view.Owner.NickName.IndexOf(who, StringComparison.OrdinalIgnoreCase) >= 0);
                            if (named == null)
                            {
                                Err("Jugador no encontrado: " + who);
                                return;
                            }
                        }
                        // Points opposite the look direction, flattened; when the caller looks
                        // straight up or down it falls back to world back.
                        Vector3 back = -localPlayer.data.lookDirection;
                        back.y = 0f;
                        if (back.sqrMagnitude < 0.01f)
                        {
                            back = Vector3.back;
                        }
                        // Starts 12 m behind and 3 m up, then a 30 m downward ray drops it to one
                        // metre above the ground.
                        Vector3 pos = G.Center(localPlayer) + back.normalized * 12f + Vector3.up * 3f;
                        if (Physics.Raycast(pos, Vector3.down, out var hitInfo, 30f))
                        {
                            pos = hitInfo.point + Vector3.up;
                        }
                        else
                        {
                            // With no ground found, it uses 4 m behind at centre height instead.
                            pos = G.Center(localPlayer) + back.normalized * 4f;
                        }
                        GameObject prefab = Resources.Load<GameObject>("Infiltrator2");
                        try
                        {
                            if (SurfaceNav.EnsureFor(prefab, pos) > 0)
                            {
                                Info("<color=#fc6>NavMesh generado para que pueda caminar aquí.</color>");
                            }
                        }
                        catch (Exception ex)
                        {
                            Err("Aviso NavMesh: " + ex.Message);
                        }
                        // Then it snaps to the nearest NavMesh point within 10 m, across all
                        // areas, half a metre up.
                        if (NavMesh.SamplePosition(pos, out var hit, 10f, -1))
                        {
                            pos = hit.position + Vector3.up * 0.5f;
                        }
                        GameObject spawned;
                        // The same InOwnSpawn bracket as in SpawnMonster, cleared by the finally
                        // even on failure.
                        MonsterSpawnerCompat.InOwnSpawn = true;
                        try
                        {
                            spawned = PhotonNetwork.Instantiate("Infiltrator2", pos, Quaternion.identity);
                        }
                        finally
                        {
                            MonsterSpawnerCompat.InOwnSpawn = false;
                        }
                        // A null return means no Bot_Infiltrator was found or no living players
                        // remained, and that is reported as a failure.
                        Player mimic = SetupInfiltrator(spawned, named);
                        if (mimic == null)
                        {
                            Err("No se pudo crear el Infiltrator.");
                        }
                        else
                        {
                            // Compares the imitated player with the caller to word the message.
                            Ok("Infiltrator spawneado detrás tuyo" + ((mimic == localPlayer) ? " imitándote a ti" : "") + ". No mires atrás...");
                        }
                    }
                }
            }
        });

        // ---------------- combate: headshots y daño a monstruos

        Add("headshot", "headshot [multiplicador|off]", "Daño extra al pegarle a un monstruo en la cabeza (por defecto x3)", delegate (string[] a)
        {
            // "off" stores 0, which the summary shows as OFF.
            if (a.Length > 0 && a[0].ToLowerInvariant() == "off")
            {
                MonsterDamage.HeadshotMult = 0f;
            }
            else if (a.Length > 0)
            {
                // Any other word is clamped to 1..100, with unparsable words giving 3.
                MonsterDamage.HeadshotMult = Mathf.Clamp(F(a, 0, 3f), 1f, 100f);
            }
            Info("Headshots: " + ((MonsterDamage.HeadshotMult > 0f) ? ("<color=#8f8>x" + MonsterDamage.HeadshotMult + "</color>") : OnOff(false)) + "   (usa 'headshot 100' para matar de un tiro)");
        });
        Add("danomonstruos", "danomonstruos [on/off] [vida]", "Que las armas lastimen a los monstruos", delegate (string[] a)
        {
            // Only the exact lowercase words "on" and "off" change the state.
            if (a.Length > 0 && (a[0] == "on" || a[0] == "off"))
            {
                MonsterDamage.Enabled = a[0] == "on";
            }
            if (a.Length > 1)
            {
                // A second word sets the fallback health, at least 1 and defaulting to 100 when
                // unparsable.
                MonsterDamage.FallbackHealth = Mathf.Max(1f, F(a, 1, 100f));
            }
            // Shows which health source MonsterDamage reports in use.
            Info("Daño a monstruos: " + OnOff(MonsterDamage.Enabled) + "  · " + (MonsterDamage.HasMortalEnemies ? "usa la vida de MortalEnemies" : ("vida propia: " + MonsterDamage.FallbackHealth)));
        });
        Add("cadaveres", "cadaveres [on/off]", "Los monstruos muertos se quedan tirados (y el Infiltrator apaga el visor)", delegate (string[] a)
        {
            // Plain Toggle on Corpses.Enabled.
            Corpses.Enabled = Toggle(a, Corpses.Enabled);
            Info("Cadáveres: " + OnOff(Corpses.Enabled));
        });
        Add("navmesh", "navmesh", "Regenera el NavMesh alrededor tuyo (si los monstruos se quedan quietos en la superficie)", delegate
        {
            Player me = Local();
            // Clears first, then rebuilds once per distinct agent type found among the cached
            // monster prefabs.
            SurfaceNav.Clear();
            HashSet<int> agentTypes = new HashSet<int>();
            int built = 0;
            foreach (GameObject prefab in Monsters().Values)
            {
                foreach (NavMeshAgent agent in prefab.GetComponentsInChildren<NavMeshAgent>(true))
                {
                    if (agentTypes.Add(agent.agentTypeID))
                    {
                        // Each build uses the first prefab seen with that agent type, centred on
                        // the caller with force set, and the returned counts are summed.
                        built += SurfaceNav.EnsureFor(prefab, G.Center(me), force: true);
                    }
                }
            }
            if (built == 0)
            {
                // When no cached prefab had an agent, it builds once with no prefab.
                built = SurfaceNav.EnsureFor(null, G.Center(me), force: true);
            }
            Ok("NavMesh regenerado (" + built + " tipo(s) de agente). Los monstruos nuevos ya pueden caminar aquí.");
        });
        Add("killmonsters", "killmonsters", "Elimina todos los monstruos (host)", delegate
        {
            // Checks the master client directly rather than through CanHostAction, so the HostOnly
            // setting does not relax it.
            if (!PhotonNetwork.IsMasterClient)
            {
                Err("Solo el host puede eliminar monstruos.");
            }
            else if (BotHandler.instance == null)
            {
                Err("No hay monstruos.");
            }
            else
            {
                // The count is read before DestroyAll empties the list.
                int count = BotHandler.instance.bots.Count;
                BotHandler.instance.DestroyAll();
                Ok("Eliminados " + count + " monstruos.");
                if (RepoCompat.Installed)
                {
                    // Clearing the add-on's monsters is best-effort, and any failure is ignored.
                    try
                    {
                        RepoCompat.Clear(Local().HeadPosition());
                        Info("<color=#888>También se eliminaron los de ContentRepo.</color>");
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        });

        // ---------------- economia (superficie)

        Add("money", "money <cantidad>", "Añade (o quita, con negativo) dinero", delegate (string[] a)
        {
            // Gated by CanHostAction; outside the surface RoomStats is null and the command
            // refuses.
            if (CanHostAction())
            {
                RoomStatsHolder roomStats = SurfaceNetworkHandler.RoomStats;
                if (roomStats == null)
                {
                    Err("Solo funciona en la superficie / casa.");
                }
                else
                {
                    // Defaults to 100 when missing. A negative amount goes to RemoveMoney as its
                    // absolute value, so "money -50" removes 50.
                    int amount = I(a, 0, 100);
                    if (amount >= 0)
                    {
                        roomStats.AddMoney(amount);
                    }
                    else
                    {
                        roomStats.RemoveMoney(-amount);
                    }
                    Ok("Dinero: $" + roomStats.Money);
                }
            }
        });
    }

    /// <summary>
    /// Resources paths that Monsters tries after its scan; entries that fail to load or lack a
    /// PhotonView are skipped, and loaded ones are keyed by the prefab's own name.
    /// </summary>
    private static readonly string[] ExtraMonsterNames = new string[]
    {
        "infiltratorspawner", "infiltrator2", "snailspawner", "snailspawn", "dummymonster", "blackholebot", "buttonrobot", "camcreep", "characterbot_base", "mime",
        "ultraknifo", "ultraknifogroup", "walloarm", "streamer", "worm", "web", "fire", "bombs", "dummy_alive", "dummy_dead",
        "bigslap_small", "mouthe5", "toolkit_wiskgroup 3", "angler", "anglermimic", "anglermimic2", "ghost", "mimicman", "mimicinfiltrator", "wallo",
        "toolkit_fan", "toolkit_hammer", "toolkit_iron", "toolkit_vaccuum"
    };

    /// <summary>
    /// One autocomplete row: Insert is the full line the row stands for, Label is the short text
    /// shown, and Detail is the rich-text usage and help.
    /// </summary>
    public class Suggestion
    {
        public string Insert;
        public string Label;
        public string Detail;

        public Suggestion(string insert, string label, string detail)
        {
            Insert = insert;
            Label = label;
            Detail = detail;
        }
    }
}
