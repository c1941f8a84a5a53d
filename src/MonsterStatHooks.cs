/*
 * Before each stat recalculation of a body, its per-level growth fields are set to a snapshot
 * times a factor. The snapshot is taken from the body's fields the first time the factor differs
 * from 1, so later calls scale from it instead of compounding. When the factor is back to 1, the
 * snapshot is written back unscaled and dropped; entries also go when a body is destroyed or a run
 * starts.
 */
using System.Collections.Generic;
using RoR2;

namespace UncapMonsterLevel {
  // Past the game's int level limit, the per-level stat growth of bodies that use the monster
  // level is scaled by how far the level has gone; the original values are kept to restore them.
  internal static class MonsterStatHooks {
    static readonly Dictionary<CharacterBody, LevelStats> originals = new();

    public static void Init() {
      On.RoR2.CharacterBody.RecalculateStats += RecalculateStats;
      CharacterBody.onBodyDestroyGlobal += body => originals.Remove(body);
      Run.onRunStartGlobal += _ => originals.Clear();
    }

    static void RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self) {
      var level = MonsterLevelHooks.Level;
      // Only past the limit, or while some bodies still hold scaled stats to restore.
      if (level > MonsterLevelHooks.MAX_LEVEL || originals.Count > 0) SetLevelStats(self, level);
      orig(self);
    }

    static void SetLevelStats(CharacterBody body, double level) {
      var hadOriginal = originals.TryGetValue(body, out var stats);
      var factor = GetFactor(body, level);
      if (factor == 1.0f) {
        if (hadOriginal) {
          stats.Apply(body, 1.0f);
          originals.Remove(body);
        }
        return;
      }
      if (!hadOriginal) {
        stats = new LevelStats(body);
        originals[body] = stats;
      }
      // Applying from the snapshot, not from the current fields, keeps repeated calls at one level
      // from multiplying again.
      stats.Apply(body, factor);
    }

    public static float GetFactor(CharacterBody body, double level) {
      if (level <= MonsterLevelHooks.MAX_LEVEL || !UsesMonsterLevel(body)) return 1.0f;
      // At twice int.MaxValue the factor is (2·2147483647 − 1) / 2147483647, about 2, so per-level
      // growth doubles; just past the limit it is about 1.
      return (float) ((level - 1) / MonsterLevelHooks.MAX_LEVEL);
    }

    public static bool UsesMonsterLevel(CharacterBody body) {
      // Difficulty-scaled bodies, and any body holding the UseAmbientLevel item, count as
      // following the monster level; all others get factor 1.
      if ((body.bodyFlags & CharacterBody.BodyFlags.AffectedByDifficultyScaling) != 0) return true;
      return body.inventory && body.inventory.GetItemCountEffective(RoR2Content.Items.UseAmbientLevel) > 0;
    }

    readonly struct LevelStats {
      readonly float maxHealth, regen, maxShield, moveSpeed, jumpPower;
      readonly float damage, attackSpeed, crit, armor;

      public LevelStats(CharacterBody body) {
        maxHealth = body.levelMaxHealth;
        regen = body.levelRegen;
        maxShield = body.levelMaxShield;
        moveSpeed = body.levelMoveSpeed;
        jumpPower = body.levelJumpPower;
        damage = body.levelDamage;
        attackSpeed = body.levelAttackSpeed;
        crit = body.levelCrit;
        armor = body.levelArmor;
      }

      public void Apply(CharacterBody body, float factor) {
        body.levelMaxHealth = maxHealth * factor;
        body.levelRegen = regen * factor;
        body.levelMaxShield = maxShield * factor;
        body.levelMoveSpeed = moveSpeed * factor;
        body.levelJumpPower = jumpPower * factor;
        body.levelDamage = damage * factor;
        body.levelAttackSpeed = attackSpeed * factor;
        body.levelCrit = crit * factor;
        body.levelArmor = armor * factor;
      }
    }
  }
}
