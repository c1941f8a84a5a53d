/*
 * Loads the plug-in once for the whole test assembly and gives the tests a controllable clock, a
 * fresh run and a way to read console output. The static constructor writes the settings file,
 * adds the plug-in component, and records each static setting entry's Value. NewRun restores those
 * recorded values, so a setting changed by one test doesn't carry into the next. Tests then drive
 * the clock with Advance, set difficulty with Recalculate, and count tagged console lines with
 * Output and Count.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UncapMonsterLevel.Tests {
  // Does the loader's part once for all tests, since the plug-in's hooks are static, and gives each
  // test a new run with the settings as the file gave them.
  static class Host {
    public static readonly GameObject Plugin = new("Plugin");
    /// <summary>
    /// Each static, non-const field of the plug-in paired with the Value it held right after the
    /// component was added.
    /// </summary>
    static readonly (FieldInfo field, object value)[] loaded;

    static Host() {
      Directory.CreateDirectory("BepInEx/config");
      // Written before AddComponent, so the component reads GameLimit and a max level of 500
      // rather than defaults; StartTests checks these values.
      File.WriteAllText($"BepInEx/config/{UncapMonsterLevel.PluginGUID}.cfg", "[Level]\nLevel limit = GameLimit\nMax level = 500\n");
      Plugin.AddComponent<UncapMonsterLevel>();
      // IsLiteral filters out const fields such as PluginGUID, leaving the setting entries whose
      // Value is read through reflection.
      loaded = typeof(UncapMonsterLevel).GetFields().Where(field => field.IsStatic && !field.IsLiteral).Select(field => (field, Value(field).GetValue(field.GetValue(null)))).ToArray();
    }

    static PropertyInfo Value(FieldInfo field) => field.FieldType.GetProperty("Value");

    public static Run NewRun() {
      foreach (var (field, value) in loaded) Value(field).SetValue(field.GetValue(null), value);
      // Removes bodies left by earlier tests; the loop runs over a ToList copy of instancesList.
      foreach (var body in CharacterBody.instancesList.ToList()) UnityEngine.Object.Destroy(body.gameObject);
      NetworkServer.active = true;
      // Moves the clock 10 seconds past whatever the last test left, beyond the 2-second steps
      // tests use to clear level-up cooldowns.
      Advance(10f);
      var run = new GameObject("Run").AddComponent<Run>();
      run.participatingPlayerCount = 1;
      run.Start();
      return run;
    }

    public static void Advance(float seconds) {
      Time.time += seconds;
      Time.unscaledTime += seconds;
      Time.unscaledDeltaTime = seconds;
    }

    public static void Recalculate(Run run, float coefficient) {
      // Sets both coefficients to the same value so the recalculation works from exactly the
      // number given.
      run.difficultyCoefficient = run.compensatedDifficultyCoefficient = coefficient;
      run.RecalculateDifficultyCoefficentInternal();
    }

    public static CharacterBody Body(string name, TeamIndex team, bool monsterLevel = false) {
      var body = new GameObject(name).AddComponent<CharacterBody>();
      body.teamComponent.teamIndex = team;
      if (monsterLevel) body.bodyFlags = CharacterBody.BodyFlags.AffectedByDifficultyScaling;
      body.baseMaxHealth = 100f;
      body.levelMaxHealth = 30f;
      return body;
    }

    // What the stand-in host writes while the action runs: sounds, effects, warbanners, boxes.
    public static string Output(Action action) {
      var before = Console.Out;
      var writer = new StringWriter();
      Console.SetOut(writer);
      try {
        action();
      } finally {
        Console.SetOut(before);
      }
      return writer.ToString();
    }

    /// <summary>
    /// Counts occurrences of the tag: "a[sound]b[sound]" splits into three pieces, so the count is
    /// 2.
    /// </summary>
    public static int Count(Action action, string tag) => Output(action).Split(tag).Length - 1;
  }
}
