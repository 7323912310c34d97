/*
 * Loads the console beside other plug-in assemblies passed to Game.Loaded, and checks the commands
 * and patches that work with them: ContentRepo monsters, the monster spawner, skate options,
 * weapons and monster damage, the hospital reboot, the push key and MortalEnemies health. Helpers
 * spawn networked prefabs, put items in the local player's right hand and read private plug-in
 * fields by reflection. The last test instead builds the InfiniteHealth project and runs the
 * example project as a child process through dotnet, feeding commands on standard input and
 * reading its printed lines.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using Xunit;
using static ConsolaCW.Tests.Game;

namespace ConsolaCW.Tests
{
    // The other plug-ins' stand-ins loaded beside the plug-in, and the jobs that talk to them.
    public class PluginTests
    {
        /// <summary>
        /// Monsters are the Player objects flagged ai; dead ones whose bodies remain still count.
        /// </summary>
        static Player[] Monsters() => Object.FindObjectsOfType<Player>().Where(p => p.ai).ToArray();

        /// <summary>
        /// Spawns by prefab name through PhotonNetwork.Instantiate and returns the prefab's Player.
        /// </summary>
        static Player Spawn(string name, Vector3 at) => PhotonNetwork.Instantiate(name, at, Quaternion.identity).GetComponent<Player>();

        // An item in the right hand of the local player.
        static T Hold<T>() where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            // worldPositionStays false puts the item at the hand's own position and rotation.
            go.transform.SetParent(Me.refs.ragdoll.GetBodypart(BodypartType.RightHand).transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Reads a public or private instance field by name; for a missing field GetField returns
        /// null and the call throws.
        /// </summary>
        static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

        [Fact]
        public void Repo_ListsSpawnsARowFacingYou_HordeClearUnknown_AndKillmonstersClears()
        {
            // The listed lines pair an id with a display name, as in "spider  Spider".
            var h = Game.Loaded(null, typeof(CWRepoMonsters.Plugin).Assembly);
            var lines = h.Type("repo");
            Assert.Contains("spider  Spider", lines);
            Assert.Contains(lines, l => l.Contains("4 monstruos de ContentRepo"));
            // Three spiders are placed in a row: sorted by x, they lie 2 and 4 units from the
            // first, and each faces the player's head within 1 degree on the horizontal plane.
            Assert.Contains(h.Type("repo spid 3"), l => l.Contains("Spawneado: Spider x3"));
            var row = Object.FindObjectsOfType<CWRepoMonsters.RepoMonster>().Select(m => m.transform).OrderBy(t => t.position.x).ToArray();
            Assert.Equal(3, row.Length);
            Assert.All(row, t => Assert.Equal("spider", t.GetComponent<CWRepoMonsters.RepoMonster>().Id));
            Assert.Equal(2f, Vector3.Distance(row[0].position, row[1].position), 2);
            Assert.Equal(4f, Vector3.Distance(row[0].position, row[2].position), 2);
            foreach (Transform t in row)
                Assert.True(Vector3.Angle(t.forward, Vector3.ProjectOnPlane(Me.HeadPosition() - t.position, Vector3.up)) < 1f);
            Assert.Contains(h.Type("repo dragon"), l => l.Contains("No encontré 'dragon'"));
            // The horde adds five monsters, each 15 units from the player's center; those after
            // the first three are taken as the horde.
            h.Type("repo horda");
            var horde = Object.FindObjectsOfType<CWRepoMonsters.RepoMonster>().Skip(3).ToArray();
            Assert.Equal(5, horde.Length);
            Assert.All(horde, m => Assert.Equal(15f, Vector3.Distance(m.GetComponent<Player>().Center(), Me.Center()), 0));
            // limpiar removes every ContentRepo monster; killmonsters removes them too and says
            // so.
            Assert.Contains(h.Type("repo limpiar"), l => l.Contains("eliminados"));
            Assert.Empty(Object.FindObjectsOfType<CWRepoMonsters.RepoMonster>());
            h.Type("repo hunter");
            Assert.Contains(h.Type("killmonsters"), l => l.Contains("También se eliminaron los de ContentRepo"));
            Assert.Empty(Object.FindObjectsOfType<CWRepoMonsters.RepoMonster>());
        }

        [Fact]
        public void MonsterSpawner_ListMended_InfiltratorSetUpOnce_KillLeavesBodyOrDeletes()
        {
            var h = Game.Loaded(null, typeof(MonsterSpawnerMod.Plugin).Assembly);
            object plugin = h.Plugins.Single(p => p.GetType().FullName == "MonsterSpawnerMod.Plugin");
            // Maps each monster id in the plug-in's private allMonsters array to its unused flag,
            // which decides whether the entry is disabled.
            var all = ((System.Array)Field(plugin, "allMonsters")).Cast<object>().ToDictionary(m => (string)Field(m, "id"), m => (bool)Field(m, "unused"));
            Assert.False(all["BigSlap"]); // unused with a resource: enabled
            Assert.True(all["Zombie"]);   // neither template nor resource
            Assert.False(all["Infiltrator2"]);
            // Infiltrator must be in the plug-in's filtered list so that its button exists.
            Assert.Contains(((System.Array)Field(plugin, "filtered")).Cast<object>(), m => (string)Field(m, "name") == "Infiltrator");
            // Its button instantiates an Infiltrator, set up to imitate and chase; the console's own is set up once.
            h.Click("Infiltrator");
            // A single "Infiltrator imitando" line means the spawn was set up once, and the bot
            // has a target to chase.
            Assert.Single(h.NewLines(), l => l.Contains("Infiltrator imitando"));
            Assert.NotNull(Monsters().Single().GetComponent<Bot_Infiltrator>().target);
            // Spawned from the console, Infiltrator2 also reports its setup in a single line.
            Assert.Single(h.Type("spawn Infiltrator2"), l => l.Contains("Infiltrator imitando"));
            // By default Kill all leaves bodies: both monsters remain, dead.
            h.Click("Kill all");
            Assert.Equal(2, Monsters().Length);
            Assert.All(Monsters(), m => Assert.True(m.data.dead));
            // spawnerkill borrar switches to deleting; after it, a spawn and Kill all leave no
            // monster at all, the two earlier bodies included.
            Assert.Contains(h.Type("spawnerkill borrar"), l => l.Contains("borra el monstruo"));
            h.Click("Big Slap");
            h.Click("Kill all");
            Assert.Empty(Monsters());
        }

        [Fact]
        public void Skateinfinito_ForcesTheEntriesAndRefillsEvery3s_OffGivesThemBack()
        {
            var h = Game.Loaded(null, typeof(CWSkate.SkatePlugin).Assembly);
            // Reads the four skate config entries in a fixed order: WearEnabled, DevTools,
            // DevInfiniteFuel, DevNoWear.
            bool[] Entries() => new[] { CWSkate.SkatePlugin.WearEnabled.Value, CWSkate.SkatePlugin.DevTools.Value, CWSkate.SkatePlugin.DevInfiniteFuel.Value, CWSkate.SkatePlugin.DevNoWear.Value };
            Assert.Equal(new[] { false, true, true, true }, Entries()); // on by default once loaded
            // Off reports all 4 entries and gives back the values they had before being forced:
            // wear on, tools off.
            Assert.Contains(h.Type("skateinfinito off"), l => l.Contains("(4/4 opciones): OFF"));
            Assert.Equal(new[] { true, false, false, false }, Entries());
            CWSkate.BoardWear board = CWSkate.BoardWear.LocalData();
            board.wear = 0.5f;
            board.fuel = 0f;
            // With the options off, 3.5 s of time wears the board below 0.5.
            h.Run(3.5f);
            Assert.True(board.wear < 0.5f);
            // On forces the entries again and refills at once to wear 1 and fuel 100; the refill
            // every 3 s restores both after they drop.
            h.Type("skateinfinito on");
            Assert.Equal(new[] { false, true, true, true }, Entries());
            Assert.Equal((1f, 100f), (board.wear, board.fuel));
            board.wear = 0.2f;
            board.fuel = 3f;
            h.Run(3.5f);
            Assert.Equal((1f, 100f), (board.wear, board.fuel));
        }

        [Fact]
        public void SniperAndBat_HurtMonstersWithHeadBonus_OnlyPushPlayers()
        {
            var h = Game.Loaded(null, typeof(WeaponsPlugin).Assembly);
            // The monster stands straight ahead at z = 6, and half a second passes before firing.
            Player m = Spawn("Wallo", new Vector3(0f, 0f, 6f));
            h.Run(0.5f);
            var sniper = Hold<SniperRifleItemBehaviour>();
            // HpFor gives the monster's starting health; aimed at its torso, one sniper shot takes
            // 60.
            float hp = Infighting.HpFor(m);
            Me.data.lookDirection = (m.refs.ragdoll.GetBodypart(BodypartType.Torso).transform.position - Me.HeadPosition()).normalized;
            sniper.Fire();
            Assert.Equal(hp - 60f, MonsterDamage.GetFallbackHp(m), 2);
            h.Run(0.5f); // past the damage limiter's repeat window
            // A bat on its head: 30 x 3.
            var bat = Hold<BatBehaviour>();
            bat.transform.position = m.refs.headPos.position;
            h.Frame();
            // After the torso shot, the bat's head hit takes 30 x 3 = 90 more: hp - 60 - 90 = hp -
            // 150, and a HEADSHOT label is drawn.
            Assert.Equal(hp - 150f, MonsterDamage.GetFallbackHp(m), 2);
            Assert.Contains(GUI.Drawn, s => s.Contains("HEADSHOT"));
            Object.Destroy(bat.gameObject);
            h.Run(0.5f);
            // With the bat gone, a forward shot along z hits the monster again and kills it.
            Me.data.lookDirection = Vector3.forward;
            sniper.Fire();
            Assert.True(m.data.dead);
            // A player in the line of fire is pushed and knocked down, not hurt.
            Other.Teleport(new Vector3(0f, 1f, 6f), Vector3.forward);
            // Zeroing Other's velocity first means the later z speed above 5 comes only from the
            // shot's push; health stays at 100 and a fall starts.
            Other.refs.ragdoll.AddForce(-Vel(Other), ForceMode.VelocityChange);
            sniper.Fire();
            Assert.Equal(100f, Other.data.health);
            Assert.True(Vel(Other).z > 5f && Other.data.fallTime > 0f);
        }

        [Fact]
        public void Armasinfinitas_Batesolido_BatteriesRefill_BatsKeepUsesOrOnlyFragileBreak()
        {
            var h = Game.Loaded(null, typeof(WeaponsPlugin).Assembly);
            Player m = Spawn("Wallo", new Vector3(5f, 0f, 5f)); // out of the line of fire
            var sniper = Hold<SniperRifleItemBehaviour>();
            var flame = Hold<FlamethrowerItemBehaviour>();
            // With armasinfinitas on by default, a shot leaves the sniper at 100 charge, and a
            // flamethrower configured at 10 of 100 is refilled to 100.
            sniper.Fire();
            flame.ConfigItem(new BatteryEntry { m_charge = 10f, m_maxCharge = 100f });
            Assert.Equal((100f, 100f), (sniper.m_batteryEntry.m_charge, flame.m_batteryEntry.m_charge));
            // Puts a new bat in hand with the given breakable flag and remaining uses, then hits
            // the monster's head collider; it returns the bat, which compares equal to null once
            // destroyed.
            BatBehaviour Swing(bool fragile, int uses)
            {
                var bat = Hold<BatBehaviour>();
                (bat.isBreakable, bat.usesEntry.i) = (fragile, uses);
                bat.ProcessHit(m.refs.headPos.GetComponent<Collider>());
                return bat;
            }
            // While on, a fragile bat on its last use survives and its uses return to maxUses.
            var kept = Swing(true, 1);
            Assert.True(kept != null && kept.usesEntry.i == kept.maxUses);
            // Off: a shot costs 20 charge (100 to 80), the flamethrower keeps 10, and a fragile
            // bat on its last use breaks.
            h.Type("armasinfinitas off");
            sniper.Fire();
            flame.ConfigItem(new BatteryEntry { m_charge = 10f, m_maxCharge = 100f });
            Assert.Equal((80f, 10f), (sniper.m_batteryEntry.m_charge, flame.m_batteryEntry.m_charge));
            Assert.True(Swing(true, 1) == null);
            // batesolido keeps a non-fragile bat even at 0 uses; turned off, that bat breaks as
            // well.
            var solid = Swing(false, 1);
            Assert.True(solid != null && solid.usesEntry.i == 0);
            h.Type("batesolido off");
            Assert.True(Swing(false, 1) == null);
        }

        [Fact]
        public void HospitalRebootWaitsWhileYouLive_AndAMonstersDeathSkipsIt()
        {
            var h = Game.Loaded(null, typeof(WeaponsPlugin).Assembly);
            Player m = Spawn("Wallo", new Vector3(0f, 0f, 6f));
            h.Run(0.5f);
            // A monster's death skips the hospital block: the monster stays dead and nothing is
            // logged.
            m.Die();
            h.Run(0.5f);
            Assert.True(m.data.dead);
            Assert.DoesNotContain("Hospital bloqueado", Game.Log);
            Player other = Other;
            // Another player's death while the local one lives blocks the reboot: after 6 s the
            // log says so and that player is still dead.
            other.Die();
            h.Run(6f);
            Assert.Contains("Hospital bloqueado", Game.Log);
            Assert.True(other.data.dead);
            // Once the local player dies too, 6 s later both are alive within 1.5 units of the
            // hospital point.
            Me.Die();
            h.Run(6f);
            Assert.All(new[] { Me, other }, p => Assert.True(!p.data.dead && Vector3.Distance(p.Center(), SurfaceDeathPatch.Hospital) < 1.5f));
        }

        [Fact]
        public void PushKey_PushesThePlayerOrMonsterInFront_AsItsConfigAllows()
        {
            var h = Game.Loaded(null, typeof(Push.Plugin).Assembly);
            Other.Teleport(new Vector3(0f, 1f, 2f), Vector3.forward);
            // Other stands 2 units in front; one press gives it a speed close to 5, allowing for
            // drag.
            h.Press(Push.Input.PushInput.Key);
            Assert.InRange(Vel(Other).magnitude, 4.6f, 5.01f);
            // Other is moved aside so that the next presses can reach only the monster.
            Other.Teleport(new Vector3(10f, 1f, 0f), Vector3.forward);
            Player m = Spawn("Wallo", new Vector3(0f, 0f, 2f));
            h.Run(0.5f);
            h.Press(Push.Input.PushInput.Key);
            Assert.Equal(0f, Vel(m).magnitude, 2); // canPushMonsters is off by default
            // With monsters allowed and a force of 9, the monster's speed comes close to 9.
            Push.Plugin.BoundConfig.canPushMonsters.Value = true;
            Push.Plugin.BoundConfig.pushForce.Value = 9f;
            h.Press(Push.Input.PushInput.Key);
            Assert.InRange(Vel(m).magnitude, 8.3f, 9.01f); // less its drag in that frame
        }

        [Fact]
        public void MortalEnemies_InitHpSetsItsHealth_AndDanomonstruosSaysSo()
        {
            var h = Game.Loaded(null, typeof(MortalEnemies.Mortality).Assembly);
            // After a second, the Mortality component on the spawned monster has its max and
            // current health both set to Infighting.HpFor of that monster.
            Player m = Spawn("Mouthe", new Vector3(0f, 0f, 20f));
            h.Run(1f);
            var mortality = m.GetComponent<MortalEnemies.Mortality>();
            Assert.Equal((Infighting.HpFor(m), Infighting.HpFor(m)), (mortality.MaxHealth, mortality.Health));
            // danomonstruos tells the player that monster health comes from MortalEnemies.
            Assert.Contains(h.Type("danomonstruos"), l => l.Contains("usa la vida de MortalEnemies"));
        }

        // dotnet with these arguments in this folder, standard input given; returns standard output.
        static string Dotnet(string dir, string args, string input = "")
        {
            // All three standard streams are redirected; the input is written and then closed, so
            // the child reaches the end of its input.
            var p = Process.Start(new ProcessStartInfo("dotnet", args) { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
            p.StandardInput.Write(input);
            p.StandardInput.Close();
            // Standard error is read asynchronously while standard output is read to the end, so a
            // child that fills both pipes cannot block on either.
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // A nonzero exit fails the test, with both outputs as the message.
            Assert.True(p.ExitCode == 0, output + err.Result);
            return output;
        }

        /// <summary>
        /// CallerFilePath supplies this source file's path at compile time; the parent of its
        /// folder is the root that holds the example project.
        /// </summary>
        static string Root([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), ".."));

        // In its own process: GodMode caches its scan, and an assembly once loaded stays loaded.
        [Fact]
        public void Protegerinfinite_InfiniteHealthInstalled_OnSurvivesAMonstersHit_OffDies_GodSaysItIsThere()
        {
            // A fresh temporary folder is the working directory, and the InfiniteHealth build goes
            // into its BepInEx/plugins folder.
            string dir = Directory.CreateTempSubdirectory("consolacw").FullName;
            Dotnet(dir, "build \"" + Root() + "/stubs/InfiniteHealth\" -o BepInEx/plugins");
            // The commands, one per line, turn god off, enable the protection, multiply damage by
            // 10 and spawn a wallo, then list players before and after the protection is turned
            // off.
            string[] lines = Dotnet(dir, "run --project \"" + Root() + "/example\" --no-build",
                "god off\nprotegerinfinite on\ndanorecibido 10\nspawn wallo\n\n\n\n\n\n\n\nplayers\nprotegerinfinite off\n\n\nplayers\n").Split('\n');
            Assert.Contains("Detecté el mod Infinite Health: con él activado ya estás protegido de instakills aunque god esté en off.", lines);
            Assert.Contains("Protección con Infinite Health: ON", lines);
            // Only the local player's lines end in (tú): alive while the protection is on, dead
            // once it is off.
            Assert.Equal(new[] { "0: Jugador1 (tú)", "0: Jugador1 (muerto) (tú)" }, lines.Where(l => l.EndsWith("(tú)")));
        }
    }
}
