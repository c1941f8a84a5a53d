// A plain stand-in of the game's types that the plug-in uses, not the real game: each hooked method
// does the game's work at that moment in a plain body, and what a player would see or hear (a sound,
// an effect, a warbanner) is written to standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2 {
  internal static class GameMath {
    // The game's x86 runtime turns a value outside int range (or NaN) into int.MinValue.
    internal static int ToInt(double value) => value >= int.MinValue && value < 2147483648.0 ? (int) value : int.MinValue;
  }

  public class Run : Component {
    public static Run instance;
    public static int ambientLevelCap = 99;
    public static event Action<Run> onRunStartGlobal;
    public int participatingPlayerCount;
    public float difficultyCoefficient = 1f, compensatedDifficultyCoefficient = 1f, ambientLevel = 1f;
    public int ambientLevelFloor;

    void Awake() => instance = this;

    public void Start() => onRunStartGlobal?.Invoke(this);

    /// <summary>
    /// Unlike the game, which derives difficultyCoefficient from the run's time, player count and
    /// difficulty inside this method, the stub takes both coefficients as the caller set them and
    /// only derives the level.
    /// </summary>
    public void RecalculateDifficultyCoefficentInternal() => On.RoR2.Run.Call(this, run => {
      run.ambientLevel = Mathf.Min(1f + (run.difficultyCoefficient - 1f) / 0.33f, ambientLevelCap);
      var floorBefore = run.ambientLevelFloor;
      run.ambientLevelFloor = GameMath.ToInt(run.ambientLevel);
      if (floorBefore != 0 && run.ambientLevelFloor > floorBefore) run.OnAmbientLevelUp();
    });

    public void OnAmbientLevelUp() => LevelUpEffectManager.OnRunAmbientLevelUp(this);
  }

  public static class LevelUpEffectManager {
    public static void OnRunAmbientLevelUp(Run run) => On.RoR2.LevelUpEffectManager.Call(run, r => Console.WriteLine($"[sound] monster level up to {r.ambientLevelFloor}"));
    public static void OnCharacterLevelUp(CharacterBody body) => On.RoR2.LevelUpEffectManager.Call(body, b => Console.WriteLine($"[effect] {b.gameObject.name} levels up to {b.level}"));
  }

  public enum TeamIndex { Neutral, Player, Monster }

  public struct TeamMask {
    public int mask;
    public bool HasTeam(TeamIndex team) => (mask & (1 << (int) team)) != 0;
    public static TeamMask GetEnemyTeams(TeamIndex team) => new() { mask = ~(1 << (int) team) };
  }

  public class TeamComponent : Component {
    public TeamIndex teamIndex;
  }

  public class ItemDef : UnityEngine.Object { }

  public static class RoR2Content {
    public static class Items {
      public static readonly ItemDef UseAmbientLevel = new() { name = "UseAmbientLevel" };
      public static readonly ItemDef WardOnLevel = new() { name = "WardOnLevel" };
    }
  }

  public class Inventory : Component {
    readonly Dictionary<ItemDef, int> items = new();
    public int GetItemCountEffective(ItemDef itemDef) => items.TryGetValue(itemDef, out var count) ? count : 0;
    public void GiveItem(ItemDef itemDef, int count = 1) => items[itemDef] = GetItemCountEffective(itemDef) + count;
  }

  public class HealthComponent : Component {
    public CharacterBody body;
    public float health, shield;
    public bool alive => health > 0f;
  }

  public class HurtBox : Component {
    public HealthComponent healthComponent;
  }

  public class InputBankTest : Component {
    public Vector3 aimDirection = new(0f, 0f, 1f);
    public Ray GetAimRay() => new(transform.position, aimDirection);
  }

  public class CharacterBody : Component {
    [Flags] public enum BodyFlags { None = 0, AffectedByDifficultyScaling = 1 }

    public static readonly List<CharacterBody> instancesList = new();
    public static event Action<CharacterBody> onBodyDestroyGlobal;
    public BodyFlags bodyFlags;
    public float level = 1f;
    public float baseMaxHealth, baseDamage;
    public float levelMaxHealth, levelRegen, levelMaxShield, levelMoveSpeed, levelJumpPower, levelDamage, levelAttackSpeed, levelCrit, levelArmor;
    public float maxHealth, maxShield, damage, armor, regen;
    public TeamComponent teamComponent;
    public Inventory inventory;
    public HealthComponent healthComponent;
    public InputBankTest inputBank;
    public HurtBox mainHurtBox;
    public Vector3 corePosition => transform.position;

    void Awake() {
      teamComponent = gameObject.AddComponent<TeamComponent>();
      inventory = gameObject.AddComponent<Inventory>();
      healthComponent = gameObject.AddComponent<HealthComponent>();
      healthComponent.body = this;
      mainHurtBox = gameObject.AddComponent<HurtBox>();
      mainHurtBox.healthComponent = healthComponent;
      instancesList.Add(this);
    }

    void OnDestroy() {
      instancesList.Remove(this);
      onBodyDestroyGlobal?.Invoke(this);
    }

    // Monsters and bodies carrying UseAmbientLevel take the run's level; health grows with its maximum.
    public void RecalculateStats() => On.RoR2.CharacterBody.Call(this, body => {
      var oldLevel = body.level;
      if (body.teamComponent.teamIndex == TeamIndex.Monster || body.inventory.GetItemCountEffective(RoR2Content.Items.UseAmbientLevel) > 0) body.level = Run.instance.ambientLevelFloor;
      var levels = body.level - 1f;
      var oldMaxHealth = body.maxHealth;
      body.maxHealth = body.baseMaxHealth + body.levelMaxHealth * levels;
      body.maxShield = body.levelMaxShield * levels;
      body.damage = body.baseDamage + body.levelDamage * levels;
      body.armor = body.levelArmor * levels;
      body.regen = body.levelRegen * levels;
      body.healthComponent.health += body.maxHealth - oldMaxHealth;
      body.healthComponent.shield = body.maxShield;
      if (body.level != oldLevel) body.OnCalculatedLevelChanged(oldLevel, body.level);
    });

    public void OnCalculatedLevelChanged(float oldLevel, float newLevel) => On.RoR2.CharacterBody.Call(this, oldLevel, newLevel, (body, o, n) => {
      if (n <= o) return;
      LevelUpEffectManager.OnCharacterLevelUp(body);
      Items.WardOnLevelManager.OnCharacterLevelUp(body);
    });
  }

  public class LocalUser {
    public CharacterBody cachedBody;
  }

  public static class LocalUserManager {
    public static LocalUser localUser;
    public static LocalUser GetFirstLocalUser() => localUser;
  }

  public static class Util {
    /// <summary>
    /// The game builds the body's localized display name here; this stub returns the object's name.
    /// </summary>
    public static string GetBestBodyName(GameObject bodyObject) => bodyObject.name;
  }

  public static class Language {
    static readonly Dictionary<string, string> english = new() { ["AMBIENT_LEVEL_DISPLAY_FORMAT"] = "Lv. {0}" };
    public static string GetStringFormatted(string token, params object[] args) => string.Format(english.TryGetValue(token, out var format) ? format : token, args);
  }

  // Nothing blocks sight in the stand-in, so filterByLoS changes nothing.
  public class BullseyeSearch {
    public enum SortMode { None, Angle }

    public SortMode sortMode;
    public bool filterByLoS;
    public float maxAngleFilter, maxDistanceFilter;
    public CharacterBody viewer;
    public Vector3 searchOrigin, searchDirection;
    public TeamMask teamMaskFilter;
    List<CharacterBody> candidates = new();

    /// <summary>
    /// sortMode is ignored: candidates are always ordered by angle, while the game sorts only as
    /// sortMode asks.
    /// </summary>
    public void RefreshCandidates() => candidates = CharacterBody.instancesList
      .Where(body => body != viewer && teamMaskFilter.HasTeam(body.teamComponent.teamIndex) && body.healthComponent.alive)
      .Where(body => (body.corePosition - searchOrigin).magnitude <= maxDistanceFilter && Angle(body) <= maxAngleFilter)
      .OrderBy(Angle).ToList();

    float Angle(CharacterBody body) => Vector3.Angle(searchDirection, body.corePosition - searchOrigin);

    public IEnumerable<HurtBox> GetResults() => candidates.Select(body => body.mainHurtBox);
  }

  public class SceneInfo : Component {
    public static SceneInfo instance;
    void Awake() => instance = this;
  }

  public class ClassicStageInfo : Component {
    public int sceneDirectorMonsterCredits;
  }

  public class SceneDirector : Component {
    public static event Action<SceneDirector> onPrePopulateSceneServer;
    public int monsterCredit;

    public void PopulateScene() {
      monsterCredit = GameMath.ToInt(SceneInfo.instance.GetComponent<ClassicStageInfo>().sceneDirectorMonsterCredits * Run.instance.difficultyCoefficient);
      onPrePopulateSceneServer?.Invoke(this);
    }
  }

  public class CombatDirector : Component {
    public float monsterCredit, overrideCost;
    public string overrideBoss;
    public bool HasOverrideBoss() => overrideBoss != null;

    public class DirectorMoneyWave {
      public float timer, interval, multiplier, accumulatedAward;

      // Pays the whole credit gathered so far, cast to int.
      public float Update(float deltaTime, float difficultyCoefficient) => On.RoR2.CombatDirector.DirectorMoneyWave.Call(this, deltaTime, difficultyCoefficient, (wave, time, difficulty) => {
        wave.timer += time;
        if (wave.timer > wave.interval) {
          wave.timer -= wave.interval;
          wave.accumulatedAward += wave.interval * wave.multiplier * (1f + 0.4f * difficulty);
        }
        var award = GameMath.ToInt(wave.accumulatedAward);
        wave.accumulatedAward -= award;
        return award;
      });
    }
  }

  public class TeleporterInteraction : Component {
    public CombatDirector bossDirector, companionBoss;
    public int shrineBonusStacks, hexBonusStacks;

    public class ChargingState : EntityStates.EntityState {
      public override void OnEnter() => On.RoR2.TeleporterInteraction.ChargingState.Call(this, state => {
        var teleporter = state.GetComponent<TeleporterInteraction>();
        // The credit with the bonus stacks is cast to int.
        teleporter.bossDirector.monsterCredit += GameMath.ToInt(600.0 * Math.Sqrt(Run.instance.compensatedDifficultyCoefficient) * (1 + teleporter.shrineBonusStacks + teleporter.hexBonusStacks));
      });
    }
  }
}

namespace RoR2.Items {
  public static class WardOnLevelManager {
    public static void OnCharacterLevelUp(CharacterBody body) => On.RoR2.Items.WardOnLevelManager.Call(body, b => {
      if (b.inventory.GetItemCountEffective(RoR2Content.Items.WardOnLevel) > 0) Console.WriteLine($"[warbanner] placed by {b.gameObject.name} at level {b.level}");
    });
  }
}

namespace RoR2.UI {
  public class AmbientLevelDisplay : Component {
    public TMPro.TextMeshProUGUI text;
    void Awake() => text = gameObject.AddComponent<TMPro.TextMeshProUGUI>();
    public void Update() => On.RoR2.UI.AmbientLevelDisplay.Call(this, display => display.text.text = Language.GetStringFormatted("AMBIENT_LEVEL_DISPLAY_FORMAT", Run.instance.ambientLevelFloor));
  }
}

namespace TMPro {
  public class TextMeshProUGUI : UnityEngine.Component {
    public string text;
  }
}

namespace EntityStates {
  public class EntityState {
    public GameObject gameObject;
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    public virtual void OnEnter() { }
  }
}

// Both states keep the ambient level they ran with, so the host's part can read it.
namespace EntityStates.Drone.DroneJunk {
  public class Surprise : EntityState {
    public float ambientLevel;
    public override void OnEnter() => On.EntityStates.Drone.DroneJunk.Surprise.Call(this, state => state.ambientLevel = RoR2.Run.instance.ambientLevel);
  }
}

namespace EntityStates.LynxArcher {
  public class Substitution : EntityState {
    public float ambientLevel;
    public override void OnEnter() => On.EntityStates.LynxArcher.Substitution.Call(this, state => state.ambientLevel = RoR2.Run.instance.ambientLevel);
  }
}
