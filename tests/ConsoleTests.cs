using System.IO;
using UnityEngine;
using Xunit;

namespace ConsolaCW.Tests
{
    public class ConsoleTests
    {
        [Fact]
        public void ToggleKeyAndEscape_OpenAndClose_AndBlockTheLocalPlayersInput()
        {
            var h = Game.Loaded();
            Player local = Game.Me, other = Game.Other;
            h.Press(KeyCode.F2);
            h.Frame();
            Assert.True(ConsoleUI.IsOpen);
            Assert.True(Cursor.visible);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            local.input.movementInput = new Vector2(1, 0);
            local.input.SampeInput();
            Assert.Equal(Vector2.zero, local.input.movementInput);
            Assert.False(GlobalInputHandler.CanTakeInput());
            Assert.True(local.HasLockedInput());
            Assert.False(other.HasLockedInput());
            h.Press(KeyCode.F2);
            Assert.False(ConsoleUI.IsOpen);
            Assert.True(GlobalInputHandler.CanTakeInput());
            h.Press(KeyCode.F2);
            h.Press(KeyCode.Escape);
            Assert.False(ConsoleUI.IsOpen);
        }

        [Fact]
        public void EnterOrEnviar_RunsTheLine_AndHistoryIsSavedWalkedAndReadBack()
        {
            var h = Game.Loaded();
            var lines = h.Type("foo");
            Assert.Equal("> foo", lines[0]);
            Assert.StartsWith("Comando desconocido: foo", lines[1]);
            Assert.Empty(h.Type("   "));
            h.Type("clear");
            h.Type("foo");
            Assert.Equal(new[] { "clear", "foo" }, File.ReadAllLines(Game.ConfigFile("ConsolaCW_historial.txt")));
            // Up walks back, Down past the newest gives back the draft; Enviar runs what the field holds.
            h.Press(KeyCode.X, 'x');
            h.Press(KeyCode.UpArrow);
            h.Press(KeyCode.UpArrow);
            h.Press(KeyCode.DownArrow);
            h.Press(KeyCode.DownArrow);
            h.Press(KeyCode.DownArrow);
            h.Click("Enviar");
            Assert.Contains("> x", h.NewLines());
            // The next start reads the history back: Up gives the newest entry.
            h = Game.Loaded(Game.Dir);
            Assert.Equal("> x", h.Type("\u001b[A")[0]);
        }

        [Fact]
        public void TabTakesTheFirstSuggestion_AndArgumentsAreOffered()
        {
            var h = Game.Loaded();
            Assert.Equal("> help", h.Type("hel\t")[0]);
            Assert.Contains(Commands.Suggest("give "), s => s.Insert.StartsWith("give ") && s.Insert.Length > 5);
            Assert.Contains(Commands.Suggest("tp "), s => s.Insert.Contains("Jugador2"));
            Assert.Contains(Commands.Suggest("help "), s => s.Insert == "help god" || s.Insert.StartsWith("help god"));
            Assert.Contains(Commands.Suggest("god "), s => s.Insert.Trim() == "god on");
        }

        [Fact]
        public void Help_ListsEveryCommandOrOneUsage_AndClearEmptiesTheLog()
        {
            var h = Game.Loaded();
            var all = h.Type("help");
            Assert.True(all.Count > 40);
            Assert.Contains(h.Type("help give"), l => l.Contains("give <nombre|id> [cantidad]"));
            h.Type("clear");
            Assert.Empty(h.NewLines());
        }
    }
}
