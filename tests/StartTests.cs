/*
 * Checks what plug-in loading leaves behind: settings read from the file Host wrote, Warbanners
 * past limit = False added to that file, and the overlay component attached. It also checks the
 * max level of 500 applies: coefficient 1000, about level 3030, ends at 500.
 */
using System.IO;
using RoR2;
using Xunit;

namespace UncapMonsterLevel.Tests {
  public class StartTests {
    [Fact]
    public void LoaderStartReadsSettingsFileAndJoinsHooks() {
      var run = Host.NewRun();
      Assert.Equal(LevelLimit.GameLimit, UncapMonsterLevel.levelLimit.Value);
      Assert.Equal(500.0, UncapMonsterLevel.maxLevel.Value);
      Assert.Contains("Warbanners past limit = False", File.ReadAllText($"BepInEx/config/{UncapMonsterLevel.PluginGUID}.cfg"));
      Assert.NotNull(Host.Plugin.GetComponent<MonsterStatsOverlay>());
      Host.Recalculate(run, 1000f);
      Assert.Equal(500, run.ambientLevelFloor);
      Assert.Equal(500.0, MonsterLevelHooks.Level);
    }
  }
}
