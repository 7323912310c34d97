/*
 * Checks the REPO-style robot body and its tumble mode. The semibot command saves the choice to
 * the config, publishes it in the local Photon player's custom properties and builds a SemibotRig
 * whose meshes replace the hidden body and visor. Remote players follow the same properties.
 * Tumble, the Q key, the camera follow and the mirror buttons all read the robot state that these
 * commands and properties set.
 */
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Xunit;
using static ConsolaCW.Tests.Game;

namespace ConsolaCW.Tests
{
    public class SemibotTests
    {
        /// <summary>
        /// Finds the robot root named after the player and returns its renderers; First throws if
        /// the robot was never built.
        /// </summary>
        static Renderer[] Robot(Player p) =>
            Object.FindObjectsOfType<Transform>().First(t => t.name == "ConsolaCW Semibot " + p.name).GetComponentsInChildren<Renderer>();

        [Fact]
        public void Semibot_SavesPublishesAndBuildsTheRobotOverTheBones_OffShowsTheBodyAgain()
        {
            var h = Game.Loaded();
            // semibot alto is style 1: the flag and style are published, the rig takes that style,
            // and the game's body and visor renderers are hidden.
            Assert.StartsWith("Robot REPO: ON", h.Type("semibot alto")[1]);
            Assert.Equal(true, PhotonNetwork.LocalPlayer.CustomProperties[Semibot.Key]);
            Assert.Equal(1, PhotonNetwork.LocalPlayer.CustomProperties[Semibot.StyleKey]);
            Assert.Equal(1, Me.GetComponent<SemibotRig>().Style);
            Assert.False(Me.refs.bodyMeshRenderer.enabled);
            Assert.False(Me.refs.visor.visorRenderer.enabled);
            // The tall robot: generated meshes and primitives, a joint sphere on each elbow bone.
            Renderer[] parts = Robot(Me);
            // More than five parts with over 100 vertices shows that meshes were generated, and a
            // sphere within 1 mm of the Elbow_R bone shows that the joints follow the bones.
            Assert.True(parts.Count(r => r.GetComponent<MeshFilter>().sharedMesh.vertices.Length > 100) > 5);
            Transform elbow = Me.refs.rigRoot.GetComponentsInChildren<Transform>().First(t => t.name == "Elbow_R");
            Assert.Contains(parts, r => r.name == "Sphere" && Vector3.Distance(r.transform.position, elbow.position) < 1e-3f);
            // The choice lasts to the next start.
            h = Game.Loaded(Game.Dir);
            Assert.Equal(1, Me.GetComponent<SemibotRig>().Style);
            Assert.Equal("Robot REPO: OFF", h.Type("semibot off")[1].Substring(0, 15));
            // Off removes the rig and the robot objects, shows the body and visor again and writes
            // Enabled = false into the plug-in's .cfg file.
            Assert.Null(Me.GetComponent<SemibotRig>());
            Assert.True(Me.refs.bodyMeshRenderer.enabled && Me.refs.visor.visorRenderer.enabled);
            Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("ConsolaCW Semibot Player"));
            Assert.Contains("Enabled = false", File.ReadAllText(ConfigFile(Plugin.GUID + ".cfg")));
        }

        [Fact]
        public void Semibot_ARemotePlayerFollowsItsOwnersFlagAndStyle()
        {
            var h = Game.Loaded();
            var owner = Other.refs.view.Owner;
            // Setting only the owner's flag builds Other's rig with style 0 and leaves the local
            // player untouched.
            owner.SetCustomProperties(new Hashtable { [Semibot.Key] = true });
            h.Run(1f);
            Assert.Equal(0, Other.GetComponent<SemibotRig>().Style);
            Assert.Null(Me.GetComponent<SemibotRig>());
            Assert.False(Other.refs.bodyMeshRenderer.enabled);
            // A later style change rebuilds the rig as style 1; setting the flag to null removes
            // the property, so the rig goes and the body shows again.
            owner.SetCustomProperties(new Hashtable { [Semibot.StyleKey] = 1 });
            h.Run(1f);
            Assert.Equal(1, Other.GetComponent<SemibotRig>().Style);
            owner.SetCustomProperties(new Hashtable { [Semibot.Key] = null });
            h.Run(1f);
            Assert.Null(Other.GetComponent<SemibotRig>());
            Assert.True(Other.refs.bodyMeshRenderer.enabled);
        }

        [Fact]
        public void Tumble_DropsAndPushesTheRagdoll_SpaceLaunches_PublishedAndOffOnDeath()
        {
            var h = Game.Loaded();
            // Tumble refuses to start without the robot and, once on, publishes TumbleKey as true.
            Assert.Contains("Primero prendé el modo robot (semibot on).", h.Type("tumble"));
            h.Type("semibot chico");
            Assert.Contains("Tumble: ON", h.Type("tumble"));
            Assert.Equal(true, PhotonNetwork.LocalPlayer.CustomProperties[Semibot.TumbleKey]);
            h.Type("\u001b"); // closes the console: the game reads movement again
            // Holding forward for 3 s knocks the ragdoll down and pushes it along z, with the
            // speed capped between 2.5 and 3.4.
            Me.input.movementInput = new Vector2(0, 1);
            h.Run(3f);
            Assert.True(Me.data.fallTime > 0f);
            Assert.InRange(Vel(Me).z, 2.5f, 3.4f); // pushed forward, up to the cap
            Me.input.movementInput = Vector2.zero;
            // Space launches the ragdoll upward faster than 3; dying then turns tumble off and
            // publishes false.
            h.Press(KeyCode.Space);
            Assert.True(Vel(Me).y > 3f);
            Me.Die();
            h.Run(0.2f);
            Assert.False(Tumble.On);
            Assert.Equal(false, PhotonNetwork.LocalPlayer.CustomProperties[Semibot.TumbleKey]);
        }

        [Fact]
        public void Tumble_OnlyWithTheSmallRobot_AndOffWhenTheRobotGoes()
        {
            var h = Game.Loaded();
            // Tumble is ignored with the tall robot, switched off on changing to the tall one and
            // off when the robot is removed, which also publishes false.
            h.Type("semibot alto");
            h.Type("tumble");
            Assert.False(Tumble.On);
            h.Type("semibot chico");
            h.Type("tumble");
            h.Type("semibot alto");
            Assert.False(Tumble.On);
            h.Type("semibot chico");
            h.Type("tumble");
            h.Type("semibot off");
            Assert.False(Tumble.On);
            Assert.Equal(false, PhotonNetwork.LocalPlayer.CustomProperties[Semibot.TumbleKey]);
        }

        [Fact]
        public void TumbleKey_TogglesFromTheGame_NotInTheConsoleOrTheCustomizeTerminal()
        {
            var h = Game.Loaded();
            h.Type("semibot chico");
            // Escape closes the console, and the q after it toggles tumble on from the game.
            h.Type("\u001bq");
            Assert.True(Tumble.On);
            h.Type("q"); // typed into the open console
            Assert.True(Tumble.On);
            // While the customize terminal is open, Q is ignored; once it is closed, Q toggles
            // tumble off.
            h.Press(KeyCode.Escape);
            Me.data.isInCostomizeTerminal = true;
            h.Press(KeyCode.Q, 'q');
            Assert.True(Tumble.On);
            Me.data.isInCostomizeTerminal = false;
            h.Press(KeyCode.Q, 'q');
            Assert.False(Tumble.On);
        }

        [Fact]
        public void Camera_MovesToTheRobotsEyesWhileTumbling()
        {
            var h = Game.Loaded();
            Transform cam = MainCamera.instance.transform;
            h.Type("semibot chico");
            // Without tumbling, the camera stays at the head; HoldPoint reports a nonzero tip.
            Assert.Equal(Me.HeadPosition(), cam.position);
            Assert.True(Me.GetComponent<SemibotRig>().HoldPoint(Vector3.zero, out Vector3 tip) && tip.sqrMagnitude > 0f); // the right arm's tip
            h.Type("\u001bq");
            h.Run(1f);
            // After a second of tumbling, the camera sits within 0.3 of the Head Top transform and
            // more than 0.5 below the usual head height.
            Transform top = Object.FindObjectsOfType<Transform>().First(t => t.name == "Head Top");
            Assert.True(Vector3.Distance(cam.position, top.position) < 0.3f);
            Assert.True(Me.HeadPosition().y - cam.position.y > 0.5f);
            h.Type("semibot off");
            // Turning the robot off leaves one SemibotCamFollow, hidden and not saved with the
            // scene.
            Assert.Single(Object.FindObjectsOfType<SemibotCamFollow>());
            Assert.Equal(HideFlags.HideAndDontSave, Object.FindObjectOfType<SemibotCamFollow>().gameObject.hideFlags);
        }

        [Fact]
        public void MirrorButtons_AboveTheMirrorFacingTheViewer_SwitchTheLookAndRepaint()
        {
            var h = Game.Loaded();
            // Sorted by style, buttons[0] is style 0 (ROBOT REPO) and buttons[1] is style 1 (ROBOT
            // ALTO).
            var buttons = Object.FindObjectsOfType<SemibotButton>().OrderBy(b => b.Style).ToArray();
            Assert.Equal(2, buttons.Length);
            Bounds mirror = Object.FindObjectOfType<Mirror>().GetComponent<Renderer>().bounds;
            foreach (var b in buttons)
            {
                Assert.True(b.transform.position.y > mirror.max.y);
                // Each button sits above the mirror's bounds with its root's forward pointing away
                // from the viewer's head, and starts OFF.
                Assert.True(Vector3.Dot(b.Root.transform.forward, Me.HeadPosition() - b.transform.position) < 0f);
                Assert.EndsWith("\nOFF", b.Label.text);
            }
            // The game's interaction: the local player aims at the button and interacts with what the ray hits.
            void Press(SemibotButton b, Player who)
            {
                Vector3 eye = Me.HeadPosition();
                Assert.True(Physics.Raycast(eye, b.transform.position - eye, out RaycastHit hit, 20f));
                hit.collider.GetComponent<Interactable>().Interact(who);
                h.Run(1f);
            }
            // A press by Other leaves the local robot off; only the local player's own press
            // changes it.
            Press(buttons[1], Other);
            Assert.False(Semibot.LocalOn);
            Press(buttons[1], Me);
            // Pressing the tall button turns it ON with a green glow; pressing the other switches
            // the style to 0 and turns the tall button OFF with a red base color.
            Assert.Equal(1, Me.GetComponent<SemibotRig>().Style);
            Assert.Equal("ROBOT ALTO\nON", buttons[1].Label.text);
            Assert.Equal(new Color(0.2f, 0.9f, 0.3f), buttons[1].Glow.color);
            Press(buttons[0], Me);
            Assert.Equal(0, Me.GetComponent<SemibotRig>().Style);
            Assert.Equal("ROBOT ALTO\nOFF", buttons[1].Label.text);
            Assert.Equal(new Color(0.9f, 0.25f, 0.2f), buttons[1].Mat.GetColor("_BaseColor"));
            h.Type("semibot off"); // a change made elsewhere repaints too
            Assert.Equal("ROBOT REPO\nOFF", buttons[0].Label.text);
            // Destroying the PlayerCustomizer removes every button and its root object within 3 s.
            Object.Destroy(Object.FindObjectOfType<PlayerCustomizer>().gameObject);
            h.Run(3f);
            Assert.Empty(Object.FindObjectsOfType<SemibotButton>());
            Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == "ConsolaCW Semibot Button");
        }
    }
}
