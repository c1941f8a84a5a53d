using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace UncapMonsterLevel {
  // Limits the character level-up effect: it can be turned off, skipped for allies that use the
  // ambient level, and shown at most once per interval per body.
  internal static class LevelUpEffectHooks {
    /// <summary>
    /// Entries are removed when a body is destroyed and cleared on run start, so the map keeps only
    /// live bodies.
    /// </summary>
    static readonly Dictionary<CharacterBody, float> lastShown = new();

    public static void Init() {
      On.RoR2.LevelUpEffectManager.OnCharacterLevelUp += OnCharacterLevelUp;
      CharacterBody.onBodyDestroyGlobal += body => lastShown.Remove(body);
      Run.onRunStartGlobal += _ => lastShown.Clear();
    }

    static void OnCharacterLevelUp(On.RoR2.LevelUpEffectManager.orig_OnCharacterLevelUp orig, CharacterBody characterBody) {
      if (!UncapMonsterLevel.levelUpEffect.Value) return;
      // Allies are skipped only when they use the monster level.
      if (!UncapMonsterLevel.allyLevelUpEffects.Value && characterBody && characterBody.teamComponent && characterBody.teamComponent.teamIndex == TeamIndex.Player && MonsterStatHooks.UsesMonsterLevel(characterBody)) return;
      var interval = UncapMonsterLevel.levelUpEffectInterval.Value;
      // An interval of 0 or less turns throttling off.
      if (interval > 0 && characterBody) {
        // Unscaled time keeps the interval in real seconds whatever the time scale.
        if (lastShown.TryGetValue(characterBody, out var at) && Time.unscaledTime - at < interval) return;
        lastShown[characterBody] = Time.unscaledTime;
      }
      orig(characterBody);
    }
  }
}
