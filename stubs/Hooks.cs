// A plain stand-in of the method hooks that the loader's hook generator makes, not the real hook
// assembly. A hooked game method runs its own body through the subscribed hooks: the last one
// subscribed runs first, and each gets the rest as orig.
using System;
using R = RoR2;
using E = EntityStates;

namespace On {
  /// <summary>
  /// Runs a game method's body through the handlers subscribed to a matching static event: each
  /// Call folds the event's invocation list around the passed body with Chain.Of, then invokes the
  /// result with its own arguments. Unlike the generated hooks, which detour the game method itself
  /// as soon as a handler subscribes, these events have effect only when something calls Call with
  /// the body, and the chain is rebuilt from the current subscribers on every call.
  /// </summary>
  internal static class Chain {
    internal static O Of<H, O>(H hooks, O body, Func<H, O, O> bind) where H : Delegate {
      foreach (var hook in hooks?.GetInvocationList() ?? new Delegate[0]) body = bind((H) (object) hook, body);
      return body;
    }
  }
}

namespace On.RoR2 {
  public static class Run {
    public delegate void orig_RecalculateDifficultyCoefficentInternal(R.Run self);
    public delegate void hook_RecalculateDifficultyCoefficentInternal(orig_RecalculateDifficultyCoefficentInternal orig, R.Run self);
    public static event hook_RecalculateDifficultyCoefficentInternal RecalculateDifficultyCoefficentInternal;
    internal static void Call(R.Run self, orig_RecalculateDifficultyCoefficentInternal body) => Chain.Of(RecalculateDifficultyCoefficentInternal, body, (hook, orig) => s => hook(orig, s))(self);
  }

  public static class LevelUpEffectManager {
    public delegate void orig_OnRunAmbientLevelUp(R.Run run);
    public delegate void hook_OnRunAmbientLevelUp(orig_OnRunAmbientLevelUp orig, R.Run run);
    public static event hook_OnRunAmbientLevelUp OnRunAmbientLevelUp;
    internal static void Call(R.Run run, orig_OnRunAmbientLevelUp body) => Chain.Of(OnRunAmbientLevelUp, body, (hook, orig) => r => hook(orig, r))(run);

    public delegate void orig_OnCharacterLevelUp(R.CharacterBody characterBody);
    public delegate void hook_OnCharacterLevelUp(orig_OnCharacterLevelUp orig, R.CharacterBody characterBody);
    public static event hook_OnCharacterLevelUp OnCharacterLevelUp;
    internal static void Call(R.CharacterBody characterBody, orig_OnCharacterLevelUp body) => Chain.Of(OnCharacterLevelUp, body, (hook, orig) => b => hook(orig, b))(characterBody);
  }

  public static class CharacterBody {
    public delegate void orig_RecalculateStats(R.CharacterBody self);
    public delegate void hook_RecalculateStats(orig_RecalculateStats orig, R.CharacterBody self);
    public static event hook_RecalculateStats RecalculateStats;
    internal static void Call(R.CharacterBody self, orig_RecalculateStats body) => Chain.Of(RecalculateStats, body, (hook, orig) => s => hook(orig, s))(self);

    public delegate void orig_OnCalculatedLevelChanged(R.CharacterBody self, float oldLevel, float newLevel);
    public delegate void hook_OnCalculatedLevelChanged(orig_OnCalculatedLevelChanged orig, R.CharacterBody self, float oldLevel, float newLevel);
    public static event hook_OnCalculatedLevelChanged OnCalculatedLevelChanged;
    internal static void Call(R.CharacterBody self, float oldLevel, float newLevel, orig_OnCalculatedLevelChanged body) => Chain.Of(OnCalculatedLevelChanged, body, (hook, orig) => (s, o, n) => hook(orig, s, o, n))(self, oldLevel, newLevel);
  }

  public static class CombatDirector {
    public static class DirectorMoneyWave {
      public delegate float orig_Update(R.CombatDirector.DirectorMoneyWave self, float deltaTime, float difficultyCoefficient);
      public delegate float hook_Update(orig_Update orig, R.CombatDirector.DirectorMoneyWave self, float deltaTime, float difficultyCoefficient);
      public static event hook_Update Update;
      internal static float Call(R.CombatDirector.DirectorMoneyWave self, float deltaTime, float difficultyCoefficient, orig_Update body) => Chain.Of(Update, body, (hook, orig) => (s, t, d) => hook(orig, s, t, d))(self, deltaTime, difficultyCoefficient);
    }
  }

  public static class TeleporterInteraction {
    public static class ChargingState {
      public delegate void orig_OnEnter(R.TeleporterInteraction.ChargingState self);
      public delegate void hook_OnEnter(orig_OnEnter orig, R.TeleporterInteraction.ChargingState self);
      public static event hook_OnEnter OnEnter;
      internal static void Call(R.TeleporterInteraction.ChargingState self, orig_OnEnter body) => Chain.Of(OnEnter, body, (hook, orig) => s => hook(orig, s))(self);
    }
  }
}

namespace On.RoR2.Items {
  public static class WardOnLevelManager {
    public delegate void orig_OnCharacterLevelUp(R.CharacterBody characterBody);
    public delegate void hook_OnCharacterLevelUp(orig_OnCharacterLevelUp orig, R.CharacterBody characterBody);
    public static event hook_OnCharacterLevelUp OnCharacterLevelUp;
    internal static void Call(R.CharacterBody characterBody, orig_OnCharacterLevelUp body) => Chain.Of(OnCharacterLevelUp, body, (hook, orig) => b => hook(orig, b))(characterBody);
  }
}

namespace On.RoR2.UI {
  public static class AmbientLevelDisplay {
    public delegate void orig_Update(R.UI.AmbientLevelDisplay self);
    public delegate void hook_Update(orig_Update orig, R.UI.AmbientLevelDisplay self);
    public static event hook_Update Update;
    internal static void Call(R.UI.AmbientLevelDisplay self, orig_Update body) => Chain.Of(Update, body, (hook, orig) => s => hook(orig, s))(self);
  }
}

namespace On.EntityStates.Drone.DroneJunk {
  public static class Surprise {
    public delegate void orig_OnEnter(E.Drone.DroneJunk.Surprise self);
    public delegate void hook_OnEnter(orig_OnEnter orig, E.Drone.DroneJunk.Surprise self);
    public static event hook_OnEnter OnEnter;
    internal static void Call(E.Drone.DroneJunk.Surprise self, orig_OnEnter body) => Chain.Of(OnEnter, body, (hook, orig) => s => hook(orig, s))(self);
  }
}

namespace On.EntityStates.LynxArcher {
  public static class Substitution {
    public delegate void orig_OnEnter(E.LynxArcher.Substitution self);
    public delegate void hook_OnEnter(orig_OnEnter orig, E.LynxArcher.Substitution self);
    public static event hook_OnEnter OnEnter;
    internal static void Call(E.LynxArcher.Substitution self, orig_OnEnter body) => Chain.Of(OnEnter, body, (hook, orig) => s => hook(orig, s))(self);
  }
}
