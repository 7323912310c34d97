/*
 * Tests of the console's monster commands and of the toolkit monsters the plug-in adds. They cover
 * listing, searching and spawning by name, the passive and aggressive modes, the Angler pair, the
 * Infiltrator in its cases, NavMesh generation, removal, and the fan and vacuum tunables and
 * behaviour. Each test types commands, reads the replies, which start with the echoed line, and
 * checks scene objects, the Photon settings and the plug-in's statics. Some tests flip the game's
 * static flags IsSurface and IsMasterClient partway through. The two tests about the discarded
 * monsters use Game.New without the loading wait, so they can see the state before and after the
 * load at about five seconds.
 */
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using static ConsolaCW.Tests.Game;

namespace ConsolaCW.Tests
{
    public class MonsterTests
    {
        [Fact]
        public void Monsters_ListsEveryMonsterPrefab_MarkingThoseNoRoundSpawnerLists()
        {
            var h = Game.Loaded();
            var lines = h.Type("monsters");
            // Mouthe, Wallo and Toolkit_Wisk appear bare and the other ten carry the marker; the
            // total of 15 includes two names not checked here.
            foreach (string n in new[] { "Mouthe", "Wallo", "Toolkit_Wisk" }) Assert.Contains(n, lines);
            foreach (string n in new[] { "BigSlap", "Ghost", "Angler", "AnglerMimic", "Infiltrator2", "InfiltratorSpawner", "Toolkit_Fan", "Toolkit_Vaccuum", "Mime", "SnailSpawner" })
                Assert.Contains(n + " [no aparece normalmente]", lines);
            Assert.Equal("15 monstruos. Usa: spawn <nombre> [cantidad]", lines.Last());
            // A filter keeps the five toolkit monsters, so the echo, five names and the count line
            // make 7 lines.
            lines = h.Type("monsters toolkit");
            Assert.Equal(7, lines.Count);
            Assert.StartsWith("5 monstruos", lines.Last());
        }

        [Fact]
        public void Spawn_ExactOrSinglePartialName_EightMetresAhead_OnANavMeshMadeOnTheSpot_OrSaysWhyNot()
        {
            var h = Game.Loaded();
            // Before the spawn no NavMesh lies within 5 m of the point 8 m ahead, so the command
            // has to build one and say so.
            Assert.False(NavMesh.SamplePosition(new Vector3(0, 0, 8), out _, 5f, NavMesh.AllAreas));
            // 'wal' is a partial name that matches Wallo only.
            var lines = h.Type("spawn wal 3");
            Assert.Contains("No había NavMesh aquí (superficie): generado para que pueda moverse.", lines);
            Assert.Contains("Spawneado 3x Wallo", lines);
            Player[] w = Bodies("Wallo");
            Assert.Equal(3, w.Length);
            foreach (Player p in w)
            {
                Assert.True(p.ai);
                Assert.NotEqual(0, p.refs.view.ViewID);
                // All three land within 1.6 m of the point 8 m ahead on x and z and stand at
                // height 0 on the new mesh. A nonzero ViewID marks each one as a networked Photon
                // object.
                Assert.InRange(p.transform.position.x, -1.6f, 1.6f);
                Assert.InRange(p.transform.position.z, 6.4f, 9.6f);
                Assert.Equal(0f, p.transform.position.y, 3); // stands on the mesh
            }
            lines = h.Type("spawn BigSlap");
            // The mesh exists by now, so an exact name gives only the echo and the spawn line.
            Assert.Equal(new[] { "> spawn BigSlap", "Spawneado 1x BigSlap" }, lines);
            // A partial name that hits two prefabs lists both of them.
            Assert.Equal("Varios coinciden: Infiltrator2, InfiltratorSpawner", h.Type("spawn infiltrator")[1]);
            Assert.Equal("Monstruo no encontrado: xyz (usa monsters)", h.Type("spawn xyz")[1]);
            Assert.Equal("Uso: spawn <nombre> [cantidad] [pasivo]", h.Type("spawn")[1]);
        }

        [Fact]
        public void Toolkit_OneToolkitPassiveByDefault_ByKindOrAll_AgresivoAndCount()
        {
            var h = Game.Loaded();
            var lines = h.Type("toolkit");
            // Bare 'toolkit' spawns one Toolkit_Wisk with PassiveWander and names the other kinds.
            Assert.Contains("Spawneado 1x Toolkit_Wisk (pasivo: camina, no persigue)", lines);
            Assert.Contains("Otros: Toolkit_Fan, Toolkit_Hammer, Toolkit_Iron, Toolkit_Vaccuum, Toolkit_Wisk  (ej: toolkit fan, toolkit todos)", lines);
            Assert.NotNull(Bodies("Toolkit_Wisk")[0].GetComponent<PassiveWander>());
            // 'martillo' selects Toolkit_Hammer, 'agresivo' leaves out PassiveWander, and 2 is the
            // count.
            Assert.Contains("Spawneado 2x Toolkit_Hammer", h.Type("toolkit martillo agresivo 2"));
            Assert.All(Bodies("Toolkit_Hammer"), p => Assert.Null(p.GetComponent<PassiveWander>()));
            Assert.Equal(2, Bodies("Toolkit_Hammer").Length);
            Assert.Equal(5, h.Type("toolkit todos").Count(l => l.StartsWith("Spawneado 1x Toolkit_")));
            Assert.NotNull(Bodies("Toolkit_Iron")[0].GetComponent<PassiveWander>());
            Assert.Null(Bodies("Toolkit_Fan")[0].GetComponent<PassiveWander>()); // the fan and the vacuum steer themselves
            Assert.Null(Bodies("Toolkit_Vaccuum")[0].GetComponent<PassiveWander>());
        }

        [Fact]
        public void Ghost_SpawnsTheBotGhostPrefab_PassiveOnRequest()
        {
            var h = Game.Loaded();
            // The passive ghost gets PassiveWander and its Bot_Ghost is disabled; a later bare
            // 'ghost' adds exactly one ghost without PassiveWander.
            Assert.Contains("Apúntale con la linterna: se asusta con la luz.", h.Type("ghost pasivo"));
            Player g = Bodies("Ghost").Single();
            Assert.NotNull(g.GetComponent<PassiveWander>());
            Assert.False(g.GetComponent<Bot_Ghost>().enabled);
            h.Type("ghost");
            Assert.Single(Bodies("Ghost"), p => p.GetComponent<PassiveWander>() == null);
        }

        [Fact]
        public void Angler_SpawnsTheAnglerThenItsMimicAhead_LinkedByAssignAngler()
        {
            var h = Game.Loaded();
            Assert.Contains("Angler + mimic spawneados. No sigas al que no tiene cara...", h.Type("angler"));
            var angler = Object.FindObjectOfType<Bot_Angler>();
            var mimic = Object.FindObjectOfType<DefaultNamespace.Bot_AnglerMimic>();
            // The two bots must point at each other, and the mimic stands 10 m further along z,
            // within 0.1 m.
            Assert.Same(mimic, angler.mimic);
            Assert.Same(angler, mimic.angler);
            Assert.InRange(mimic.transform.position.z - angler.transform.position.z, 9.9f, 10.1f);
        }

        [Fact]
        public void Buscar_ListsThePrefabsAIAndMatchingNames()
        {
            var h = Game.Loaded();
            var lines = h.Type("buscar");
            // Prefabs with an AI component show its type in brackets, while Toolkit_Wisk is listed
            // bare.
            foreach (string l in new[] { "  Angler  [Bot_Angler]", "  AnglerMimic  [Bot_AnglerMimic]", "  Ghost  [Bot_Ghost]", "  Infiltrator2  [Bot_Infiltrator]", "  Mouthe  [Bot_Drag]", "  Toolkit_Wisk" })
                Assert.Contains(l, lines);
            Assert.DoesNotContain("  InfiltratorSpawner", lines); // no AI and no name hit
            lines = h.Type("buscar drag");
            // With a filter only Mouthe's Bot_Drag matches, under the 'Prefabs con IA:' header,
            // and a count line ends the reply.
            Assert.Equal(new[] { "> buscar drag", "Prefabs con IA:", "  Mouthe  [Bot_Drag]" }, lines.Take(3));
            Assert.StartsWith("1 prefabs, ", lines.Last());
        }

        [Fact]
        public void Infiltrator_YaOrNamed_SpawnsBehindYou_ImitatingThatPlayer()
        {
            var h = Game.Loaded();
            var lines = h.Type("infiltrator ya jugador2");
            // 'ya' with a player name makes the Infiltrator mimic Jugador2, who is Other, while it
            // chases the local player both as its own target and as its Bot's target.
            Assert.Contains("Infiltrator imitando a Jugador2 (2 jugador(es) vivos), persigue a Jugador1.", lines);
            Assert.Contains("Infiltrator spawneado detrás tuyo. No mires atrás...", lines);
            var inf = Object.FindObjectOfType<Bot_Infiltrator>();
            Assert.Same(Other, inf.mimicPlayer);
            Assert.Same(Player.localPlayer, inf.target);
            Assert.Same(Player.localPlayer, inf.GetComponent<Bot>().targetPlayer);
            // It stands 12 m back on z, behind the local player.
            Assert.Equal(-12f, inf.transform.position.z, 2);
            Assert.Equal("Jugador no encontrado: nadie", h.Type("infiltrator nadie")[1]);
        }

        [Fact]
        public void Infiltrator_OffTheSurfaceWithoutWordUsesTheSpawner_AloneItRefusesOnTheSurfaceOnly()
        {
            var h = Game.Loaded();
            // Off the surface with two players alive, a bare 'infiltrator' starts an
            // InfiltratorSpawner and no Bot_Infiltrator yet.
            PhotonGameLobbyHandler.IsSurface = false;
            var lines = h.Type("infiltrator");
            Assert.StartsWith("InfiltratorSpawner activado", lines[1]);
            Assert.NotNull(Object.FindObjectOfType<InfiltratorSpawner>());
            Assert.Null(Object.FindObjectOfType<Bot_Infiltrator>());
            // With one living player left on the surface, even 'ya' is refused and nothing spawns.
            Other.Die();
            PhotonGameLobbyHandler.IsSurface = true;
            Assert.StartsWith("Con 1 jugador el Infiltrator solo funciona en el Viejo Mundo.", h.Type("infiltrator ya")[1]);
            Assert.Null(Object.FindObjectOfType<Bot_Infiltrator>());
            // Back off the surface with one player, the same bare command spawns the Infiltrator
            // itself, imitating you.
            PhotonGameLobbyHandler.IsSurface = false;
            lines = h.Type("infiltrator");
            Assert.DoesNotContain("NavMesh generado para que pueda caminar aquí.", lines); // the level has its own
            Assert.Contains("Infiltrator spawneado detrás tuyo imitándote a ti. No mires atrás...", lines);
        }

        [Fact]
        public void Navmesh_RebuildsItAroundYou_SoSpawnsNeedNoNewOne()
        {
            var h = Game.Loaded();
            // 'navmesh' rebuilds the mesh for one agent type, the mesh reaches the origin within
            // 0.1 m, and a later spawn needs no new one.
            Assert.Contains("NavMesh regenerado (1 tipo(s) de agente). Los monstruos nuevos ya pueden caminar aquí.", h.Type("navmesh"));
            Assert.True(NavMesh.SamplePosition(Vector3.zero, out _, 0.1f, NavMesh.AllAreas));
            Assert.DoesNotContain(h.Type("spawn wallo"), l => l.StartsWith("No había NavMesh"));
        }

        [Fact]
        public void Killmonsters_RemovesEveryBot_HostOnly()
        {
            var h = Game.Loaded();
            h.Type("spawn wallo 3");
            // Only the master client may remove monsters; as master all three go, both from the
            // scene and from BotHandler's list.
            PhotonNetwork.IsMasterClient = false;
            Assert.Equal("Solo el host puede eliminar monstruos.", h.Type("killmonsters")[1]);
            PhotonNetwork.IsMasterClient = true;
            Assert.Equal("Eliminados 3 monstruos.", h.Type("killmonsters")[1]);
            Assert.Empty(Object.FindObjectsOfType<Bot>());
            Assert.Empty(BotHandler.instance.bots);
        }

        [Fact]
        public void Vidas_ListsTheNearMonstersHealth()
        {
            var h = Game.Loaded();
            // The list is empty at first. A Wallo spawned about 8 m ahead then shows its current
            // health equal to its maximum at a rounded 7 to 10 m.
            Assert.Equal("No hay monstruos.", h.Type("vidas")[1]);
            h.Type("spawn wallo");
            Player w = Bodies("Wallo")[0];
            Assert.Matches(@"^Wallo: (\d+) / \1 \((7|8|9|10) m\)$", h.Type("vidas")[1]);
            Assert.Equal(Infighting.HpFor(w), Infighting.CurrentHp(w));
        }

        [Fact]
        public void Descartados_TellsTheFolderAndWhatLoaded()
        {
            // Game.New without the loading wait, so the discarded monsters are not loaded yet.
            var h = Game.New();
            // The folder is 'descartados', next to the plug-in's assembly file.
            string dir = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "descartados");
            var lines = h.Type("descartados");
            Assert.Equal(new[] { "Carpeta: " + dir, "Estado: sin cargar" }, lines.Skip(2).Take(2));
            h.Run(5f);
            lines = h.Type("descartados");
            Assert.Equal("Estado: 4 monstruos descartados cargados (Toolkit_Fan, Toolkit_Hammer, Toolkit_Iron, Toolkit_Vaccuum)", lines[2]);
            Assert.StartsWith("Usa: toolkit fan", lines[3]);
        }

        [Fact]
        public void Ventilador_SetsTheFansPushBlastAndRange_Clamped()
        {
            var h = Game.Loaded();
            // A factor of 2 gives push 60 and blast 28, so the base values are 30 and 14.
            Assert.Equal("Ventilador: empuje 60, golpe de cerca 28, alcance 20 m, ragdoll a menos de 4.5 m", h.Type("ventilador 2 20")[1]);
            h.Type("ventilador 50 1");
            // 50 is capped at a factor of 10, which gives 300 and 140, and a range of 1 is raised
            // to 5.
            Assert.Equal((300f, 140f, 5f), (FanBlower.PushForce, FanBlower.BlastForce, FanBlower.BlowRange));
        }

        [Fact]
        public void Aspiradora_SetsTheVacuumsPullThrowsAndRange_Clamped()
        {
            var h = Game.Loaded();
            // A factor of 0.5 gives a pull of 13, so the base is 26.
            Assert.StartsWith("Aspiradora: succión 13, escupida 7.5/12 (mediana/fuerte al azar), chupa hasta 30 m", h.Type("aspiradora 0.5 30")[1]);
            h.Type("aspiradora 0 100");
            // 0 is raised to a factor of 0.1, which gives 2.6, and a range of 100 is capped at 60.
            Assert.Equal(2.6f, VacuumPuller.PullForce, 3);
            Assert.Equal(60f, VacuumPuller.PullRange);
        }

        [Fact]
        public void PassiveMonster_WandersOverTheNavMesh_AndNeverTakesATarget()
        {
            var h = Game.Loaded();
            h.Type("spawn mouthe 1 pasivo");
            Bot bot = Object.FindObjectOfType<Bot>();
            // A passive Mouthe has its Bot_Drag off. In 5 s it moves more than 2 m and ends within
            // 0.01 m of the NavMesh.
            Assert.False(bot.GetComponent<Bot_Drag>().enabled);
            Vector3 start = bot.transform.position;
            h.Run(5f);
            Assert.True(Vector3.Distance(start, bot.transform.position) > 2f);
            Assert.True(NavMesh.SamplePosition(bot.transform.position, out _, 0.01f, NavMesh.AllAreas));
            // It finds no target and GetTargetPlayer leaves targetPlayer null, while a Wallo
            // spawned normally does find one.
            Assert.False(bot.LookForTarget());
            bot.GetTargetPlayer();
            Assert.Null(bot.targetPlayer);
            h.Type("spawn wallo");
            Assert.True(Bodies("Wallo")[0].GetComponent<Bot>().LookForTarget()); // one not passive does
        }

        [Fact]
        public void Discarded_BuiltAfter5s_OverTheWisk_RegisteredInPhoton_BladeSpins()
        {
            var h = Game.New();
            // 4.9 s is not enough; 0.2 s more crosses five seconds, and the four templates then
            // exist.
            h.Run(4.9f);
            Assert.False(Discarded.Loaded);
            h.Run(0.2f);
            Assert.Equal(new[] { "Toolkit_Fan", "Toolkit_Hammer", "Toolkit_Iron", "Toolkit_Vaccuum" }, Discarded.Templates.Keys);
            var pool = (DefaultPool)PhotonNetwork.PrefabPool;
            // Each template is the very object the Photon DefaultPool caches under its name.
            foreach (var t in Discarded.Templates) Assert.Same(t.Value, pool.ResourceCache[t.Key]);
            GameObject vac = Discarded.Templates["Toolkit_Vaccuum"];
            Assert.NotNull(vac.GetComponent<VacuumPuller>());
            // In the vacuum template Extra_6 hangs under Extra_5, as part of its tube.
            Assert.Equal("Extra_5", vac.GetComponentsInChildren<Transform>(true).First(t => t.name == "Extra_6").parent.name);
            h.Type("spawn toolkit_fan");
            Player fan = Bodies("Toolkit_Fan").Single();
            // On a spawned fan every object named Visp is inactive, and exactly one Spinner
            // exists, on the Blade, whose yaw changes within 0.1 s.
            Assert.All(fan.GetComponentsInChildren<Transform>(true).Where(t => t.name == "Visp"), t => Assert.False(t.gameObject.activeSelf));
            Transform blade = fan.GetComponentsInChildren<Spinner>().Single().transform;
            Assert.Equal("Blade", blade.name);
            float y = blade.rotation.eulerAngles.y;
            h.Run(0.1f);
            Assert.NotEqual(y, blade.rotation.eulerAngles.y, 1);
        }

        [Fact]
        public void Fan_WalksToTheNearestPlayer_BlowsPlayersAndMonstersInItsCone_HardUpClose()
        {
            var h = Game.Loaded();
            Player me = Player.localPlayer;
            // The other player is sent far away, so the local player is the fan's nearest.
            Other.Teleport(new Vector3(80, 1, 80), Vector3.forward);
            h.Type("toolkit fan");
            Player fan = Bodies("Toolkit_Fan").Single();
            // From 25 m the fan walks closer for 2 s and stops between 19 and 23.5 m away.
            me.Teleport(fan.Center() + new Vector3(0, 0, -25), Vector3.forward);
            h.Run(2f);
            Assert.InRange(Vector3.Distance(fan.Center(), me.Center()), 19f, 23.5f); // walked up, out of reach
            h.Type("spawn wallo");
            Player wallo = Bodies("Wallo").Single();
            Vector3 f = fan.Center();
            // With the player 9 m in front and the Wallo 6 m in front, one second of blowing
            // pushes the player past 10 m and the Wallo past 6.5 m without knocking the player
            // down.
            me.Teleport(f + new Vector3(0, 0, -9), Vector3.forward);
            wallo.Teleport(f + new Vector3(0, 0, -6), Vector3.forward);
            h.Run(1f);
            Assert.True(me.Center().z < f.z - 10f);
            Assert.True(wallo.Center().z < f.z - 6.5f);
            Assert.Equal(0f, me.data.fallTime);
            // At 3 m the blast knocks the player down for over a second and throws them past 3.5
            // m.
            me.Teleport(fan.Center() + new Vector3(0, 0, -3), Vector3.forward);
            h.Run(0.1f);
            Assert.True(me.data.fallTime > 1f);
            Assert.True(me.Center().z < fan.Center().z - 3.5f);
        }

        [Fact]
        public void Vacuum_BendsItsTubeToYou_PullsTripsAndThrowsWithDamage_ThenPauses()
        {
            var h = Game.Loaded();
            Player me = Player.localPlayer;
            Other.Teleport(new Vector3(80, 1, 80), Vector3.forward);
            h.Type("toolkit aspiradora");
            Assert.Contains("[Aspiradora] tubo con 6 huesos, largo 1.5 m", Game.Log);
            Player vac = Bodies("Toolkit_Vaccuum").Single();
            // The tube's Extra_ bones in hierarchy order; the test treats indexes 0 and 5 as its
            // two ends.
            Transform[] tube = vac.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Extra_")).ToArray();
            me.Teleport(vac.Center() + new Vector3(0, 0, -12), Vector3.forward);
            // Health is set to 100 so the loop stops at the first damage, within 300 frames.
            me.data.health = 100f;
            bool tripped = false, bent = false;
            for (int i = 0; i < 300 && me.data.health == 100f; i++)
            {
                h.Frame();
                tripped |= me.data.fallTime > 0f;
                // Bent means the last bone is more than 1 m closer to the player than the first.
                bent |= Vector3.Distance(tube[5].position, me.Center()) < Vector3.Distance(tube[0].position, me.Center()) - 1f;
            }
            Assert.True(bent && tripped);
            // The throw costs either 10 or 20 points and leaves the player moving horizontally
            // away from the vacuum.
            Assert.Contains(me.data.health, new[] { 80f, 90f });
            Vector3 away = me.Center() - vac.Center();
            Assert.True(Vector3.Dot(Vel(me), new Vector3(away.x, 0, away.z)) > 0f);
            // It rests 5 s after the throw, and 3 s after a hit.
            me.Teleport(vac.Center() + new Vector3(0, 0, -5), Vector3.forward);
            // 3.5 s in, the player at 5 m has not been tripped; 2.5 s later they have.
            h.Run(3.5f);
            Assert.Equal(0f, me.data.fallTime);
            h.Run(2.5f);
            Assert.True(me.data.fallTime > 0f);
            h.Run(6f);
            me.Teleport(vac.Center() + new Vector3(0, 0, -5), Vector3.forward);
            // After 6 s more, OnHit starts the shorter rest: for 2.5 s the player at 5 m is
            // neither pulled more than 0.2 m nor damaged.
            VacuumPuller.OnHit(vac);
            float hp = me.data.health;
            h.Run(2.5f);
            Assert.InRange(Vector3.Distance(vac.Center(), me.Center()), 4.8f, 5.2f); // not pulled
            Assert.Equal(hp, me.data.health);
        }
    }
}
