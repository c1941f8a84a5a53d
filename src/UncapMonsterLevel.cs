/*
 * Builds the plug-in's entry component. When the loader creates it, Awake first hands the logger
 * to Log, then binds eleven settings to the config file, then calls Init on six hook classes in a
 * fixed order and adds the stats overlay to the same object. The settings are public static
 * entries, so the hook classes and the tests reach them without a reference to the plug-in. The
 * component has to exist before any hooked game method runs, which is why the example and tests
 * create it first.
 */
using BepInEx;
using BepInEx.Configuration;

namespace UncapMonsterLevel {
  // The plug-in that the loader creates: it binds the settings, joins every hook and adds the overlay.
  [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
  public class UncapMonsterLevel : BaseUnityPlugin {
    /// <summary>
    /// The GUID equals the name, so the config file is BepInEx/config/UncapMonsterLevel.cfg, the
    /// path the example prints.
    /// </summary>
    public const string PluginGUID = PluginName;
    public const string PluginName = "UncapMonsterLevel";
    public const string PluginVersion = "1.0.0";

    /// <summary>
    /// Set once in Awake and shared by every hook class; the tests change their Value directly
    /// between calls.
    /// </summary>
    public static ConfigEntry<LevelLimit> levelLimit;
    public static ConfigEntry<double> maxLevel;
    public static ConfigEntry<float> levelSpeed;
    public static ConfigEntry<NumberStyle> numberStyle;
    public static ConfigEntry<int> digits;
    public static ConfigEntry<bool> levelUpSound;
    public static ConfigEntry<float> levelUpSoundInterval;
    public static ConfigEntry<bool> levelUpEffect;
    public static ConfigEntry<bool> allyLevelUpEffects;
    public static ConfigEntry<float> levelUpEffectInterval;
    public static ConfigEntry<bool> warbannersPastLimit;

    /// <summary>
    /// Logging is set up and every setting is bound before any hook class's Init runs, so the
    /// static entries are already filled when the hooks are joined.
    /// </summary>
    public void Awake() {
      Log.Init(Logger);
      levelLimit = Config.Bind("Level", "Level limit", LevelLimit.NoLimit, "Vanilla keeps 99, GameLimit stops at 2147483647, NoLimit at 1e27.");
      maxLevel = Config.Bind("Level", "Max level", 0.0, "A positive value caps the level lower; 0 or less adds no cap.");
      levelSpeed = Config.Bind("Level", "Level speed", 100f, "Speed of level growth past 99, in percent.");
      numberStyle = Config.Bind("Display", "Number style", NumberStyle.Short, "How levels from 1000 up are shown: Full, Scientific or Short.");
      digits = Config.Bind("Display", "Digits", 3, "Significant digits of scientific and short notation.");
      levelUpSound = Config.Bind("Effects", "Level up sound", true, "Play the ambient level-up sound.");
      levelUpSoundInterval = Config.Bind("Effects", "Level up sound interval", 1f, "Seconds between level-up sounds; 0 or less sets no limit.");
      levelUpEffect = Config.Bind("Effects", "Level up effect", true, "Show the character level-up effect.");
      allyLevelUpEffects = Config.Bind("Effects", "Ally level up effects", false, "Also show it on allies that use the monster level.");
      levelUpEffectInterval = Config.Bind("Effects", "Level up effect interval", 1f, "Seconds between level-up effects on one body; 0 or less sets no limit.");
      warbannersPastLimit = Config.Bind("Effects", "Warbanners past limit", false, "Place warbanners from monster level ups past 99.");
      MonsterLevelHooks.Init();
      MonsterStatHooks.Init();
      LevelDisplay.Init();
      LevelUpEffectHooks.Init();
      LevelUpLimitHooks.Init();
      DirectorCreditHooks.Init();
      gameObject.AddComponent<MonsterStatsOverlay>();
    }
  }

  /// <summary>
  /// By the setting's description, Vanilla keeps level 99, GameLimit stops at 2147483647 and
  /// NoLimit at 1e27.
  /// </summary>
  public enum LevelLimit { Vanilla, GameLimit, NoLimit }

  /// <summary>
  /// For level 12345 the tests expect "12,345" in Full, "1.23e4" in Scientific and "12.3K" in Short
  /// with three digits.
  /// </summary>
  public enum NumberStyle { Full, Scientific, Short }
}
