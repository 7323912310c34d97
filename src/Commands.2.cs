using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zorro.Core;
using Zorro.Core.CLI;
using DefaultNamespace;

namespace ConsolaCW;

internal static class Commands {
    readonly static Dictionary<string,Cmd> cmds=new Dictionary<string,Cmd>(StringComparer.OrdinalIgnoreCase);
    class Cmd { public string Name,Usage,Help; public Action<string[]> Run; }

    /// <summary>
    /// A second registration under the same name, compared case-insensitively, replaces the first
    /// one.
    /// </summary>
    static void Add(string name,string usage,string help,Action<string[]> run){ cmds[name]=new Cmd{Name=name,Usage=usage,Help=help,Run=run}; }

    // ---------- salida ----------
    static void Ok(string s){ ConsoleUI.Print($"<color=#8f8>{s}</color>"); }
    static void Err(string s){ ConsoleUI.Print($"<color=#f77>{s}</color>"); }
    static void Info(string s){ ConsoleUI.Print(s); }

    // ---------- ejecutar ----------
    public static void Run(string line) {
        var parts=line.Split(new[]{' '},StringSplitOptions.RemoveEmptyEntries);
        if(!cmds.TryGetValue(parts[0],out var c)){ Err($"Comando desconocido: {parts[0]}  (usa help)"); return; }
        // Exceptions thrown by a command, such as from Local() or FindItem, are printed as an
        // error and logged instead of propagating.
        try { c.Run(parts.Skip(1).ToArray()); }
        catch(Exception ex){ Err($"Error: {ex.Message}"); Plugin.Log.LogError(ex); }
    }

    /// <summary>Sugerencias para ghost-text / tab. Cada una lleva el texto a insertar.</summary>
    public class Suggestion { public string Insert, Label, Detail; public Suggestion(string insert,string label,string detail){Insert=insert;Label=label;Detail=detail;} }

    static int Score(string candidate,string q) {
        // An empty query scores 1 for everything, so every candidate is listed. A prefix match
        // scores 2 and a substring match scores 1. For example, Score("give","gi") is 2 and
        // Score("spawn","aw") is 1.
        if(q.Length==0) return 1;
        if(candidate.StartsWith(q,StringComparison.OrdinalIgnoreCase)) return 2;
        if(candidate.IndexOf(q,StringComparison.OrdinalIgnoreCase)>=0) return 1;
        return 0;
    }
    /// <summary>
    /// The trailing space in Insert lets the player start typing the argument right after Tab.
    /// </summary>
    static Suggestion CmdSuggestion(Cmd c) => new Suggestion(c.Name+" ", c.Name, $"<color=#7fd>{c.Usage}</color>  <color=#ccc>{c.Help}</color>");

    public static List<Suggestion> Suggest(string text) {
        var outp=new List<Suggestion>();
        string t=text.TrimStart();
        if(t.Length==0) return outp;
        int sp=t.IndexOf(' ');
        if(sp<0){                                   // escribiendo el comando
            // A match in the help text scores at most 1, so a command whose name starts with the
            // typed text always ranks above one that only mentions it in its help.
            foreach(var c in cmds.Values.Select(c=>new{c,s=Math.Max(Score(c.Name,t),Score(c.Help,t)>0?1:0)}).Where(x=>x.s>0)
                                   .OrderByDescending(x=>x.s).ThenBy(x=>x.c.Name).Select(x=>x.c)) outp.Add(CmdSuggestion(c));
            return outp;
        }
        string cmdName=t.Substring(0,sp);
        string arg=t.Substring(sp+1).Trim();
        if(!cmds.TryGetValue(cmdName,out var cur)){
            // Insert is the unchanged text, so accepting this suggestion leaves the line as it
            // was.
            outp.Add(new Suggestion(text, $"<color=#f77>{cmdName}</color>", "<color=#f77>Comando desconocido.</color> Borra y escribe para ver opciones."));
            return outp;
        }
        string usage=$"<color=#7fd>{cur.Usage}</color>  <color=#ccc>{cur.Help}</color>";
        try {
            switch(cur.Name) {
                case "give": case "spawn": {
                    bool isItem=cur.Name=="give";
                    if(isItem){
                        foreach(Item i in AllItems().Select(x=>new{i=x,s=Math.Max(Score(x.name,arg),x.displayName!=null?Score(x.displayName,arg):0)})
                                          .Where(x=>x.s>0).OrderByDescending(x=>x.s).ThenBy(x=>x.i.name).Select(x=>x.i)) {
                            // The tag is empty for shop items. Items that are spawnable but not
                            // sold get "no tienda", and all others get "oculto". The items command
                            // uses the same rule.
                            string extra = i.purchasable?"" : (i.spawnable? "  <color=#fc6>[no tienda]</color>" : "  <color=#f9f>[oculto]</color>");
                            outp.Add(new Suggestion($"{cur.Name} {i.name} ",$"{i.name}",
                                $"{usage}   <color=#888>| id {i.id} · {i.displayName}</color>{extra}"));
                        }
                    } else {
                        var normal=NormalSpawns();
                        foreach(string k in Monsters().Keys.Where(k=>Score(k,arg)>0).OrderByDescending(k=>Score(k,arg)).ThenBy(k=>k)) {
                            // The tag is shown only when some spawner list has been loaded.
                            // Otherwise every monster would be flagged.
                            string extra = normal.Count>0 && !normal.Contains(k) ? "  <color=#f9f>[no aparece normalmente]</color>" : "";
                            outp.Add(new Suggestion($"{cur.Name} {k} ",$"{k}", usage+extra));
                        }
                    }
                    break;
                }
                case "help": {
                    foreach(var c in cmds.Values.Where(c=>Score(c.Name,arg)>0).OrderBy(c=>c.Name))
                        outp.Add(new Suggestion($"help {c.Name}", c.Name, $"<color=#7fd>{c.Usage}</color>  <color=#ccc>{c.Help}</color>"));
                    break;
                }
                case "tp": {
                    if(PlayerHandler.instance!=null)
                    foreach(var p in PlayerHandler.instance.players) {
                        if(p==null || p.refs.view==null || p.refs.view.Owner==null) continue;
                        string n=p.refs.view.Owner.NickName;
                        if(Score(n,arg)>0) outp.Add(new Suggestion($"tp {n}",n,usage));
                    }
                    break;
                }
                case "god": case "stamina": case "oxygen": {
                    foreach(var v in new[]{"on","off"}){
                        if(Score(v,arg)>0) outp.Add(new Suggestion($"{cur.Name} {v}",v,usage));
                    }
                    break;
                }
            }
        } catch(Exception) { /* nunca romper Tab */ }
        // A fallback suggestion is always returned for a known command, so the box never goes
        // empty while typing its arguments.
        if(outp.Count==0) outp.Add(new Suggestion(text, cur.Name, usage));
        return outp;
    }

    static Player Local() {
        var p=Player.localPlayer;
        if(p==null) throw new Exception("No hay jugador local (entra a una partida).");
        return p;
    }

    /// <summary>Con HostOnlySpawns activo, dentro de una sala solo el host puede usar estos comandos.</summary>
    static bool CanHostAction() {
        // With the option off, anyone can act. Outside a room, the host check is skipped.
        if(!Plugin.HostOnly.Value) return true;
        if(!PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient) return true;
        Err("Solo el host puede usar este comando (HostOnlySpawns = true en la config).");
        return false;
    }

    static float F(string[] a,int i,float def) { return a.Length>i && float.TryParse(a[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : def; }
    static int I(string[] a,int i,int def) { return a.Length>i && int.TryParse(a[i], out var v) ? v : def; }
    static string Rest(string[] a,int from) { return string.Join(" ", a.Skip(from).ToArray()); }

    /// <summary>Punto delante de la cámara (antes de chocar con lo que tenga delante).</summary>
    static Vector3 SpawnPoint(float dist) {
        var cam = MainCamera.instance!=null ? MainCamera.instance.transform : null;
        // With no camera, the point falls back to 1 m above the local head. Local() throws if
        // there is no player.
        if(cam==null) return Local().HeadPosition() + Vector3.up;
        RaycastHit hit;
        Vector3 p = cam.position + cam.forward*dist;
        // On a hit, the point is pulled back 0.5 m toward the camera so the object does not spawn
        // inside the surface. For example, with dist 8 and a wall at 3 m, the point is 2.5 m
        // ahead, then lifted 0.5 m.
        if(Physics.Raycast(cam.position, cam.forward, out hit, dist)) p = hit.point - cam.forward*0.5f;
        return p + Vector3.up*0.5f;
    }

    static bool Toggle(string[] a,bool current) {
        if(a.Length==0) return !current;
        string s=a[0].ToLowerInvariant();
        // Any argument other than 1/on/true/si turns the option off, including typos. With no
        // argument, the option flips.
        return s=="1" || s=="on" || s=="true" || s=="si";
    }
    static string OnOff(bool b) { return b ? "<color=#8f8>ON</color>" : "<color=#f77>OFF</color>"; }

    // ---------- items ----------
    static List<Item> AllItems() {
        var db=SingletonAsset<ItemDatabase>.Instance;
        if(db==null || db.Objects==null) throw new Exception("La base de datos de items no está cargada.");
        // Null entries are dropped, so callers can read fields without checks.
        return db.Objects.Where(x=>x!=null).ToList();
    }
    static Item FindItem(string q) {
        int id;
        var all=AllItems();
        // A numeric query is matched against ids only. An item whose name is all digits cannot be
        // found by name.
        if(int.TryParse(q, out id)) return all.FirstOrDefault(x=>x.id==id);
        var exact=all.FirstOrDefault(x=>string.Equals(x.name,q,StringComparison.OrdinalIgnoreCase)
                                       || string.Equals(x.displayName,q,StringComparison.OrdinalIgnoreCase));
        if(exact!=null) return exact;
        var parts=all.Where(x=>x.name.IndexOf(q,StringComparison.OrdinalIgnoreCase)>=0
                            || (x.displayName!=null && x.displayName.IndexOf(q,StringComparison.OrdinalIgnoreCase)>=0)).ToList();
        if(parts.Count==1) return parts[0];
        // Several partial matches raise an error listing at most 15 names. That error reaches Run
        // and is printed there.
        if(parts.Count>1) throw new Exception("Varios items coinciden: "+string.Join(", ", parts.Take(15).Select(x=>x.name).ToArray()));
        return null;
    }

    // ---------- monstruos ----------
    static bool LooksLikeMonster(GameObject go) {
        if(go.GetComponentInChildren<Bot>(true)!=null) return true;
        if(go.GetComponentInChildren<PhotonView>(true)==null) return false;
        if(go.GetComponentInChildren<UnityEngine.AI.NavMeshAgent>(true)!=null) return true;
        // The first behaviour whose type name fits decides the result, so a PickupSpawner returns
        // false at once, even if a later behaviour would have matched.
        foreach(var b in go.GetComponentsInChildren<MonoBehaviour>(true)) {
            if(b==null) continue;
            string n=b.GetType().Name;
            if(n.StartsWith("Bot_") || n.EndsWith("Spawner") || n.StartsWith("Attacks_") || n.Contains("Monster"))
                return n!="PickupSpawner";
        }
        return false;
    }
    // Fuerza a reconstruir la lista de monstruos la próxima vez que se pida.
    public static void ResetMonsterCache() { monsterCache=null; }

    static Dictionary<string,GameObject> monsterCache;
    /// <summary>Todos los prefabs de monstruo que se pueden cargar desde Resources.</summary>
    static Dictionary<string,GameObject> Monsters() {
        // The list is built once and reused until ResetMonsterCache clears it.
        if(monsterCache!=null) return monsterCache;
        monsterCache=new Dictionary<string,GameObject>(StringComparer.OrdinalIgnoreCase);
        // The first prefab loaded under a given name wins, and later duplicates are skipped.
        // Discarded templates then overwrite entries with the same name, while the extra names are
        // added only if no entry with that name exists yet.
        foreach(var go in Resources.LoadAll<GameObject>("")) {
            if(go==null || monsterCache.ContainsKey(go.name)) continue;
            if(LooksLikeMonster(go)) monsterCache[go.name]=go;
        }
        // monstruos que existen en los archivos pero no están enlistados en ningún lado (Toolkit, Angler...)
        foreach(var kv in Discarded.Templates) monsterCache[kv.Key]=kv.Value;
        foreach(string n in ExtraMonsterNames) {
            var go=Resources.Load<GameObject>(n);
            // Entries from the extra list are keyed by the loaded object's name, not by the lookup
            // string, and are kept only if they carry a PhotonView.
            if(go!=null && !monsterCache.ContainsKey(go.name) && go.GetComponentInChildren<PhotonView>(true)!=null) monsterCache[go.name]=go;
        }
        return monsterCache;
    }
    static readonly string[] ExtraMonsterNames = new[]{ "infiltratorspawner","infiltrator2","snailspawner","snailspawn","dummymonster","blackholebot","buttonrobot","camcreep",
        "characterbot_base","mime","ultraknifo","ultraknifogroup","walloarm","streamer","worm","web","fire","bombs","dummy_alive","dummy_dead","bigslap_small","mouthe5",
        "toolkit_wiskgroup 3","angler","anglermimic","anglermimic2","ghost","mimicman","mimicinfiltrator","wallo","toolkit_fan","toolkit_hammer","toolkit_iron","toolkit_vaccuum" };

    /// <summary>Prefabs en los archivos que tienen un componente (MonoBehaviour) de un tipo concreto.</summary>
    static List<string> PrefabsWithBehaviour(string typeName) {
        var result = new List<string>();
        foreach(var go in Resources.LoadAll<GameObject>("")) {
            if(go==null || result.Contains(go.name)) continue;
            var bs = go.GetComponentsInChildren<MonoBehaviour>(true);
            if(bs.Any(m=>m!=null && m.GetType().Name==typeName)) result.Add(go.name);
        }
        // Names without "group" sort first, then shorter names first, so g[0] and bots[0] pick the
        // single variant. For example, "X" comes before "XGroup".
        return result.OrderBy(n=>n.IndexOf("group",StringComparison.OrdinalIgnoreCase)>=0 ? 1 : 0).ThenBy(n=>n.Length).ToList();
    }

    static string PlayerName(Player p) { return p!=null && p.refs.view!=null && p.refs.view.Owner!=null ? p.refs.view.Owner.NickName : "?"; }

    /// <summary>Prepara un Infiltrator recién creado: elige a quién imita y a quién persigue.</summary>
    public static void SetupInfiltratorPublic(GameObject go) { SetupInfiltrator(go, null); }

    static Player SetupInfiltrator(GameObject go, Player forcedMimic) {
        var inf = go!=null ? go.GetComponentInChildren<Bot_Infiltrator>() : null;
        if(inf==null || PlayerHandler.instance==null) return null;
        var alive = PlayerHandler.instance.playersAlive.Where(p=>p!=null && !p.data.dead).ToList();
        if(alive.Count==0) return null;
        // When only one player is alive, that player is both the mimic and the chase target.
        var mimic = forcedMimic ?? alive[UnityEngine.Random.Range(0, alive.Count)];
        var rest = alive.Where(p=>p!=mimic).ToList();
        var target = rest.Count>0 ? rest[UnityEngine.Random.Range(0, rest.Count)] : mimic;
        // Init takes the target first and the mimic second.
        inf.Init(target, mimic);
        Info($"<color=#c9f>Infiltrator imitando a {PlayerName(mimic)} ({alive.Count} jugador(es) vivos), persigue a {PlayerName(target)}.</color>");
        return mimic;
    }

    static GameObject SpawnMonster(string query,int count,bool passive) {
        if(!CanHostAction()) return null;
        Local();
        var map=Monsters();
        string name=query;
        // Names resolve in this order: an exact key, then a single substring match among the keys,
        // then anything Resources.Load can find under the raw name. Several substring matches is
        // an error, not a guess.
        if(!map.ContainsKey(name)) {
            var parts=map.Keys.Where(k=>k.IndexOf(name,StringComparison.OrdinalIgnoreCase)>=0).ToList();
            if(parts.Count==1) name=parts[0];
            else if(parts.Count>1) { Err("Varios coinciden: "+string.Join(", ",parts.ToArray())); return null; }
            else if(Resources.Load<GameObject>(name)==null) { Err("Monstruo no encontrado: "+name+" (usa monsters)"); return null; }
        }
        GameObject tmpl;
        if(!map.TryGetValue(name, out tmpl)) tmpl=Resources.Load<GameObject>(name);

        Vector3 pos = SpawnPoint(8f);
        // Superficie: si no hay NavMesh el monstruo se queda quieto.
        try { var gen=SurfaceNav.EnsureFor(tmpl, pos, false); if(gen>0) Info("<color=#fc6>No había NavMesh aquí (superficie): generado para que pueda moverse.</color>"); }
        catch(Exception e){ Err("Aviso: no se pudo generar NavMesh ("+e.Message+"). Puede quedarse quieto."); }
        GameObject last=null;
        for(int i=0;i<count;i++) {
            // Each copy is scattered up to 1.5 m on X and Z around the same point, which stops
            // them from stacking.
            var gpos = pos + new Vector3(UnityEngine.Random.Range(-1.5f,1.5f),0,UnityEngine.Random.Range(-1.5f,1.5f));
            // InOwnSpawn marca que el spawn es nuestro mientras dura el Instantiate.
            MonsterSpawnerCompat.InOwnSpawn = true;
            GameObject go;
            try {
                // In a room, PUN instantiates by prefab name, so the resolved name must load from
                // Resources. Offline, the template object is cloned directly.
                go = PhotonNetwork.InRoom ? PhotonNetwork.Instantiate(name, gpos, Quaternion.identity, 0)
                                          : UnityEngine.Object.Instantiate(tmpl, gpos, Quaternion.identity);
            } finally { MonsterSpawnerCompat.InOwnSpawn=false; }
            if(go==null) continue;
            if(!go.activeSelf) go.SetActive(true);
            // Despite the variable name, this keeps the first copy that was created. The angler
            // command relies on getting that one back.
            if(last==null) last=go;
            // Objects that have a FanBlower never get PassiveWander, even when passive is
            // requested.
            if(passive && go.GetComponentInChildren<FanBlower>(true)==null) go.AddComponent<PassiveWander>();
            // This has no effect on objects without Bot_Infiltrator, because SetupInfiltrator
            // returns early for them.
            SetupInfiltrator(go, null);
        }
        Ok($"Spawneado {count}x {name}{(passive?" <color=#9cf>(pasivo: camina, no persigue)</color>":"")}");
        return last;
    }

    /// <summary>Monstruos que el juego spawnea normalmente en sus spawners.</summary>
    static HashSet<string> NormalSpawns() {
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach(var rs in Resources.FindObjectsOfTypeAll<RoundSpawner>())
            if(rs.possibleSpawns!=null) foreach(var go in rs.possibleSpawns) if(go!=null) set.Add(go.name);
        return set;
    }

    public static void Register() {
        Add("help","help [comando]","Lista los comandos",a=>{
            if(a.Length>0 && cmds.TryGetValue(a[0],out var found)) { Info(found.Usage+" - "+found.Help); return; }
            foreach(var c in cmds.Values.OrderBy(x=>x.Name)) Info($"<color=#7fd>{c.Usage}</color>  {c.Help}");
            Info("Tab autocompleta, flechas = historial.");
        });
        Add("clear","clear","Limpia la consola",a=>ConsoleUI.Clear());
        Add("unlock","unlock","Destraba cámara/cursor si otro mod (ej. TipeMod) los dejó pegados",a=>{
            var p=Player.localPlayer;
            // The terminal flags are cleared and input is reset. Any open debug UI is closed as
            // well.
            if(p!=null && p.data!=null) { p.data.hookedIntoTerminal=false; p.data.isInCostomizeTerminal=false; p.data.isInTitleCardTerminal=false;
                if(p.input!=null) G.ResetInput(p.input); }
            var d = UnityEngine.Object.FindObjectOfType<Zorro.Core.CLI.DebugUIHandler>();
            if(d!=null && d.IsOpen) d.Hide();
            Ok("Input reiniciado. Cierra la consola y la cámara vuelve a funcionar.");
        });
        // Toggle applies the same on/off rule to every switch command.
        Add("god","god [on/off]","Vida infinita de verdad: sin daño ni instakills (el vacío del Viejo Mundo sí mata; en la superficie vas al hospital)",a=>{ Cheats.God=Toggle(a,Cheats.God); Info("God: "+OnOff(Cheats.God));
            if(GodMode.InfiniteHealthModLoaded) Info("<color=#888>Detecté el mod Infinite Health: con él activado ya estás protegido de instakills aunque god esté en off"+(GodMode.UseInfiniteHealthMod?"":" (desactivado con 'protegerinfinite off')")+".</color>"); });
        Add("protegerinfinite","protegerinfinite [on/off]","Usar el mod Infinite Health como god real (bloquea instakills)",a=>{ GodMode.UseInfiniteHealthMod=Toggle(a,GodMode.UseInfiniteHealthMod); Info("Protección con Infinite Health: "+OnOff(GodMode.UseInfiniteHealthMod)+(GodMode.InfiniteHealthModLoaded?"":"  (el mod no está cargado)")); });
        Add("stamina","stamina [on/off]","Stamina infinita",a=>{ Cheats.InfStamina=Toggle(a,Cheats.InfStamina); Info("Stamina infinita: "+OnOff(Cheats.InfStamina)); });
        Add("oxygen","oxygen [on/off]","Oxígeno infinito",a=>{ Cheats.InfOxygen=Toggle(a,Cheats.InfOxygen); Info("Oxígeno infinito: "+OnOff(Cheats.InfOxygen)); });
        Add("speed","speed <mult>","Multiplicador de velocidad (1 = normal)",a=>{ Cheats.SpeedMult=Mathf.Clamp(F(a,0,1),0.1f,20); Ok("Velocidad x"+Cheats.SpeedMult); });
        Add("jump","jump <mult>","Multiplicador de salto (1 = normal)",a=>{ Cheats.JumpMult=Mathf.Clamp(F(a,0,1),0.1f,20); Ok("Salto x"+Cheats.JumpMult); });
        Add("heal","heal","Te cura al máximo",a=>{ var p=Local(); p.data.health=Player.PlayerData.maxHealth; Ok("Curado."); });
        // The god-mode flags are set before CallDie so they are already in place while this death
        // is processed.
        Add("kill","kill","Te mata (aunque tengas god o Infinite Health)",a=>{ GodMode.AllowDeath=true; GodMode.KillTime=Time.time; G.CallDie(Local()); });
        Add("revive","revive [all]","Te revive (all = a todos, solo host)",a=>{
            if(a.Length>0 && a[0].ToLowerInvariant()=="all") {
                // Reviving everyone is gated on the master client alone, without checking the
                // HostOnly setting.
                if(!PhotonNetwork.IsMasterClient) { Err("Solo el host puede revivir a todos."); return; }
                foreach(var p in PlayerHandler.instance.players) if(p!=null && p.data.dead) p.CallRevive();
                Ok("Todos revividos."); return;
            }
            Local().CallRevive(); Ok("Revivido.");
        });
        Add("ragdoll","ragdoll [segundos]","Te caes como ragdoll",a=>{ G.CallFall(Local().refs.ragdoll, F(a,0,3)); });

        Add("players","players","Lista de jugadores",a=>{
            if(PlayerHandler.instance==null) { Err("No hay partida."); return; }
            int i=0;
            foreach(var p in PlayerHandler.instance.players) { if(p==null) continue;
                string n = p.refs.view!=null && p.refs.view.Owner!=null ? p.refs.view.Owner.NickName : p.name;
                Info($"{i++}: {n}{(p.data.dead?" <color=#f77>(muerto)</color>":"")}{(p.IsLocal?" (tú)":"")}"); }
        });
        Add("tp","tp <jugador|número>","Te teletransporta a un jugador",a=>{
            if(a.Length==0){ Err("Uso: tp <jugador>"); return; }
            string q=Rest(a,0);
            var list=PlayerHandler.instance.players.Where(x=>x!=null).ToList();
            Player target=null; int idx;
            // A number within range is read as an index before any name match. Because "players"
            // also skips null entries, the numbers it prints match this list. A nickname made only
            // of digits is therefore read as an index.
            if(int.TryParse(q,out idx) && idx>=0 && idx<list.Count) target=list[idx];
            else target=list.FirstOrDefault(x=>x.refs.view!=null && x.refs.view.Owner!=null && x.refs.view.Owner.NickName.IndexOf(q,StringComparison.OrdinalIgnoreCase)>=0);
            if(target==null){ Err("Jugador no encontrado."); return; }
            G.Teleport(Local(), G.Center(target)+Vector3.up, target.data.lookDirection);
            Ok("Teletransportado.");
        });

        // ---------- items ----------
        Add("items","items [filtro]","Lista TODOS los items del juego (incluye ocultos/no comprables)",a=>{
            string q=Rest(a,0);
            var all=AllItems().OrderBy(x=>x.id).ToList();
            int n=0;
            foreach(var i in all) {
                if(q.Length>0 && i.name.IndexOf(q,StringComparison.OrdinalIgnoreCase)<0 && (i.displayName==null||i.displayName.IndexOf(q,StringComparison.OrdinalIgnoreCase)<0)) continue;
                string tag = i.purchasable ? "" : (i.spawnable? " <color=#fc6>[no tienda]</color>" : " <color=#f9f>[oculto]</color>");
                Info($"{i.id}: {i.name} <color=#888>({i.displayName})</color>{tag}"); n++;
            }
            Ok($"{n} items. Usa: give <nombre|id> [cantidad]");
        });
        Add("give","give <nombre|id> [cantidad]","Spawnea un item delante tuyo",a=>{
            if(a.Length==0){ Err("Uso: give <nombre|id> [cantidad]"); return; }
            int cant=1; string q=Rest(a,0);
            // A trailing integer is the count and the rest is the item name. "give flash 3" gives
            // 3 of "flash", while "give 5" looks up id 5 and gives 1.
            if(a.Length>1 && int.TryParse(a[a.Length-1],out var o)) { cant=o; q=Rest(a.Take(a.Length-1).ToArray(),0); } else cant=1;
            cant=Mathf.Clamp(cant,1,50);
            var item=FindItem(q);
            if(item==null){ Err("Item no encontrado: "+q+" (usa items)"); return; }
            var p=Local();
            for(int i=0;i<cant;i++) {
                p.RequestCreatePickup(item, new ItemInstanceData(Guid.NewGuid()),
                    SpawnPoint(2f) + UnityEngine.Random.insideUnitSphere*0.3f, Quaternion.identity);
            }
            Ok($"Spawneado {cant}x {item.name}");
        });

        Add("monsters","monsters [filtro]","Lista TODOS los monstruos en los archivos (marca los descartados)",a=>{
            string q=Rest(a,0);
            var normal=NormalSpawns();
            int n=0;
            foreach(var k in Monsters().Keys.OrderBy(x=>x)) {
                if(q.Length>0 && k.IndexOf(q,StringComparison.OrdinalIgnoreCase)<0) continue;
                string tag = normal.Count==0 ? "" : (normal.Contains(k) ? "" : " <color=#f9f>[no aparece normalmente]</color>");
                Info(k + tag); n++;
            }
            if(normal.Count==0) Info("<color=#888>(entra al Viejo Mundo para marcar cuáles no aparecen normalmente)</color>");
            Ok($"{n} monstruos. Usa: spawn <nombre> [cantidad]");
        });
        Add("spawn","spawn <nombre> [cantidad] [pasivo]","Spawnea un monstruo delante tuyo. 'pasivo' = camina por ahí y no te persigue",a=>{
            if(a.Length==0){ Err("Uso: spawn <nombre> [cantidad] [pasivo]"); return; }
            bool passive=a.Any(x=>x.ToLowerInvariant()=="pasivo" || x.ToLowerInvariant()=="passive");
            // A non-numeric second argument such as "pasivo" falls back to a count of 1. The
            // passive flag is searched across all arguments.
            SpawnMonster(a[0], Mathf.Clamp(I(a,1,1),1,20), passive);
        });

        // 'toolkit' solo spawnea uno (no el grupo). Por defecto pasivo: camina, no te persigue.
        Add("toolkit","toolkit [wisk|fan|hammer|iron|vaccuum|todos] [agresivo] [cantidad]","Spawnea UN Toolkit (no el grupo). Por defecto pasivo: camina pero no te persigue",a=>{
            bool aggressive=a.Any(x=>x.ToLowerInvariant()=="agresivo");
            int count=1;
            // Every integer argument overwrites the count, so the last one wins. The result is
            // clamped to 1–20.
            foreach(var x in a) { int o; if(int.TryParse(x,out o)) count=Mathf.Clamp(o,1,20); }
            var map=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase)
            {{"batidor","wisk"},{"whisk","wisk"},{"ventilador","fan"},{"martillo","hammer"},
             {"plancha","iron"},{"aspiradora","vaccuum"},{"vacuum","vaccuum"}};
            // The first recognised word picks the kind, and Spanish or alternate spellings are
            // mapped through the table.
            string kind = a.Select(x=>x.ToLowerInvariant()).FirstOrDefault(x=>x=="todos" || x=="wisk" || x=="fan" || x=="hammer" || x=="iron" || x=="vaccuum" || map.ContainsKey(x));
            if(kind!=null && map.ContainsKey(kind)) kind=map[kind];
            var all=Monsters().Keys.Where(k=>k.StartsWith("toolkit",StringComparison.OrdinalIgnoreCase) && k.IndexOf("group",StringComparison.OrdinalIgnoreCase)<0).OrderBy(k=>k).ToList();
            if(all.Count==0) { Err("No encontré ningún Toolkit en los archivos."); return; }
            var picks = kind=="todos" ? all
                      : kind!=null ? all.Where(k=>k.IndexOf(kind,StringComparison.OrdinalIgnoreCase)>=0).ToList()
                      : new List<string>{ all.FirstOrDefault(k=>k.IndexOf("wisk",StringComparison.OrdinalIgnoreCase)>=0) ?? all[0] };
            if(picks.Count==0) { Err("No existe ese Toolkit en esta versión. Disponibles: "+string.Join(", ",all.ToArray())); return; }
            // Toolkits are passive unless "agresivo" is passed.
            foreach(string n in picks) SpawnMonster(n, count, !aggressive);
            if(kind==null && all.Count>1) Info("<color=#888>Otros: "+string.Join(", ",all.ToArray())+"  (ej: toolkit fan, toolkit todos)</color>");
        });
        Add("ghost","ghost [pasivo]","Spawnea el fantasma (Bot_Ghost) que huye de la luz, si está en los archivos",a=>{
            var g=PrefabsWithBehaviour("Bot_Ghost");
            if(g.Count==0) { Err("El código del fantasma (Bot_Ghost) existe, pero su modelo no está en los archivos del juego. No se puede spawnear."); return; }
            bool passive=a.Any(x=>x.ToLowerInvariant()=="pasivo");
            SpawnMonster(g[0],1,passive);
            if(g.Count>1) Info("Otros con Bot_Ghost: "+string.Join(", ",g.Skip(1).ToArray()));
            Info("<color=#888>Apúntale con la linterna: se asusta con la luz.</color>");
        });
        Add("angler","angler","Spawnea el Angler y luego su mimic sin cara (te atrae para comerte)",a=>{
            var bots=PrefabsWithBehaviour("Bot_Angler");
            var mimics=PrefabsWithBehaviour("Bot_AnglerMimic");
            if(bots.Count==0) { Err("El código del Angler (Bot_Angler) y su mimic (Bot_AnglerMimic) están en el juego, junto con sus sonidos, pero el modelo/prefab 'Angler' y 'AnglerMimic' NO viene en los archivos. No se puede spawnear."); return; }
            // The host check runs here as well, because SpawnMonster's own refusal would only
            // return null and the mimic step would then be skipped silently.
            if(!CanHostAction()) return;
            var angler = SpawnMonster(bots[0],1,false);
            if(angler!=null && mimics.Count>0) {
                var ab=angler.GetComponentInChildren<Bot_Angler>();
                // A mimic is added only if the angler does not already have one. It is placed 10 m
                // ahead of the angler and 1 m up.
                if(ab!=null && ab.mimic==null) {
                    Vector3 pos=angler.transform.position + angler.transform.forward*10 + Vector3.up;
                    var go = PhotonNetwork.InRoom ? PhotonNetwork.Instantiate(mimics[0], pos, Quaternion.identity, 0)
                                                  : UnityEngine.Object.Instantiate(Resources.Load<GameObject>(mimics[0]), pos, Quaternion.identity);
                    var mm = go!=null ? go.GetComponentInChildren<Bot_AnglerMimic>() : null;
                    if(mm!=null) mm.AssignAngler(ab);
                }
                Ok("Angler + mimic spawneados. No sigas al que no tiene cara...");
            }
        });

        Add("peleas","peleas [on/off] [alcance]","Los monstruos se atacan entre ellos (solo host)",a=>{
            // Only an exact "on" or "off" in the first argument sets the state. No arguments flips
            // it. A lone number changes nothing, because the range is read only from the second
            // argument.
            if(a.Length>0 && (a[0]=="on"||a[0]=="off")) Infighting.Enabled=(a[0]=="on");
            else if(a.Length==0) Infighting.Enabled=!Infighting.Enabled;
            // The range is clamped to 5–200 m, and an unparsable value gives 45.
            if(a.Length>1) Infighting.Range=Mathf.Clamp(F(a,1,45),5,200);
            Info("Peleas entre monstruos: "+OnOff(Infighting.Enabled)+"  (alcance "+Infighting.Range+" m)");
            if(Infighting.Enabled && PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient)
                Err("Ojo: solo funciona en los monstruos que controla el host.");
            if(Infighting.Enabled && !MonsterDamage.Enabled) Info("<color=#fc6>Activa 'danomonstruos on' para que se hagan daño.</color>");
        });
        Add("danorecibido","danorecibido [mult] [on/off]","Multiplica el daño que recibes (1 = normal) y activa/desactiva el limitador de golpes seguidos",a=>{
            foreach(var x in a) {
                // Arguments are applied in order, so the last number wins. An unparsable word sets
                // the multiplier to 1, and the result is clamped to 0–10.
                if(x=="on"||x=="off") DamageLimiter.Enabled=(x=="on");
                else DamageLimiter.PlayerMult=Mathf.Clamp(F(new[]{x},0,1),0f,10f);
            }
            Info("Daño a jugadores x"+DamageLimiter.PlayerMult+" · limitador de golpes seguidos: "+OnOff(DamageLimiter.Enabled)+" (golpes a menos de "+DamageLimiter.Window+" s valen "+(DamageLimiter.RepeatFactor*100)+"%)");
        });
        Add("vidamonstruos","vidamonstruos <min> <max>","Vida aleatoria de los monstruos (por defecto 100-180)",a=>{
            // Both bounds are required. The minimum is at least 1 and the maximum at least the
            // minimum, so "vidamonstruos 200 50" gives 200-200.
            if(a.Length>=2) { Infighting.MinHp=Mathf.Max(1,I(a,0,100)); Infighting.MaxHp=Mathf.Max(Infighting.MinHp,I(a,1,180)); Infighting.ResetHp(); }
            Info("Vida de monstruos: "+Infighting.MinHp+"-"+Infighting.MaxHp);
        });
        Add("barras","barras [on/off]","Barra de vida sobre los monstruos que reciben daño",a=>{ HealthBars.Enabled=Toggle(a,HealthBars.Enabled); Info("Barras de vida: "+OnOff(HealthBars.Enabled)); });
        Add("vidas","vidas","Muestra la vida de los monstruos cercanos",a=>{
            var me=Local(); int n=0;
            // Monsters here are Player objects with the ai flag set. Only the 15 nearest are
            // listed.
            foreach(var pl in UnityEngine.Object.FindObjectsOfType<Player>().Where(p=>p!=null && p.ai && p.data!=null)
                                            .OrderBy(p=>Vector3.Distance(G.Center(p),G.Center(me))).Take(15)) {
                float d=Vector3.Distance(G.Center(pl),G.Center(me));
                Info(pl.transform.root.name.Replace("(Clone)","")+
                     ": "+ (pl.data.dead?"<color=#f77>muerto</color>" : Mathf.CeilToInt(Infighting.CurrentHp(pl))+" / "+Infighting.HpFor(pl))
                     + " <color=#888>("+Mathf.RoundToInt(d)+" m)</color>"); n++;
            }
            if(n==0) Info("No hay monstruos.");
        });

        Add("skateinfinito","skateinfinito [on/off]","CW Skate: cohete con combustible infinito y tabla que no se gasta ni se rompe",a=>{
            SkateCompat.Infinite=Toggle(a,SkateCompat.Infinite);
            Info(SkateCompat.Set(SkateCompat.Infinite));
        });
        Add("mimefluido","mimefluido [on/off]","on = el Mime se mueve normal; off = estilo original a tirones (stop-motion)",a=>{
            Patches.MimeSmooth=Toggle(a,Patches.MimeSmooth);
            // Turning smooth mode off also hides the body mesh of every Mime currently present.
            if(!Patches.MimeSmooth) foreach(var r in UnityEngine.Object.FindObjectsOfType<BlinkRenderer>()) { var p=r.GetComponentInParent<Player>(); if(p!=null && p.refs!=null && p.refs.bodyMeshRenderer!=null) p.refs.bodyMeshRenderer.enabled=false; }
            Info("Mime fluido: "+OnOff(Patches.MimeSmooth));
        });
        Add("armasinfinitas","armasinfinitas [on/off]","Sniper, lanzallamas y tranquilizador sin gastar batería; los bates no se rompen (Unlisted Entities)",a=>{ WeaponCompat.InfiniteWeapons=Toggle(a,WeaponCompat.InfiniteWeapons); Info("Armas infinitas: "+OnOff(WeaponCompat.InfiniteWeapons)); });
        Add("batesolido","batesolido [on/off]","on = el bate sólido nunca se rompe (solo el frágil)",a=>{ WeaponCompat.SolidBatUnbreakable=Toggle(a,WeaponCompat.SolidBatUnbreakable); Info("Bate sólido irrompible: "+OnOff(WeaponCompat.SolidBatUnbreakable)); });
        Add("ventilador","ventilador [fuerza] [alcance]","Ajusta el viento del Toolkit ventilador (fuerza 1 = normal)",a=>{
            // One factor scales both forces. For example, factor 2 gives a push of 60 and a blast
            // of 28. The factor is clamped to 0.1–10.
            if(a.Length>0) { float f=Mathf.Clamp(F(a,0,1),0.1f,10f); FanBlower.PushForce=30*f; FanBlower.BlastForce=14*f; }
            if(a.Length>1) FanBlower.BlowRange=Mathf.Clamp(F(a,1,14),5,60);
            Info("Ventilador: empuje "+FanBlower.PushForce+", golpe de cerca "+FanBlower.BlastForce+", alcance "+FanBlower.BlowRange+" m, ragdoll a menos de "+FanBlower.CloseRange+" m");
        });
        Add("descartados","descartados","Estado de los monstruos descartados reconstruidos (Toolkits de la 1.19)",a=>{
            Info("Carpeta: "+Discarded.Folder);
            Info("Estado: "+Discarded.Status);
            if(Discarded.Templates.Count>0) Info("Usa: toolkit fan / hammer / iron / vaccuum / todos   (o spawn Toolkit_Fan)");
        });
        Add("buscar","buscar [palabra]","Revisa los archivos cargados: qué IA (Bot_*) tiene cada prefab y modelos con ese nombre",a=>{
            string[] qs = a.Length>0 ? new[]{Rest(a,0)} : new[]{"angler","ghost","toolkit","hammer","fan","iron","vacuum","vaccum","mimic"};
            int n=0;
            Info("<b>Prefabs con IA:</b>");
            foreach(var go in Resources.LoadAll<GameObject>("").Where(g=>g!=null).OrderBy(g=>g.name)) {
                string bots=string.Join(", ", go.GetComponentsInChildren<MonoBehaviour>(true)
                    .Where(m=>m!=null && m.GetType().Name.StartsWith("Bot_") && m.GetType().Name!="Bot_Nav_Navmesh")
                    .Select(m=>m.GetType().Name).Distinct().ToArray());
                bool hit = qs.Any(w=>go.name.IndexOf(w,StringComparison.OrdinalIgnoreCase)>=0);
                bool matchBot = qs.Any(w=>bots.IndexOf(w,StringComparison.OrdinalIgnoreCase)>=0);
                if(bots=="" && !hit) continue;
                // With a search word, only prefabs whose name or AI type contains it are shown.
                // Without one, every prefab with a Bot_ type is listed.
                if(a.Length>0 && !hit && !matchBot) continue;   // con palabra: solo los que la nombran o tienen esa IA
                Info("  "+go.name+(bots.Length>0?"  <color=#7fd>["+bots+"]</color>":""));
                n++;
            }
            Info("<b>Modelos / materiales / texturas que coinciden:</b>");
            int m2=0;
            foreach(var o in ((UnityEngine.Object[])Resources.FindObjectsOfTypeAll<Mesh>()).Cast<UnityEngine.Object>()
                .Concat(((UnityEngine.Object[])Resources.FindObjectsOfTypeAll<Material>()).Cast<UnityEngine.Object>())
                .Concat(((UnityEngine.Object[])Resources.FindObjectsOfTypeAll<Texture2D>()).Cast<UnityEngine.Object>())) {
                if(o==null || string.IsNullOrEmpty(o.name)) continue;
                if(!qs.Any(w=>o.name.IndexOf(w,StringComparison.OrdinalIgnoreCase)>=0)) continue;
                Info("  "+o.name+" <color=#888>("+o.GetType().Name+")</color>");
                // The asset list is capped at 60 entries.
                if(++m2>=60) { Info("  ..."); break; }
            }
            Ok(n+" prefabs, "+m2+" assets. (Solo ve lo que el juego tiene cargado; entra al Viejo Mundo para ver más.)");
        });

        Add("infiltrator","infiltrator [ya] [jugador]","Infiltrator (monstruo que imita jugadores). 2+ jugadores: en cualquier lado. 1 jugador: solo en el Viejo Mundo",a=>{
            if(!PhotonNetwork.IsMasterClient && PhotonNetwork.InRoom) { Err("Solo el host puede usar el Infiltrator."); return; }
            var me=Local();
            var alive=PlayerHandler.instance.playersAlive.Where(p=>p!=null && !p.data.dead).ToList();
            bool dungeon = !PhotonGameLobbyHandler.IsSurface && Level.currentLevel!=null;
            // "ya" uses up the first argument, and whatever follows is the name of the player to
            // imitate.
            bool force = a.Length>0 && a[0].ToLowerInvariant()=="ya";
            string who = Rest(a, force?1:0);

            // With fewer than two living players, the Infiltrator is allowed only inside a level
            // away from the surface.
            if(alive.Count<2 && !dungeon) { Err("Con 1 jugador el Infiltrator solo funciona en el Viejo Mundo. (Con 2 o más funciona también en la superficie.)"); return; }

            // Con 2+ jugadores en el Viejo Mundo y sin 'ya' ni jugador: se deja el spawner del juego
            if(!force && alive.Count>=2 && dungeon && who.Length==0) {
                // The game's own spawner is left to decide when the Infiltrator appears, and no
                // instant spawn is made.
                PhotonNetwork.Instantiate("InfiltratorSpawner", G.Center(me), Quaternion.identity, 0);
                Ok("InfiltratorSpawner activado: cuando alguien se aleje solo del grupo, aparecerá un Infiltrator imitando a otro jugador.");
                Info("<color=#888>Usa 'infiltrator ya' para que aparezca al instante.</color>");
                return;
            }

            Player mimic = null;
            if(who.Length>0) {
                mimic = alive.FirstOrDefault(p=>p.refs.view!=null && p.refs.view.Owner!=null && p.refs.view.Owner.NickName.IndexOf(who,StringComparison.OrdinalIgnoreCase)>=0);
                if(mimic==null) { Err("Jugador no encontrado: "+who); return; }
            }
            // detrás del jugador
            var back = -me.data.lookDirection; back.y=0; if(back.sqrMagnitude<0.01f) back=Vector3.back;
            // The spawn is 12 m behind and 3 m up, then dropped onto ground found within 30 m.
            // With no ground, it falls back to 4 m behind at the player's height.
            Vector3 pos = G.Center(me) + back.normalized*12f + Vector3.up*3f;
            RaycastHit hit;
            if(Physics.Raycast(pos, Vector3.down, out hit, 30f)) pos=hit.point+Vector3.up;
            else pos = G.Center(me)+back.normalized*4f;

            var tmplI=Resources.Load<GameObject>("Infiltrator2");
            // Superficie: sin NavMesh se queda quieto en el punto donde apareció.
            try { var gen=SurfaceNav.EnsureFor(tmplI, pos, false); if(gen>0) Info("<color=#fc6>NavMesh generado para que pueda caminar aquí.</color>"); }
            catch(Exception e){ Err("Aviso NavMesh: "+e.Message); }
            UnityEngine.AI.NavMeshHit nh;
            // Snapping to the nearest NavMesh point within 10 m on any area (-1) lets the agent
            // start on walkable ground.
            if(UnityEngine.AI.NavMesh.SamplePosition(pos, out nh, 10f, -1)) pos=nh.position + Vector3.up*0.5f;
            MonsterSpawnerCompat.InOwnSpawn = true;
            GameObject go;
            try { go = PhotonNetwork.Instantiate("Infiltrator2", pos, Quaternion.identity, 0); }
            finally { MonsterSpawnerCompat.InOwnSpawn=false; }
            var mimicFinal = SetupInfiltrator(go, mimic);
            // A null result means either the prefab had no Bot_Infiltrator or no one was alive.
            // The spawned object is kept in both cases.
            if(mimicFinal==null) { Err("No se pudo crear el Infiltrator."); return; }
            Ok("Infiltrator spawneado detrás tuyo"+(mimicFinal==me?" imitándote a ti":"")+". No mires atrás...");
        });

        Add("headshot","headshot [multiplicador|off]","Daño extra al pegarle a un monstruo en la cabeza (por defecto x3)",a=>{
            // Zero means off. Any number given is clamped to 1–100, and an unparsable value gives
            // 3.
            if(a.Length>0 && a[0].ToLowerInvariant()=="off") MonsterDamage.HeadshotMult=0;
            else if(a.Length>0) MonsterDamage.HeadshotMult=Mathf.Clamp(F(a,0,3),1,100);
            Info("Headshots: "+(MonsterDamage.HeadshotMult>0?"<color=#8f8>x"+MonsterDamage.HeadshotMult+"</color>":OnOff(false))+"   (usa 'headshot 100' para matar de un tiro)");
        });
        Add("danomonstruos","danomonstruos [on/off] [vida]","Que las armas lastimen a los monstruos",a=>{
            if(a.Length>0 && (a[0]=="on"||a[0]=="off")) MonsterDamage.Enabled=(a[0]=="on");
            // The fallback health is set from the second argument even when the first one is not
            // on or off.
            if(a.Length>1) MonsterDamage.FallbackHealth=Mathf.Max(1,F(a,1,100));
            Info("Daño a monstruos: "+OnOff(MonsterDamage.Enabled)+"  · "+(MonsterDamage.HasMortalEnemies?"usa la vida de MortalEnemies":"vida propia: "+MonsterDamage.FallbackHealth));
        });
        Add("cadaveres","cadaveres [on/off]","Los monstruos muertos se quedan tirados (y el Infiltrator apaga el visor)",a=>{
            Corpses.Enabled=Toggle(a,Corpses.Enabled);
            Info("Cadáveres: "+OnOff(Corpses.Enabled));
        });
        Add("navmesh","navmesh","Regenera el NavMesh alrededor tuyo (si los monstruos se quedan quietos en la superficie)",a=>{
            Local();
            // Surfaces are cleared first so every agent type is rebuilt around the current
            // position.
            SurfaceNav.Clear();
            // uno por cada tipo de agente que use algún monstruo
            var gens=new HashSet<int>(); int made=0;
            foreach(var go in Monsters().Values) foreach(var ag in go.GetComponentsInChildren<UnityEngine.AI.NavMeshAgent>(true)) {
                // One build is made per distinct agent type, using the first prefab seen with that
                // type.
                if(gens.Add(ag.agentTypeID)) made += SurfaceNav.EnsureFor(go, G.Center(Local()), true);
            }
            // When no monster has an agent, a single generic build is still made.
            if(made==0) made=SurfaceNav.EnsureFor(null, G.Center(Local()), true);
            Ok("NavMesh regenerado ("+made+" tipo(s) de agente). Los monstruos nuevos ya pueden caminar aquí.");
        });

        Add("killmonsters","killmonsters","Elimina todos los monstruos (host)",a=>{
            if(!PhotonNetwork.IsMasterClient) { Err("Solo el host puede eliminar monstruos."); return; }
            if(BotHandler.instance==null) { Err("No hay monstruos."); return; }
            // The count is read before DestroyAll empties the list.
            int c=BotHandler.instance.bots.Count;
            BotHandler.instance.DestroyAll();
            Ok("Eliminados "+c+" monstruos.");
        });

        Add("money","money <cantidad>","Añade (o quita, con negativo) dinero",a=>{
            if(!CanHostAction()) return;
            var stats=SurfaceNetworkHandler.RoomStats;
            if(stats==null) { Err("Solo funciona en la superficie / casa."); return; }
            // A missing or invalid amount gives 100. A negative amount removes its absolute value.
            int v=I(a,0,100);
            if(v>=0) stats.AddMoney(v); else stats.RemoveMoney(-v);
            Ok("Dinero: $"+stats.Money);
        });
    }
}
