using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace UncapMonsterLevel {
  // Keeps the directors' monster credit working when difficulty grows past what int values hold.
  internal static class DirectorCreditHooks {
    /// <summary>
    /// The money wave hook never calls the original, so this body is the whole award logic.
    /// </summary>
    public static void Init() {
      On.RoR2.CombatDirector.DirectorMoneyWave.Update += Update;
      On.RoR2.TeleporterInteraction.ChargingState.OnEnter += OnEnter;
      SceneDirector.onPrePopulateSceneServer += OnPrePopulateScene;
    }

    // Money wave update that keeps the award in float.
    static float Update(On.RoR2.CombatDirector.DirectorMoneyWave.orig_Update orig, CombatDirector.DirectorMoneyWave self, float deltaTime, float difficultyCoefficient) {
      self.timer += deltaTime;
      if (self.timer > self.interval) {
        // Player multiplier is 0.5 plus 0.5 per participant: 1 player gives 1.0, 4 players give
        // 2.5.
        var playerMultiplier = 0.5f + Run.instance.participatingPlayerCount * 0.5f;
        self.timer -= self.interval;
        self.accumulatedAward += self.interval * self.multiplier * (1f + 0.4f * difficultyCoefficient) * playerMultiplier;
      }
      // Only whole credit is paid, on every call; the fraction waits for later calls. An award of
      // 3.7 pays 3 and keeps 0.7.
      var paid = Mathf.Floor(self.accumulatedAward);
      self.accumulatedAward -= paid;
      return paid;
    }

    // A scene's monster credit that went negative is recomputed from the stage's credits times the
    // difficulty, clamped to int range.
    static void OnPrePopulateScene(SceneDirector director) {
      // Only a negative credit is recomputed.
      if (director.monsterCredit >= 0 || !Run.instance || !SceneInfo.instance) return;
      var stageInfo = SceneInfo.instance.GetComponent<ClassicStageInfo>();
      if (!stageInfo) return;
      // Multiplied in double so the product cannot wrap before the clamp.
      double credit = (double) stageInfo.sceneDirectorMonsterCredits * Run.instance.difficultyCoefficient;
      // Clamped first because an out-of-range double cast to int has no defined result.
      director.monsterCredit = (int) Math.Min(credit, int.MaxValue);
    }

    const double BOSS_CREDIT = 600.0;

    // When the scaled boss credit would exceed int range, the boss director gets it in float,
    // multiplied by the shrine and hex bonus stacks, on top of what it already had.
    static void OnEnter(On.RoR2.TeleporterInteraction.ChargingState.orig_OnEnter orig, TeleporterInteraction.ChargingState self) {
      var teleporter = self.GetComponent<TeleporterInteraction>();
      var bossDirector = teleporter ? teleporter.bossDirector : null;
      // Read before orig runs so it can be added back below.
      var creditBefore = bossDirector ? bossDirector.monsterCredit : 0.0f;
      orig(self);
      if (!bossDirector || !Run.instance || !NetworkServer.active) return;
      // 600 × √coefficient times the stacks passes int.MaxValue once the coefficient exceeds about
      // 1.28e13, or 3.2e12 with one stack.
      double top = BOSS_CREDIT * Math.Sqrt(Run.instance.compensatedDifficultyCoefficient);
      if (top * (1 + teleporter.shrineBonusStacks + teleporter.hexBonusStacks) <= int.MaxValue) return;
      // Each stack adds one multiple: 2 shrine stacks and 1 hex stack multiply by 4.
      var scaled = Math.Max(bossDirector.overrideCost, top) * (1 + teleporter.shrineBonusStacks + teleporter.hexBonusStacks);
      bossDirector.monsterCredit = (float) (creditBefore + scaled);
      // The companion boss director gets at least as much.
      var companion = teleporter.companionBoss;
      if (companion && companion.HasOverrideBoss()) {
        companion.monsterCredit = Mathf.Max(companion.overrideCost, bossDirector.monsterCredit);
      }
    }
  }
}
