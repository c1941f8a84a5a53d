/*
 * Checks the monster-level hooks under each setting: levels past the int range, speed and caps,
 * throttling of the level-up sound and effect, stat scaling, and states that need an int-sized
 * level. Most tests start from NoLimitRun, which lifts both the level limit and the max level.
 * Host.Output and Host.Count observe sounds, effects and warbanners through tagged console lines.
 */
using EntityStates.Drone.DroneJunk;
using EntityStates.LynxArcher;
using RoR2;
using Xunit;
using static UncapMonsterLevel.UncapMonsterLevel;

namespace UncapMonsterLevel.Tests {
  public class MonsterLevelTests {
    /// <summary>
    /// Overrides the file's GameLimit and 500 so the level follows difficulty freely; a maxLevel of
    /// 0 applies no cap.
    /// </summary>
    static Run NoLimitRun() {
      var run = Host.NewRun();
      levelLimit.Value = LevelLimit.NoLimit;
      maxLevel.Value = 0.0;
      return run;
    }

    [Fact]
    public void LevelPastIntLimitFollowsDifficulty() {
      var run = NoLimitRun();
      Host.Recalculate(run, 1e10f);
      // Level is coefficient / 0.33, about 3.03e10 here. ambientLevel holds it as a float, while
      // ambientLevelFloor stops at int.MaxValue.
      Assert.Equal(1e10f / 0.33, MonsterLevelHooks.Level, 1.0);
      Assert.Equal((float) MonsterLevelHooks.Level, run.ambientLevel);
      Assert.Equal(int.MaxValue, run.ambientLevelFloor);
    }

    [Fact]
    public void LevelFollowsSpeedMaxLevelAndLimit() {
      var run = NoLimitRun();
      // 1 + 0.33 × 198 = 66.34, the coefficient for level 199 at full speed. Halving the speed
      // gives 149.
      var level199 = 1f + 0.33f * 198f;
      levelSpeed.Value = 50f;
      Host.Recalculate(run, level199);
      Assert.Equal(149.0, MonsterLevelHooks.Level, 0.01);
      levelSpeed.Value = 100f;
      maxLevel.Value = 120.0;
      Host.Recalculate(run, level199);
      Assert.Equal(120.0, MonsterLevelHooks.Level);
      maxLevel.Value = 0.0;
      levelLimit.Value = LevelLimit.GameLimit;
      // GameLimit caps the level and Run.ambientLevelCap at int.MaxValue; Vanilla caps both at 99.
      Host.Recalculate(run, 1e10f);
      Assert.Equal(int.MaxValue, MonsterLevelHooks.Level);
      Assert.Equal(int.MaxValue, Run.ambientLevelCap);
      levelLimit.Value = LevelLimit.Vanilla;
      Host.Recalculate(run, 1e10f);
      Assert.Equal(99.0, MonsterLevelHooks.Level);
      Assert.Equal(99, Run.ambientLevelCap);
    }

    [Fact]
    public void AmbientLevelUpSoundIsToggledAndLimited() {
      var run = NoLimitRun();
      Host.Recalculate(run, 100f);
      // The first rise plays one sound. A rise right after it plays none because the interval
      // hasn't passed. After 2 seconds, no sound plays only because the setting is off.
      Assert.Equal(1, Host.Count(() => Host.Recalculate(run, 200f), "[sound]"));
      Assert.Equal(0, Host.Count(() => Host.Recalculate(run, 300f), "[sound]"));
      Host.Advance(2f);
      levelUpSound.Value = false;
      Assert.Equal(0, Host.Count(() => Host.Recalculate(run, 400f), "[sound]"));
    }

    [Fact]
    public void PastIntLimitEachPercentIsAnnounced() {
      var run = NoLimitRun();
      // With the interval at 0, only the size of the rise matters. Level scales with the
      // coefficient, so 1e10 to 1.005e10 is a 0.5% rise and stays silent, while 1.02e10 is a 2%
      // rise and plays once.
      levelUpSoundInterval.Value = 0f;
      Host.Recalculate(run, 100f);
      Host.Recalculate(run, 1e10f);
      Assert.Equal(0, Host.Count(() => Host.Recalculate(run, 1.005e10f), "[sound]"));
      Assert.Equal(1, Host.Count(() => Host.Recalculate(run, 1.02e10f), "[sound]"));
    }

    [Fact]
    public void StatesRunWithLevelInIntRange() {
      var run = NoLimitRun();
      run.ambientLevel = 1e20f;
      var surprise = new Surprise();
      surprise.OnEnter();
      var substitution = new Substitution();
      substitution.OnEnter();
      // Both states read 2147483648f, int.MaxValue rounded to float. The run's own ambientLevel is
      // still 1e20 afterwards.
      Assert.Equal(2147483648f, surprise.ambientLevel);
      Assert.Equal(2147483648f, substitution.ambientLevel);
      Assert.Equal(1e20f, run.ambientLevel);
    }

    [Fact]
    public void MonsterStatsScalePastIntLimitAndAreRestored() {
      var run = NoLimitRun();
      var monster = Host.Body("Lemurian", TeamIndex.Monster, monsterLevel: true);
      var player = Host.Body("Survivor", TeamIndex.Player);
      // This gives a level near 2^32, about twice int.MaxValue. The monster's per-level health
      // doubles from 30 to 60, so 100 + 60 × 2147483647 matches 100 + 30 × 4294967295 within the
      // 1e6 tolerance. The unflagged player keeps 30, and the monster returns to 30 once the level
      // drops.
      Host.Recalculate(run, 4294967296f * 0.33f);
      monster.RecalculateStats();
      player.RecalculateStats();
      Assert.Equal(60f, monster.levelMaxHealth, 0.01f);
      Assert.Equal(100f + 60f * 2147483647f, monster.maxHealth, 1e6f);
      Assert.Equal(30f, player.levelMaxHealth);
      Host.Recalculate(run, 100f);
      monster.RecalculateStats();
      Assert.Equal(30f, monster.levelMaxHealth);
    }

    [Fact]
    public void LevelUpEffectIsToggledSkipsAlliesAndIsLimited() {
      var run = NoLimitRun();
      var monster = Host.Body("Lemurian", TeamIndex.Monster);
      var ally = Host.Body("Drone", TeamIndex.Player);
      ally.inventory.GiveItem(RoR2Content.Items.UseAmbientLevel);
      Host.Recalculate(run, 10f);
      // An ally with UseAmbientLevel shows no level-up effect. The monster's second change within
      // 2 seconds shows none either.
      var shown = Host.Output(() => { monster.RecalculateStats(); ally.RecalculateStats(); });
      Assert.Contains("[effect] Lemurian", shown);
      Assert.DoesNotContain("[effect] Drone", shown);
      Host.Recalculate(run, 20f);
      Assert.Equal(0, Host.Count(monster.RecalculateStats, "[effect]"));
      Host.Advance(2f);
      levelUpEffect.Value = false;
      Host.Recalculate(run, 30f);
      Assert.Equal(0, Host.Count(monster.RecalculateStats, "[effect]"));
    }

    [Fact]
    public void LevelChangesPastLimitOncePerSecondAndWarbanners() {
      var run = NoLimitRun();
      levelUpEffectInterval.Value = 0f;
      var monster = Host.Body("Lemurian", TeamIndex.Monster, monsterLevel: true);
      monster.inventory.GiveItem(RoR2Content.Items.WardOnLevel);
      var player = Host.Body("Survivor", TeamIndex.Player);
      // Levels near 151 and 182 are past 99. Two changes within one second show a single effect
      // and no warbanner, even though the monster holds WardOnLevel.
      var changes = Host.Output(() => {
        Host.Recalculate(run, 50f);
        monster.RecalculateStats();
        Host.Recalculate(run, 60f);
        monster.RecalculateStats();
      });
      Assert.Equal(1, changes.Split("[effect] Lemurian").Length - 1);
      Assert.DoesNotContain("[warbanner]", changes);
      // Direct level changes on the player show two effects, so the once-per-second rule doesn't
      // suppress them.
      Assert.Equal(2, Host.Count(() => { player.OnCalculatedLevelChanged(100f, 101f); player.OnCalculatedLevelChanged(101f, 102f); }, "[effect]"));
      Host.Advance(2f);
      warbannersPastLimit.Value = true;
      Host.Recalculate(run, 70f);
      Assert.Equal(1, Host.Count(monster.RecalculateStats, "[warbanner]"));
    }
  }
}
