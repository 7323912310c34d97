/*
 * Tests of monster health, fights between monsters, headshots, health bars, corpses and mime
 * display, each driven through the host's console and frame loop. Each test starts a loaded game
 * with Game.Loaded and types commands with h.Type. It checks the reply lines, with the echoed
 * command at index 0, then advances time with Frame or Run and inspects the scene, the plug-in's
 * statics or the GUI.Drawn output. The helpers wrap the host's input: Spawn places a monster at a
 * fixed spot, Enter types a line without letting time pass, and Click raises one click. Textures
 * and Nums read the drawn health bar back as numbers.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ConsolaCW.Example;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using static ConsolaCW.Tests.Game;

namespace ConsolaCW.Tests
{
    public class HealthTests
    {
        /// <summary>
        /// Reads the plug-in's own hit points for a monster, which move apart from p.data.health:
        /// after a 30 point hit with danomonstruos on, Hp drops by 30 while data.health stays at
        /// 70.
        /// </summary>
        static float Hp(Player p) => Infighting.CurrentHp(p);

        // Spawned by the command, then set down at a known spot.
        static Player Spawn(Host h, string name, Vector3 at)
        {
            h.Type("spawn " + name);
            // Bodies orders the copies by ViewID, so Last takes the one with the highest ID, used
            // here as the copy just spawned when others of the same prefab already exist.
            Player p = Bodies(name).Last();
            // A fixed spot makes distances and sight lines the same on every run, whatever offset
            // the spawn command used.
            p.Teleport(at, Vector3.back);
            return p;
        }

        // A line typed and entered, without the second the host lets pass after it.
        static void Enter(Host h, string line)
        {
            // Each character is pressed with its own char; only the space also carries a key code,
            // every other one goes as KeyCode.None.
            foreach (char c in line) h.Press(c == ' ' ? KeyCode.Space : KeyCode.None, c);
            h.Press(KeyCode.Return);
        }

        /// <summary>
        /// The click flag is held for exactly one frame and then cleared, so the plug-in sees one
        /// fresh click with the aim set just before, and the CallTakeDamage that follows counts as
        /// coming after it.
        /// </summary>
        static void Click(Host h) { Me.input.clickWasPressed = true; h.Frame(); Me.input.clickWasPressed = false; }

        /// <summary>
        /// The drawn textures, read by the bar test in draw order as frame, background and fill;
        /// the list is empty while no bar is shown.
        /// </summary>
        static string[] Textures => GUI.Drawn.Where(s => s.StartsWith("texture ")).ToArray();
        /// <summary>
        /// Pulls every signed number out of a drawn entry with the invariant culture; a text
        /// holding 12.5 and -3 gives [12.5, -3]. The bar test reads the first four as x, y, width
        /// and height, and the eighth as alpha.
        /// </summary>
        static float[] Nums(string texture) => Regex.Matches(texture, @"-?\d+(\.\d+)?").Select(m => float.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();

        /// <summary>
        /// Both Wallos start full, since the backreference \1 forces the current value to equal the
        /// maximum, and they must target each other on every one of 90 frames.
        /// </summary>
        [Fact]
        public void Peleas_TwoMonstersNearEachOther_FightUntilOneDies_ItsCorpseStaysWhereItFell()
        {
            var h = Game.Loaded();
            h.Type("peleas on");
            h.Type("spawn wallo 2");
            Player[] w = Bodies("Wallo");
            Assert.All(h.Type("vidas").Skip(1), l => Assert.Matches(@"^Wallo: (\d+) / \1 ", l));
            for (int i = 0; i < 90; i++) // they wake and keep to each other
            {
                h.Frame();
                Assert.Same(w[1], w[0].GetComponent<Bot>().targetPlayer);
                Assert.Same(w[0], w[1].GetComponent<Bot>().targetPlayer);
            }
            // Each vidas line splits on spaces into name, current, slash and maximum, so index 1
            // below index 3 means both took damage in the fight.
            Assert.All(h.Type("vidas").Skip(1), l => Assert.True(int.Parse(l.Split(' ')[1]) < int.Parse(l.Split(' ')[3])));
            // Up to 20 seconds, stopping at the first death; Single below then requires exactly
            // one dead and one alive.
            for (int i = 0; i < 20 && !w.Any(p => p.data.dead); i++) h.Run(1f);
            Player dead = w.Single(p => p.data.dead), alive = w.Single(p => !p.data.dead);
            Assert.Contains(h.Type("vidas"), l => l.StartsWith("Wallo: muerto"));
            Vector3 fell = dead.transform.position;
            h.Run(3f);
            Assert.Equal(fell, dead.transform.position); // its bot would follow the other one
            Assert.False(alive.GetComponent<Bot>().targetPlayer.ai); // the winner goes for the players
        }

        [Fact]
        public void Snail_HurtsTheMonsterItTouchesOnce_NotItsThrower_AndIsRemoved()
        {
            var h = Game.Loaded();
            // The ghost and the thrower are 4 m apart on z, and up to 150 frames are allowed,
            // stopping at the first drop in the ghost's health.
            Player ghost = Spawn(h, "ghost", new Vector3(0, 1, 11));
            Player thrower = Spawn(h, "SnailSpawner", new Vector3(0, 1, 7));
            float max = Infighting.HpFor(ghost);
            for (int i = 0; i < 150 && Hp(ghost) == max; i++) h.Frame();
            // Equality rather than less-than checks that the ghost was hurt only one time, by
            // exactly SnailDamage.
            Assert.Equal(max - Patches.SnailDamage, Hp(ghost));
            Assert.Empty(Object.FindObjectsOfType<SnailDummy>());
            Assert.Equal(Infighting.HpFor(thrower), Hp(thrower));
        }

        [Fact]
        public void Infighting_LeavesPassiveAndDraggingMonstersOnTheirOwnTargets()
        {
            var h = Game.Loaded();
            Player mouthe = Spawn(h, "mouthe", new Vector3(0, 1, 8));
            h.Type("spawn wallo 1 pasivo");
            Player passive = Bodies("Wallo")[0];
            Player wallo = Spawn(h, "wallo", new Vector3(2, 1, 8));
            h.Run(1f);
            // After a second the aggressive Wallo has an AI target, the dragging Mouthe stays on a
            // player and is recorded in Infighting.Incompatible, and the passive Wallo has no
            // target.
            Assert.True(wallo.GetComponent<Bot>().targetPlayer.ai);
            Assert.False(mouthe.GetComponent<Bot>().targetPlayer.ai);
            Assert.Null(passive.GetComponent<Bot>().targetPlayer);
            Assert.Contains(mouthe.GetComponent<Bot>(), Infighting.Incompatible);
        }

        [Fact]
        public void Peleas_OffLeavesMonstersOnPlayers_OnWithRangeClamped_HintsWhenTheyCannotHurt()
        {
            var h = Game.Loaded();
            // The 45 m range is shown even while fights are off.
            Assert.Equal("Peleas entre monstruos: OFF  (alcance 45 m)", h.Type("peleas off")[1]);
            h.Type("spawn wallo 2");
            h.Run(1.5f);
            Player[] w = Bodies("Wallo");
            Assert.All(w, p => Assert.False(p.GetComponent<Bot>().targetPlayer.ai));
            h.Type("danomonstruos off");
            var lines = h.Type("peleas on 300");
            // 300 is clamped to 200, and with danomonstruos off a hint line follows. The second
            // that Type lets pass is enough for w[0] to turn onto w[1].
            Assert.Equal(new[] { "Peleas entre monstruos: ON  (alcance 200 m)", "Activa 'danomonstruos on' para que se hagan daño." }, lines.Skip(1));
            Assert.Same(w[1], w[0].GetComponent<Bot>().targetPlayer);
        }

        [Fact]
        public void MonsterHealth_FromItsId_HitsLowerIt_AtZeroItDies_WithoutDropsOrTalkingToTheDead()
        {
            var h = Game.Loaded();
            Player g = Spawn(h, "ghost", new Vector3(0, 1, 8));
            float max = Infighting.HpFor(g);
            // The starting maximum is only required to lie between 100 and 180.
            Assert.InRange(max, 100f, 180f);
            Assert.Equal(max, Hp(g));
            // A held item is given so the test can check below that the death drops nothing.
            var it = new GameObject("Flashlight").AddComponent<ItemInstance>();
            it.item = ScriptableObject.CreateInstance<Item>();
            g.data.currentItem = it;
            g.CallTakeDamage(40f);
            Assert.Equal(max - 40f, Hp(g));
            h.Run(0.5f);
            // A hit equal to the whole maximum takes the plug-in's health to zero, which kills the
            // ghost.
            g.CallTakeDamage(max);
            Assert.True(g.data.dead);
            h.Run(4f);
            Assert.Equal(100f, g.data.health); // neither the game's damage nor its death ran
            Assert.Empty(Object.FindObjectsOfType<ItemPickup>());
            Assert.False(g.data.talkingToDead);
            // Splitting on " (" cuts off whatever follows the state in the vidas line.
            Assert.Equal("Ghost: muerto", h.Type("vidas")[1].Split(" (")[0]);
        }

        [Fact]
        public void Vidamonstruos_SetsTheBounds_ReseedsLivingMonsters()
        {
            var h = Game.Loaded();
            Player g = Spawn(h, "ghost", new Vector3(0, 1, 8));
            g.CallTakeDamage(30f);
            // The new bounds reseed the damaged living ghost to the new maximum, 50 of 50, without
            // keeping its 30 point loss.
            Assert.Equal("Vida de monstruos: 50-50", h.Type("vidamonstruos 50 50")[1]);
            Assert.StartsWith("Ghost: 50 / 50 (", h.Type("vidas")[1]);
            // A maximum below the minimum comes out as 200-200, and a lone 7 leaves those bounds
            // unchanged.
            Assert.Equal("Vida de monstruos: 200-200", h.Type("vidamonstruos 200 150")[1]);
            Assert.Equal("Vida de monstruos: 200-200", h.Type("vidamonstruos 7")[1]);
            Assert.Equal(200f, Hp(g));
        }

        [Fact]
        public void Headshot_NearTheHeadOrAimedAtItJustAfterAClick_MultipliesAndShowsTheBanner()
        {
            var h = Game.Loaded();
            Player g = Spawn(h, "ghost", new Vector3(0, 1, 5));
            h.Press(Plugin.ToggleKey.Value); // console closed: the click reaches the game
            float max = Infighting.HpFor(g);
            Vector3 head = g.refs.headPos.position, foot = g.refs.ragdoll.GetBodypart(BodypartType.LeftFoot).transform.position;
            // A 10 point hit at the foot counts plainly, which gives max - 10.
            g.CallTakeDamageAndAddForceAndFallWithFallof(10f, Vector3.zero, 0f, foot, 0f);
            Assert.Equal(max - 10f, Hp(g));
            h.Run(0.5f);
            // The same 10 points at the head position are tripled by the default x3, so 30 more
            // are lost, which gives max - 40.
            g.CallTakeDamageAndAddForceAndFallWithFallof(10f, Vector3.zero, 0f, head, 0f);
            Assert.Equal(max - 40f, Hp(g));
            h.Frame();
            // The banner is drawn on the next frame and has gone 1.5 s later.
            Assert.Contains("HEADSHOT!  x3", GUI.Drawn);
            h.Run(1.5f);
            Assert.DoesNotContain("HEADSHOT!  x3", GUI.Drawn);
            // With the look aimed at the head and a click just before, a plain CallTakeDamage also
            // counts as a headshot, so 10 becomes 30 and the total is max - 70.
            Me.data.lookDirection = (head - Me.HeadPosition()).normalized;
            Click(h);
            g.CallTakeDamage(10f);
            Assert.Equal(max - 70f, Hp(g));
            h.Run(0.5f);
            // Looking along -x, away from the ghost on the z axis, the click gives no bonus, so
            // only 10 are lost and the total is max - 80.
            Me.data.lookDirection = new Vector3(-1, 0, 0);
            Click(h);
            g.CallTakeDamage(10f);
            Assert.Equal(max - 80f, Hp(g));
            h.Run(0.5f);
            Me.data.lookDirection = (g.refs.ragdoll.GetBodypart(BodypartType.Hip).transform.position - Me.HeadPosition()).normalized;
            Click(h);
            g.CallTakeDamage(10f);
            Assert.Equal(max - 90f, Hp(g)); // aimed at the hip: not a headshot
        }

        [Fact]
        public void Headshot_SetsTheMultiplier_ClampedFrom1_OffTurnsItOff()
        {
            var h = Game.Loaded();
            Player g = Spawn(h, "ghost", new Vector3(0, 1, 8));
            float max = Infighting.HpFor(g);
            void HeadHit() => g.CallTakeDamageAndAddForceAndFallWithFallof(2f, Vector3.zero, 0f, g.refs.headPos.position, 0f);
            // x5 on a 2 point head hit takes 10 points.
            Assert.Equal("Headshots: x5   (usa 'headshot 100' para matar de un tiro)", h.Type("headshot 5")[1]);
            HeadHit();
            Assert.Equal(max - 10f, Hp(g));
            // With headshots off the same hit costs 2, so the total is max - 10 - 2 = max - 12.
            Assert.StartsWith("Headshots: OFF ", h.Type("headshot off")[1]);
            HeadHit();
            Assert.Equal(max - 12f, Hp(g));
            // 0.5 is raised to the floor of x1.
            Assert.StartsWith("Headshots: x1 ", h.Type("headshot 0.5")[1]);
        }

        [Fact]
        public void Danomonstruos_OffLeavesMonstersToTheGamesDamage()
        {
            var h = Game.Loaded();
            Player g = Spawn(h, "ghost", new Vector3(0, 1, 8));
            float max = Infighting.HpFor(g);
            // While it is off the plug-in's health stays at max and the game's own health goes
            // from 100 to 70. Back on, the plug-in takes the 30 and data.health stays at 70.
            Assert.StartsWith("Daño a monstruos: OFF  · ", h.Type("danomonstruos off")[1]);
            g.CallTakeDamage(30f);
            Assert.Equal((max, 70f), (Hp(g), g.data.health));
            Assert.StartsWith("Daño a monstruos: ON  · ", h.Type("danomonstruos on")[1]);
            g.CallTakeDamage(30f);
            Assert.Equal((max - 30f, 70f), (Hp(g), g.data.health));
        }

        [Fact]
        public void HealthBar_OverTheHitMonstersHead_NameAndHealth_FadesOut()
        {
            var h = Game.Loaded();
            Player g = Spawn(h, "ghost", new Vector3(0, 1, 6));
            h.Press(Plugin.ToggleKey.Value);
            // No texture is drawn before the ghost has been hit.
            Assert.Empty(Textures);
            g.CallTakeDamage(40f);
            h.Frame();
            float max = Infighting.HpFor(g);
            // The label is the name, two spaces and current/max as floats print; with max 150 it
            // reads Ghost  110/150.
            Assert.Contains("Ghost  " + (max - 40f) + "/" + max, GUI.Drawn);
            float[] frame = Nums(Textures[0]), back = Nums(Textures[1]), fill = Nums(Textures[2]);
            Assert.Equal(Screen.width / 2f, frame[0] + frame[2] / 2f, 2); // straight ahead
            Assert.True(frame[1] + frame[3] < Screen.height / 2f); // above the camera's eyes
            // The fill's width over the background's width equals the health fraction, for example
            // 110/150 ≈ 0.733 to three places.
            Assert.Equal((max - 40f) / max, fill[2] / back[2], 3);
            float alpha = frame[7];
            // 5.6 s after the hit the frame's alpha is below half its first value, and by 6.1 s
            // neither the bar nor the label is drawn.
            h.Run(5.6f);
            Assert.True(Nums(Textures[0])[7] < alpha / 2f);
            h.Run(0.5f);
            Assert.Empty(Textures);
            Assert.DoesNotContain(GUI.Drawn, s => s.StartsWith("Ghost"));
        }

        [Fact]
        public void Barras_OffShowsNoBar_BareTogglesItBack()
        {
            var h = Game.Loaded();
            Player g = Spawn(h, "ghost", new Vector3(0, 1, 6));
            Assert.Equal("Barras de vida: OFF", h.Type("barras off")[1]);
            g.CallTakeDamage(10f);
            h.Frame();
            Assert.DoesNotContain(GUI.Drawn, s => s.StartsWith("Ghost  "));
            // Bare 'barras' flips the setting back, and the label from the recent hit shows within
            // the second that Type lets pass.
            Assert.Equal("Barras de vida: ON", h.Type("barras")[1]);
            Assert.Contains(GUI.Drawn, s => s.StartsWith("Ghost  "));
        }

        [Fact]
        public void Corpse_SwitchesOffItsAIAndAgent_HoldsIt_TheInfiltratorsVisorGoesDark()
        {
            var h = Game.Loaded();
            h.Type("spawn Infiltrator2");
            Player inf = Bodies("Infiltrator2")[0];
            PlayerVisor v = inf.refs.visor;
            // The 2 s run gives the death time to turn into a Corpse.
            inf.CallTakeDamage(1000f);
            h.Run(2f);
            Assert.NotNull(inf.GetComponent<Corpse>());
            // The bot, the Infiltrator behaviour and the navigation agent must all be off, so that
            // nothing moves the body.
            Assert.False(inf.GetComponent<Bot>().enabled || inf.GetComponent<Bot_Infiltrator>().enabled || inf.GetComponent<NavMeshAgent>().enabled);
            // A fallTime of at least 0.5 is what the test takes as the body being held down.
            Assert.True(inf.data.fallTime >= 0.5f);
            // The visor loses its face text and its material's emission turns black.
            Assert.Equal("", v.visorFaceText.text);
            Assert.Equal(Color.black, v.visorRenderer.sharedMaterial.GetColor("_EmissionColor"));
        }

        [Fact]
        public void Cadaveres_OffLeavesDeadMonstersAsTheyAre_OnMakesCorpses()
        {
            var h = Game.Loaded();
            Assert.Equal("Cadáveres: OFF", h.Type("cadaveres off")[1]);
            h.Type("spawn Infiltrator2");
            Player inf = Bodies("Infiltrator2")[0];
            inf.CallTakeDamage(1000f);
            h.Run(2f);
            // With corpses off the dead Infiltrator has no Corpse and its visor still shows text.
            // Turning corpses on converts the body that is already dead within the second that
            // Type lets pass.
            Assert.Null(inf.GetComponent<Corpse>());
            Assert.NotEqual("", inf.refs.visor.visorFaceText.text);
            Assert.Equal("Cadáveres: ON", h.Type("cadaveres on")[1]);
            Assert.NotNull(inf.GetComponent<Corpse>());
        }

        [Fact]
        public void CrashGuards_DragOnAMonsterLeavesTheFights_PatrolWithoutPointsReportsFalse()
        {
            var h = Game.Loaded();
            // Both players are sent far away, so the Mouthe at the origin has nobody to chase.
            Me.Teleport(new Vector3(0, 1, -60), Vector3.forward);
            Other.Teleport(new Vector3(0, 1, 80), Vector3.forward);
            Player mouthe = Spawn(h, "mouthe", new Vector3(0, 1, 0)), ghost = Spawn(h, "ghost", new Vector3(0, 1, 20));
            Bot bot = mouthe.GetComponent<Bot>();
            h.Run(1f); // nobody to chase: it patrols, and the surface has no patrol points
            Assert.False(bot.Patrol());
            // The ghost is placed 1 m beside the Mouthe and forced on it as a target. Within 0.5 s
            // the target is dropped, the bot is listed in Infighting.Incompatible, and the
            // captured error output holds no exception.
            ghost.Teleport(mouthe.Center() + new Vector3(1, 0, 0), Vector3.back);
            bot.SetTargetPlayer(ghost);
            h.Run(0.5f);
            Assert.Null(bot.targetPlayer);
            Assert.Contains(bot, Infighting.Incompatible);
            Assert.DoesNotContain("Exception", Game.Log);
        }

        [Fact]
        public void SmoothMime_BodyAlwaysShown_StepBlocked()
        {
            var h = Game.Loaded();
            h.Type("spawn mime");
            Player m = Bodies("Mime")[0];
            BlinkRenderer blink = m.GetComponent<BlinkRenderer>();
            // The renderer is switched off by hand; on each of the next 40 frames it must be back
            // on with blink.step.step true.
            m.refs.bodyMeshRenderer.enabled = false;
            for (int i = 0; i < 40; i++)
            {
                h.Frame();
                Assert.True(m.refs.bodyMeshRenderer.enabled && blink.step.step);
            }
        }

        [Fact]
        public void Mimefluido_OffHidesEveryMimeAtOnce_ThenTheyBlink_OnShowsThem()
        {
            var h = Game.Loaded();
            h.Type("spawn mime 2");
            Player[] m = Bodies("Mime");
            // Enter is used instead of Type, so no time runs before the check that every mime is
            // hidden at once.
            Enter(h, "mimefluido off");
            // The last of the new lines is the command's reply.
            Assert.Equal("Mime fluido: OFF", h.NewLines().Last());
            Assert.All(m, p => Assert.False(p.refs.bodyMeshRenderer.enabled));
            bool shown = false, hidden = false;
            // Over 40 frames the first mime must be seen both shown and hidden at least once,
            // which is the blinking.
            for (int i = 0; i < 40; i++) { h.Frame(); shown |= m[0].refs.bodyMeshRenderer.enabled; hidden |= !m[0].refs.bodyMeshRenderer.enabled; }
            Assert.True(shown && hidden);
            Assert.Equal("Mime fluido: ON", h.Type("mimefluido on")[1]);
            Assert.All(m, p => Assert.True(p.refs.bodyMeshRenderer.enabled));
        }
    }
}
