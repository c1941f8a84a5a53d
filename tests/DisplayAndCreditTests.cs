using System;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static UncapMonsterLevel.UncapMonsterLevel;

namespace UncapMonsterLevel.Tests {
  public class DisplayAndCreditTests {
    [Fact]
    public void HudShowsLevelInConfiguredNotation() {
      var run = Host.NewRun();
      levelLimit.Value = LevelLimit.NoLimit;
      maxLevel.Value = 0.0;
      var hud = new GameObject("HUD").AddComponent<AmbientLevelDisplay>();
      // Coefficient 100 gives level 1 + 99 / 0.33 = 301, past the stub's cap of 99, with no limit
      // and no max level set.
      Host.Recalculate(run, 100f);
      hud.Update();
      Assert.Equal("Lv. 301", hud.text.text);
      // 1 + 0.33 × 12344.5 gives level 12345.5, floor 12345, which the three asserts show as
      // 12.3K, 1.23e4 and 12,345.
      Host.Recalculate(run, 1f + 0.33f * 12344.5f);
      hud.Update();
      Assert.Equal("Lv. 12.3K", hud.text.text);
      numberStyle.Value = NumberStyle.Scientific;
      hud.Update();
      Assert.Equal("Lv. 1.23e4", hud.text.text);
      numberStyle.Value = NumberStyle.Full;
      hud.Update();
      Assert.Equal("Lv. 12,345", hud.text.text);
    }

    [Fact]
    public void FormatRoundsCarriesAndSwitchesNotation() {
      Host.NewRun();
      Assert.Equal("999", LevelDisplay.Format(999.4));
      // 999.6 rounds up to 1000 and so switches to short notation; 9996 rounds to three digits as
      // 10.0K, and 1e36 falls back to scientific.
      Assert.Equal("1.00K", LevelDisplay.Format(999.6));
      Assert.Equal("10.0K", LevelDisplay.Format(9996));
      Assert.Equal("1.00e36", LevelDisplay.Format(1e36));
      numberStyle.Value = NumberStyle.Scientific;
      Assert.Equal("1.00e4", LevelDisplay.Format(9996));
      numberStyle.Value = NumberStyle.Full;
      // Full notation keeps every digit up to 999,999,999,999,999 and switches to scientific at
      // 1e15.
      Assert.Equal("999,999,999,999,999", LevelDisplay.Format(999999999999999));
      Assert.Equal("1.00e15", LevelDisplay.Format(1e15));
      digits.Value = 5;
      numberStyle.Value = NumberStyle.Short;
      Assert.Equal("12.345K", LevelDisplay.Format(12345));
    }

    [Fact]
    public void MoneyWavePaysWholeFloatAwardAndKeepsFraction() {
      Host.NewRun();
      var wave = new CombatDirector.DirectorMoneyWave { interval = 1f, multiplier = 1.5f };
      // The first call's timer of 1.5 passes the interval and adds 1 × 1.5 × 1.4 = 2.1, of which 2
      // is paid and 0.1 kept; the second leaves the timer at 0.6, so nothing is added.
      Assert.Equal(2f, wave.Update(1.5f, 1f));
      Assert.Equal(0.1f, wave.accumulatedAward, 0.001f);
      Assert.Equal(0f, wave.Update(0.1f, 1f));
      Assert.Equal(0.1f, wave.accumulatedAward, 0.001f);
      // The timer reaches 1.6 and adds 1.5 × (1 + 4e9) ≈ 6e9, outside int range, where the stub's
      // cast gives int.MinValue; the test expects the whole award as a float.
      Assert.Equal(6e9f, wave.Update(1f, 1e10f), 1e3f);
    }

    [Fact]
    public void NegativeSceneCreditIsRecomputedAndClamped() {
      var run = Host.NewRun();
      var stage = new GameObject("Stage");
      stage.AddComponent<SceneInfo>();
      stage.AddComponent<ClassicStageInfo>().sceneDirectorMonsterCredits = 300;
      var director = stage.AddComponent<SceneDirector>();
      // 300 × 1e9 = 3e11 would cast to int.MinValue in the stub; the test expects int.MaxValue
      // instead, and the plain 600 at coefficient 2.
      run.difficultyCoefficient = 1e9f;
      director.PopulateScene();
      Assert.Equal(int.MaxValue, director.monsterCredit);
      run.difficultyCoefficient = 2f;
      director.PopulateScene();
      Assert.Equal(600, director.monsterCredit);
    }

    [Fact]
    public void BossCreditPastIntRangeIsGivenInFloat() {
      var run = Host.NewRun();
      var teleporter = new GameObject("Teleporter").AddComponent<TeleporterInteraction>();
      var boss = teleporter.bossDirector = teleporter.gameObject.AddComponent<CombatDirector>();
      var companion = teleporter.companionBoss = teleporter.gameObject.AddComponent<CombatDirector>();
      companion.overrideBoss = "Companion";
      teleporter.shrineBonusStacks = 2;
      teleporter.hexBonusStacks = 1;
      float Charge(float coefficient, float credit) {
        run.compensatedDifficultyCoefficient = coefficient;
        boss.monsterCredit = credit;
        new TeleporterInteraction.ChargingState { gameObject = teleporter.gameObject }.OnEnter();
        return boss.monsterCredit;
      }
      // One base plus two shrine and one hex stacks make the factor 4, so coefficient 1e14 adds 4
      // × 600 × 1e7 = 2.4e10 to the starting 1000.
      Assert.Equal(1000f + 4f * 600f * (float) Math.Sqrt(1e14f), Charge(1e14f, 1000f), 1e5f);
      Assert.True(companion.monsterCredit >= boss.monsterCredit);
      // Coefficient 1e4 stays in int range: 1000 + 4 × 600 × 100 = 241000 exactly.
      Assert.Equal(1000f + 4f * 600f * 100f, Charge(1e4f, 1000f));
      // Only the stacked credit passes int range here.
      Assert.Equal(1000f + 4f * 600f * 1e6f, Charge(1e12f, 1000f), 1e5f);
      NetworkServer.active = false;
      // With the server inactive the test expects the stub's own cast of 2.4e10, int.MinValue,
      // added to 1000.
      Assert.Equal(1000f + int.MinValue, Charge(1e14f, 1000f));
    }

    [Fact]
    public void OverlayShowsAimedMonsterUntilItDies() {
      var run = Host.NewRun();
      var player = Host.Body("Survivor", TeamIndex.Player);
      LocalUserManager.localUser = new LocalUser { cachedBody = player };
      var monster = Host.Body("Lemurian", TeamIndex.Monster, monsterLevel: true);
      monster.transform.position = new Vector3(1f, 0f, 20f);
      var aside = Host.Body("Beetle", TeamIndex.Monster);
      aside.transform.position = new Vector3(10f, 0f, 20f);
      Host.Recalculate(run, 100f);
      monster.RecalculateStats();
      aside.RecalculateStats();
      string Draw() => Host.Output(() => {
        Host.Advance(1f);
        Host.Plugin.SendMessage("Update");
        Event.current.type = EventType.Repaint;
        Host.Plugin.SendMessage("OnGUI");
      });
      var shown = Draw();
      Assert.Contains("Monster level: 301", shown);
      Assert.Contains("Lemurian, level 301\nHealth: 9.10K / 9.10K", shown);
      Assert.Contains("Damage: 0, armor: 0, regen: 0/s\nStats per level: x1", shown);
      // Turning the player to face +x does not drop the shown monster; only its death does, after
      // which the overlay asks for aim again.
      player.transform.forward = new Vector3(1f, 0f, 0f);
      Assert.Contains("Lemurian", Draw());
      monster.healthComponent.health = 0f;
      Assert.Contains("Aim at a monster", Draw());
      // Once the run is destroyed the overlay writes nothing at all.
      UnityEngine.Object.Destroy(run);
      Assert.Equal("", Draw());
    }
  }
}
