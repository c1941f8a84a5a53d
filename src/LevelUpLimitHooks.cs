using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace UncapMonsterLevel {
  // Past level 99, level changes of bodies that use the monster level are handled at most once a
  // second, and warbanners from their level ups can be turned off.
  internal static class LevelUpLimitHooks {
    /// <summary>
    /// Dropped with the body and cleared on run start.
    /// </summary>
    static readonly Dictionary<CharacterBody, float> lastLevelUp = new();
    const float MIN_INTERVAL = 1f;

    public static void Init() {
      On.RoR2.CharacterBody.OnCalculatedLevelChanged += OnCalculatedLevelChanged;
      On.RoR2.Items.WardOnLevelManager.OnCharacterLevelUp += PlaceWarbanner;
      CharacterBody.onBodyDestroyGlobal += body => lastLevelUp.Remove(body);
      Run.onRunStartGlobal += _ => lastLevelUp.Clear();
    }

    static void OnCalculatedLevelChanged(On.RoR2.CharacterBody.orig_OnCalculatedLevelChanged orig, CharacterBody self, float oldLevel, float newLevel) {
      // At level 99 and below, every change is handled.
      if (newLevel > MonsterLevelHooks.VANILLA_MAX_LEVEL && MonsterStatHooks.UsesMonsterLevel(self)) {
        // A skipped change never reaches orig. The next change after the interval passes only its
        // own old and new levels.
        if (lastLevelUp.TryGetValue(self, out var at) && Time.time - at < MIN_INTERVAL) return;
        lastLevelUp[self] = Time.time;
      }
      orig(self, oldLevel, newLevel);
    }

    // Warbanners from monster level ups past 99 are placed only when enabled.
    static void PlaceWarbanner(On.RoR2.Items.WardOnLevelManager.orig_OnCharacterLevelUp orig, CharacterBody characterBody) {
      // This checks the body's current level, not the level it just rose to.
      if (!UncapMonsterLevel.warbannersPastLimit.Value && characterBody && characterBody.level > MonsterLevelHooks.VANILLA_MAX_LEVEL && MonsterStatHooks.UsesMonsterLevel(characterBody)) return;
      orig(characterBody);
    }
  }
}
