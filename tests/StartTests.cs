/*
 * Boots the plugin the way the mod loader does, then checks that the config file holds the default
 * keys and sections, that the log reports a nonzero patch count with no skipped patches, and that
 * the console object is hidden, never saved and carries the SemibotDriver.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ConsolaCW.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadedAsTheModLoaderDoes_BindsSettingsPatchesAllAndLeavesItsObject()
        {
            Game.New();
            string cfg = File.ReadAllText(Game.ConfigFile(Plugin.GUID + ".cfg"));
            Assert.Equal(KeyCode.F2, Plugin.ToggleKey.Value);
            Assert.True(Plugin.HostOnly.Value);
            foreach (string key in new[] { "ToggleKey = F2", "HostOnlySpawns = true", "[Tienda]", "ObjetosPorPagina", "[Semibot]", "TumbleKey = Q" })
                Assert.Contains(key, cfg);
            // The pattern needs a nonzero digit right after the label, and "omitid" matches any
            // log line about patches left out.
            Assert.Matches("Parches aplicados: [1-9]", Game.Log);
            Assert.DoesNotContain("omitid", Game.Log);
            GameObject go = ConsoleUI.Instance.gameObject;
            Assert.Equal(HideFlags.HideAndDontSave, go.hideFlags);
            Assert.NotNull(go.GetComponent<SemibotDriver>());
        }
    }
}
