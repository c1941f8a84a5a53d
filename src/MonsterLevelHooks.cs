using System;
using RoR2;
using UnityEngine;
using static RoR2.Run;

namespace UncapMonsterLevel {
  // Removes the ambient level cap for monsters. Past the vanilla cap the level grows at the
  // configured speed, up to the configured limit.
  internal static class MonsterLevelHooks {
    public const int VANILLA_MAX_LEVEL = 99;
    // The highest level the game's int fields can hold.
    public const int MAX_LEVEL = int.MaxValue;
    // Upper bound when no game limit applies.
    public const double MAX_REAL_LEVEL = 1e27;

    /// <summary>
    /// The limit setting picks 99, int.MaxValue or 1e27. A positive maxLevel lowers that further; 0
    /// or less adds no cap. GameLimit with maxLevel 500 gives 500.
    /// </summary>
    public static double MaxLevel {
      get {
        var gameMax = UncapMonsterLevel.levelLimit.Value switch {
          LevelLimit.Vanilla => VANILLA_MAX_LEVEL,
          LevelLimit.GameLimit => MAX_LEVEL,
          _ => MAX_REAL_LEVEL,
        };
        var cap = UncapMonsterLevel.maxLevel.Value;
        return cap <= 0 ? gameMax : Math.Min(gameMax, cap);
      }
    }

    const double DIFFICULTY_PER_LEVEL = 0.33;
    // Re-announce every 1% growth past the game's int limit.
    const double REFRESH_STEP = 0.01;
    const double PERCENT = 100.0;

    // The monster level as computed here, before it is narrowed to the game's float field.
    public static double Level { get; private set; } = 1.0;

    static int capBefore;
    static bool capMoved;
    static double refreshedAt;
    static float lastLevelUpSound = float.NegativeInfinity;

    public static void Init() {
      Run.onRunStartGlobal += OnRunStart;
      On.RoR2.Run.RecalculateDifficultyCoefficentInternal += RecalculateDifficultyCoefficentInternal;
      On.RoR2.LevelUpEffectManager.OnRunAmbientLevelUp += OnRunAmbientLevelUp;
      On.EntityStates.Drone.DroneJunk.Surprise.OnEnter += OnEnter;
      On.EntityStates.LynxArcher.Substitution.OnEnter += OnEnter;
    }

    static void OnRunStart(Run run) {
      Level = 1.0;
      refreshedAt = 0.0;
    }

    static void RecalculateDifficultyCoefficentInternal(On.RoR2.Run.orig_RecalculateDifficultyCoefficentInternal orig, Run self) {
      var max = MaxLevel;
      // Only a maximum of exactly 99 keeps vanilla behavior. A lower cap goes through the path
      // below and is clamped there.
      if (max == VANILLA_MAX_LEVEL) {
        RestoreCap();
        orig(self);
        Level = self.ambientLevel;
        return;
      }
      // Remember the game's cap before raising it, to restore it when the limit goes back to vanilla.
      if (!capMoved) {
        capBefore = ambientLevelCap;
        capMoved = true;
      }
      // Saved before the floor is zeroed for orig. A saved floor of 0 announces nothing below.
      var floorBefore = self.ambientLevelFloor;
      ambientLevelCap = MAX_LEVEL;
      self.ambientLevelFloor = 0;
      orig(self);
      double level = self.ambientLevel;
      // Past the int limit, the level follows the difficulty coefficient instead.
      if (level >= MAX_LEVEL) level = Math.Max(level, self.difficultyCoefficient / DIFFICULTY_PER_LEVEL);
      // Past the vanilla cap the level grows at the configured speed.
      level = Math.Min(SlowDown(level), max);
      Level = level;
      // The game field is float; Level keeps the double.
      self.ambientLevel = (float) level;
      var cap = Math.Min(max, MAX_LEVEL);
      // Clamped to the cap so the int cast stays in range.
      self.ambientLevelFloor = level >= cap ? (int) cap : (int) Math.Floor(level);
      // Announce a level up when the floor rises, and every 1% of growth past the int limit.
      var refreshDue = level > MAX_LEVEL && level >= refreshedAt * (1.0 + REFRESH_STEP);
      if (floorBefore != 0 && (self.ambientLevelFloor > floorBefore || refreshDue)) {
        refreshedAt = level;
        self.OnAmbientLevelUp();
      }
    }

    // The level up to 99 as it is, past that scaled by the configured speed percentage.
    static double SlowDown(double level) {
      if (level <= VANILLA_MAX_LEVEL) return level;
      // At 50% speed, level 199 becomes 99 + 100 × 0.5 = 149.
      return VANILLA_MAX_LEVEL + (level - VANILLA_MAX_LEVEL) * (UncapMonsterLevel.levelSpeed.Value / PERCENT);
    }

    static void RestoreCap() {
      if (!capMoved) return;
      ambientLevelCap = capBefore;
      capMoved = false;
    }

    // The ambient level-up effect plays only when enabled and at most once per configured interval.
    static void OnRunAmbientLevelUp(On.RoR2.LevelUpEffectManager.orig_OnRunAmbientLevelUp orig, Run run) {
      // Turned off, the effect never runs, not even through orig.
      if (!UncapMonsterLevel.levelUpSound.Value) return;
      var interval = UncapMonsterLevel.levelUpSoundInterval.Value;
      if (interval > 0 && Time.unscaledTime - lastLevelUpSound < interval) return;
      lastLevelUpSound = Time.unscaledTime;
      orig(run);
    }

    // Both states run with the ambient level limited to int range, then get it back.
    static void OnEnter(
      On.EntityStates.Drone.DroneJunk.Surprise.orig_OnEnter orig,
      EntityStates.Drone.DroneJunk.Surprise self
    ) {
      // finally restores the level even when orig throws.
      var real = LimitLevel();
      try {
        orig(self);
      } finally {
        RestoreLevel(real);
      }
    }

    static void OnEnter(
      On.EntityStates.LynxArcher.Substitution.orig_OnEnter orig,
      EntityStates.LynxArcher.Substitution self
    ) {
      var real = LimitLevel();
      try {
        orig(self);
      } finally {
        RestoreLevel(real);
      }
    }

    static float LimitLevel() {
      var instance = Run.instance;
      if (!instance) return 0f;
      var real = instance.ambientLevel;
      // int.MaxValue as float is 2147483648.
      instance.ambientLevel = Mathf.Min(real, int.MaxValue);
      return real;
    }

    static void RestoreLevel(float level) {
      if (Run.instance) Run.instance.ambientLevel = level;
    }
  }
}
