/*
 * Checks the player commands of the console: each test starts from Game.Loaded(), types a command
 * with h.Type and asserts on the printed lines and on the state of the local player Me or the
 * other player Other. Type returns the echoed command first ("> players"), so index 1 is the
 * command's first reply. h.Run advances game time, so effects applied per tick can be observed:
 * god refills, the void, the hand fix and the light report. Hold and Monster build the scene
 * objects that the hand fix and the light report read.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static ConsolaCW.Tests.Game;
using Zorro.Core.CLI;

namespace ConsolaCW.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// Counts non-overlapping literal occurrences: Regex.Escape keeps the brackets in a text
        /// such as "[Luz] ..." from being read as a character class, so the exact phrase is what
        /// gets counted.
        /// </summary>
        static int Count(string s, string part) => Regex.Matches(s, Regex.Escape(part)).Count;

        /// <summary>
        /// Puts a new ItemInstance with an empty Item into the local player's hand at slot 1, the
        /// state that arreglarmano and the hand fix undo; the instance is returned so a caller can
        /// destroy its GameObject and leave the hand pointing at it.
        /// </summary>
        static ItemInstance Hold(string name)
        {
            var it = new GameObject(name).AddComponent<ItemInstance>();
            it.item = ScriptableObject.CreateInstance<Item>();
            Me.data.currentItem = it;
            Me.data.selectedItemSlot = 1;
            return it;
        }

        /// <summary>
        /// Builds an AI-flagged Player whose MeshRenderer uses a material named Piel on the Toon
        /// shader; the light report prints it as object:material[shader], giving
        /// "Monstruo:Piel[Toon]".
        /// </summary>
        static Player Monster()
        {
            var go = new GameObject("Monstruo");
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Toon")) { name = "Piel" };
            Player p = go.AddComponent<Player>();
            p.ai = true;
            return p;
        }

        [Fact]
        public void Unlock_ClearsTerminalFlags_RevivesTheLivingsOverlay_HidesDebugUI()
        {
            var h = Game.Loaded();
            // Sets all three terminal flags at once by chained assignment, so unlock must clear
            // each of them.
            Me.data.hookedIntoTerminal = Me.data.isInCostomizeTerminal = Me.data.isInTitleCardTerminal = true;
            UI_Feedback.instance.deathVisor = true;
            var dbg = new GameObject("Debug").AddComponent<DebugUIHandler>();
            dbg.IsOpen = true;
            Assert.StartsWith("Input reiniciado.", h.Type("unlock")[1]);
            Assert.False(Me.data.hookedIntoTerminal || Me.data.isInCostomizeTerminal || Me.data.isInTitleCardTerminal);
            Assert.False(UI_Feedback.instance.deathVisor);
            Assert.False(dbg.IsOpen);
            // A dead player keeps the overlay.
            Me.CallDie();
            // With the local player dead, unlock leaves deathVisor on, because the overlay belongs
            // to a dead local player.
            h.Type("unlock");
            Assert.True(UI_Feedback.instance.deathVisor);
        }

        [Fact]
        public void God_H1_LocalTakesNoDamageAndCannotDie_OthersDo()
        {
            var h = Game.Loaded();
            // Plain "god" turns it on here, and "god off" turns it off explicitly.
            Assert.Equal("God: ON", h.Type("god")[1]);
            // Every damage and death path is tried against the local player, including the static
            // KillLocal and the RPC; none may drop health below 100 or mark it dead.
            Me.CallTakeDamage(50f);
            Me.CallTakeDamageAndAddForceAndFallWithFallof(500f, Vector3.up, 1f, Me.Center(), 5f);
            Me.Die();
            Me.CallDie();
            Player.KillLocal();
            Me.RPCA_PlayerDie();
            Assert.False(Me.data.dead);
            Assert.Equal(100f, Me.data.health);
            // God covers only the local player: 150 damage still kills Other.
            Other.CallTakeDamage(150f);
            Assert.True(Other.data.dead);
            Assert.Equal("God: OFF", h.Type("god off")[1]);
            // Once off, damage applies normally: 100 - 30 = 70.
            Me.CallTakeDamage(30f);
            Assert.Equal(70f, Me.data.health);
        }

        [Fact]
        public void GodTickRevivesAndRefills_AndOffTheSurfaceTheVoidKillsOnce()
        {
            var h = Game.Loaded();
            Me.CallDie();
            // Turning god on revives a player who is already dead, not only one who dies later.
            h.Type("god");
            Assert.False(Me.data.dead);
            Me.data.health = 40f;
            // One tick of 0.1 s is enough for god to refill health from 40 to 100.
            h.Run(0.1f);
            Assert.Equal(100f, Me.data.health);
            // On the surface the void does not kill; off it, it does, once.
            Me.Teleport(new Vector3(0f, -130f, 0f), Vector3.forward);
            h.Run(0.5f);
            Assert.False(Me.data.dead);
            // Leaving the surface arms the void: two seconds later the player is dead even with
            // god on, and NewLines holds the message exactly once, not once per tick.
            PhotonGameLobbyHandler.IsSurface = false;
            h.Run(2f);
            Assert.True(Me.data.dead);
            Assert.Single(h.NewLines(), l => l.StartsWith("Caíste al vacío"));
        }

        [Fact]
        public void Protegerinfinite_TogglesUseOfTheInfiniteHealthMod()
        {
            var h = Game.Loaded();
            // Without the Infinite Health mod loaded, the toggle reports OFF with the reason and
            // leaves GodMode.UseInfiniteHealthMod false.
            Assert.Equal("Protección con Infinite Health: OFF  (el mod no está cargado)", h.Type("protegerinfinite")[1]);
            Assert.False(GodMode.UseInfiniteHealthMod);
        }

        [Fact]
        public void Stamina_Oxygen_Speed_Jump_H2_TickKeepsThemFull_AndScalesFromTheFirstValues()
        {
            var h = Game.Loaded();
            PlayerController c = Me.refs.controller;
            // The two toggles turn on, and the multipliers are clamped: speed 50 reports x20 and
            // jump 0 reports x0.1.
            Assert.Equal("Stamina infinita: ON", h.Type("stamina")[1]);
            Assert.Equal("Oxígeno infinito: ON", h.Type("oxygen")[1]);
            Assert.Equal("Velocidad x20", h.Type("speed 50")[1]);
            Assert.Equal("Salto x0.1", h.Type("jump 0")[1]);
            Me.data.remainingOxygen = 1f;
            Me.data.currentStamina = 0f;
            Me.data.staminaDepleated = true;
            // After half a second of ticks oxygen is back to 500, stamina to 10 with the depleted
            // flag cleared, and the controller holds the first values times the multiplier:
            // movementForce 10 x 20 = 200, jumpImpulse 7 x 0.1 = 0.7, checked to 4 decimals.
            h.Run(0.5f);
            Assert.Equal(500f, Me.data.remainingOxygen);
            Assert.Equal(10f, Me.data.currentStamina);
            Assert.False(Me.data.staminaDepleated);
            Assert.Equal(200f, c.movementForce);
            Assert.Equal(0.7f, c.jumpImpulse, 4);
            // A value that is not a number resets speed to x1, which restores movementForce to its
            // first value of 10 rather than scaling the current one.
            Assert.Equal("Velocidad x1", h.Type("speed x")[1]);
            Assert.Equal(10f, c.movementForce);
        }

        [Fact]
        public void Heal_FillsHealth()
        {
            var h = Game.Loaded();
            Me.data.health = 10f;
            Assert.Equal("Curado.", h.Type("heal")[1]);
            Assert.Equal(100f, Me.data.health);
        }

        [Fact]
        public void Kill_KillsEvenWithGodOn()
        {
            var h = Game.Loaded();
            // kill gets past god; the death shows after a second of game time.
            h.Type("god on");
            h.Type("kill");
            h.Run(1f);
            Assert.True(Me.data.dead);
        }

        [Fact]
        public void Revive_Self_AndReviveAllOnlyAsMaster()
        {
            var h = Game.Loaded();
            // Both players start dead, so revive can be seen acting only on self and revive all
            // acting on Other.
            Me.CallDie();
            Other.CallDie();
            Assert.Equal("Revivido.", h.Type("revive")[1]);
            Assert.False(Me.data.dead);
            // Without master client, revive all is refused and Other stays dead; as master it
            // revives Other and puts it back in PlayerHandler's playersAlive list.
            Photon.Pun.PhotonNetwork.IsMasterClient = false;
            Assert.Equal("Solo el host puede revivir a todos.", h.Type("revive all")[1]);
            Assert.True(Other.data.dead);
            Photon.Pun.PhotonNetwork.IsMasterClient = true;
            Assert.Equal("Todos revividos.", h.Type("revive all")[1]);
            Assert.False(Other.data.dead);
            Assert.Contains(Other, PlayerHandler.instance.playersAlive);
        }

        [Fact]
        public void Ragdoll_FallsForTheSecondsGiven()
        {
            var h = Game.Loaded();
            // Asks for 5 s of falling; the range around 4 leaves room for the length of the time
            // step.
            h.Type("ragdoll 5");
            Assert.InRange(Me.data.fallTime, 3.8f, 4.1f); // one second has passed
        }

        [Fact]
        public void Players_ListsIndexNicknameDeadAndYou()
        {
            var h = Game.Loaded();
            Other.CallDie();
            // After the echo, each line is index: nickname, followed by (muerto) for the dead and
            // (tú) for the local player.
            Assert.Equal(new[] { "> players", "0: Jugador1 (tú)", "1: Jugador2 (muerto)" }, h.Type("players"));
        }

        [Fact]
        public void Tp_ByIndexOrPartOfANickname_ElseNotFound()
        {
            var h = Game.Loaded();
            // Other looks right, and teleporting must copy that look as the local player's facing.
            Other.data.lookDirection = Vector3.right;
            foreach (string q in new[] { "tp 1", "tp GADOR2" })
            {
                // Resets the local player to the origin before each query, so the second query's
                // success is not left over from the first.
                Me.Teleport(Vector3.zero, Vector3.forward);
                // "tp 1" matches by index and "tp GADOR2" by a case-insensitive part of the
                // nickname Jugador2; either lands one unit above Other's center, facing right.
                Assert.Equal("Teletransportado.", h.Type(q)[1]);
                Assert.True(Vector3.Distance(Other.Center() + Vector3.up, Me.Center()) < 0.01f);
                Assert.True(Vector3.Distance(Vector3.right, Me.transform.forward) < 0.01f);
            }
            // A query matching no index or nickname moves nobody and reports not found.
            Assert.Equal("Jugador no encontrado.", h.Type("tp nadie")[1]);
        }

        [Fact]
        public void Items_ListsIdNameDisplayAndTags_Filtered()
        {
            var h = Game.Loaded();
            // Each line is id: name (display name), followed by tags such as [no tienda] and
            // [oculto].
            var all = h.Type("items");
            Assert.Contains("1: Flashlight (Flashlight)", all);
            Assert.Contains("4: Skull (Skull) [no tienda]", all);
            Assert.Contains("6: Debug Cube (Debug Cube) [oculto]", all);
            // The count in the last line leaves out the echo and the summary line itself: Count -
            // 2.
            Assert.Equal((all.Count - 2) + " items. Usa: give <nombre|id> [cantidad]", all.Last());
            // The filter is a case-insensitive part of the name: "skul" keeps only Skull, and the
            // count becomes 1.
            Assert.Equal(new[] { "> items skul", "4: Skull (Skull) [no tienda]", "1 items. Usa: give <nombre|id> [cantidad]" }, h.Type("items skul"));
        }

        [Fact]
        public void Give_ByExactNameIdOrSinglePartialMatch_ElseNotFoundOrSeveral()
        {
            var h = Game.Loaded();
            // "flashl 2" is a partial name with a quantity, "4" an id, and "gold bar" an exact
            // name containing a space; a trailing number is read as the quantity.
            Assert.Equal("Spawneado 2x Flashlight", h.Type("give flashl 2")[1]);
            Assert.Equal("Spawneado 1x Skull", h.Type("give 4")[1]);
            Assert.Equal("Spawneado 1x Gold Bar", h.Type("give gold bar")[1]);
            // Every pickup spawned so far lies between 1 and 3.5 units from the local player's
            // head.
            var made = Object.FindObjectsOfType<ItemPickup>();
            Assert.Equal(new[] { "Flashlight", "Flashlight", "Skull", "Gold Bar" }, made.Select(p => p.item.name));
            Assert.All(made, p => Assert.InRange(Vector3.Distance(p.transform.position, Me.HeadPosition()), 1f, 3.5f));
            // A name with no match, and a part such as "a" that matches several items, both fail
            // without spawning, so the pickup count stays 4.
            Assert.Equal("Item no encontrado: zzz (usa items)", h.Type("give zzz")[1]);
            Assert.StartsWith("Error: Varios items coinciden: Flashlight, Camera", h.Type("give a")[1]);
            Assert.Equal(4, Object.FindObjectsOfType<ItemPickup>().Length);
        }

        [Fact]
        public void Money_AddsOrRemoves_OnlyOnTheSurfaceAndAsHost()
        {
            var h = Game.Loaded();
            // The room starts at $500: +50 gives 550, then -20 gives 530, and RoomStats holds the
            // same amount.
            Assert.Equal("Dinero: $550", h.Type("money 50")[1]);
            Assert.Equal("Dinero: $530", h.Type("money -20")[1]);
            Assert.Equal(530, SurfaceNetworkHandler.RoomStats.Money);
            // A non-master is refused; as master with RoomStats null, the command reports that it
            // works only on the surface.
            Photon.Pun.PhotonNetwork.IsMasterClient = false;
            Assert.StartsWith("Solo el host", h.Type("money 50")[1]);
            Photon.Pun.PhotonNetwork.IsMasterClient = true;
            SurfaceNetworkHandler.RoomStats = null;
            Assert.StartsWith("Solo funciona en la superficie", h.Type("money 50")[1]);
        }

        [Fact]
        public void Danorecibido_H3_PlayerDamageIsMultiplied_AndARepeatHitInTheWindowCountsLess()
        {
            var h = Game.Loaded();
            // x2 with the limiter: the first hit 10 x 2 = 20 leaves 80, and the second within 0.4
            // s counts 25% of 20 = 5, leaving 75.
            Assert.Equal("Daño a jugadores x2 · limitador de golpes seguidos: ON (golpes a menos de 0.4 s valen 25%)", h.Type("danorecibido 2 on")[1]);
            Player o = Other;
            o.CallTakeDamage(10f);
            o.CallTakeDamage(10f);
            Assert.Equal(75f, o.data.health);
            // After 0.5 s the window has passed, so the tased hit counts in full: 75 - 20 = 55.
            h.Run(0.5f);
            o.CallTakeDamageAndTase(10f, 1f);
            Assert.Equal(55f, o.data.health);
            // Arguments are accepted in either order; off with x1 makes two quick hits count 10
            // each: 55 - 20 = 35.
            h.Type("danorecibido off 1");
            o.CallTakeDamage(10f);
            o.CallTakeDamage(10f);
            Assert.Equal(35f, o.data.health);
        }

        [Fact]
        public void Arreglarmano_EmptiesTheHandAndResetsTheSlot()
        {
            var h = Game.Loaded();
            Hold("Cámara");
            // The fix drops the held item and sets the slot to -1; run again on an empty hand, it
            // only reports that the hand was fine.
            Assert.StartsWith("Mano destrabada.", h.Type("arreglarmano")[1]);
            Assert.Null(Me.data.currentItem);
            Assert.Equal(-1, Me.data.selectedItemSlot);
            Assert.StartsWith("Tu mano estaba bien", h.Type("arreglarmano")[1]);
        }

        [Fact]
        public void HandFix_AHeldItemThatNoLongerExistsLeavesTheHandWithoutErrors()
        {
            var h = Game.Loaded();
            // Destroys the held object while the hand still refers to it; the next tick must
            // notice this without throwing.
            Object.Destroy(Hold("Cámara").gameObject);
            h.Run(0.1f);
            // ReferenceEquals checks that the field was really cleared, since Unity's overloaded
            // == already treats a destroyed object as null.
            Assert.True(ReferenceEquals(Me.data.currentItem, null));
            Assert.Contains("Mano destrabada: el objeto en la mano ya no existía", Game.Log);
            Assert.DoesNotContain("NullReferenceException", Game.Log);
        }

        [Fact]
        public void DeathVisor_ShowsOnlyWhenTheLocalPlayerIsDead()
        {
            Game.Loaded();
            // Other's death must not show the local visor.
            Other.CallDie();
            Assert.False(UI_Feedback.instance.deathVisor);
            Me.CallDie();
            Assert.True(UI_Feedback.instance.deathVisor);
        }

        [Fact]
        public void Luz_PrintsAndLogsTheLightReport()
        {
            var h = Game.Loaded();
            // The first report line ends with this ambient intensity; Cambio's
            // ChangeShaderOnObjectSpawn has no from shader, so it prints from=- and an empty
            // fromList.
            RenderSettings.ambientIntensity = 0.5f;
            new GameObject("Cambio").AddComponent<ChangeShaderOnObjectSpawn>().to = Shader.Find("Unlit");
            Monster();
            var lines = h.Type("luz");
            Assert.StartsWith("[Luz] escena=SurfaceScene superficie=True ambient=", lines[1]);
            Assert.EndsWith("intensity=0.5", lines[1]);
            Assert.Contains("[Luz] ChangeShaderOnObjectSpawn en 'Cambio': from=- fromList=[] to=Unlit", lines);
            // The player line lists the body renderer BasicBody with the Standard shader; the
            // report is also written to the log at Info level under ConsolaCW.
            Assert.Contains(lines, l => l.StartsWith("[Luz] jugador: ") && l.Contains("BasicBody:[Standard]"));
            Assert.Contains("[Luz] monstruo Monstruo: Monstruo:Piel[Toon]", lines);
            Assert.Contains("[Info   :ConsolaCW] [Luz] escena=SurfaceScene", Game.Log);
        }

        [Fact]
        public void LightReport_LoggedOncePerSceneOnceAMonsterIsPresent()
        {
            var h = Game.Loaded();
            // Nothing is logged while no monster exists; after one appears, six seconds of ticks
            // must log its line exactly once.
            Assert.DoesNotContain("[Luz]", Game.Log);
            Monster();
            h.Run(6f);
            Assert.Equal(1, Count(Game.Log, "[Luz] monstruo Monstruo: Monstruo:Piel[Toon]"));
        }
    }
}
