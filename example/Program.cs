// The host's part: loads the plug-in as the loader would and drives a run in the stand-in host, one
// step for each difficulty coefficient given.
using System;
using System.Globalization;
using EntityStates.Drone.DroneJunk;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using Plugin = UncapMonsterLevel.UncapMonsterLevel;

// Adding the plug-in runs its Awake at once, which binds the settings and joins the hooks, so
// every game call after this line goes through them.
if (args.Length == 0) {
  Console.WriteLine("Usage: dotnet run --project example -- <difficulty coefficient>...");
  Console.WriteLine("The settings are read from BepInEx/config/" + Plugin.PluginGUID + ".cfg in the current folder.");
  return;
}

var plugin = new GameObject("Plugin").AddComponent<Plugin>();
// The boss credit test expects the stub's plain int cast while this flag is false, so the run acts
// as the server here.
NetworkServer.active = true;
// Run's Awake sets Run.instance, which the stubs' stats, director and display code read; Start
// then raises onRunStartGlobal.
var run = new GameObject("Run").AddComponent<Run>();
run.participatingPlayerCount = 1;
run.Start();
var hud = new GameObject("HUD").AddComponent<AmbientLevelDisplay>();
var stage = new GameObject("Stage");
stage.AddComponent<SceneInfo>();
stage.AddComponent<ClassicStageInfo>().sceneDirectorMonsterCredits = 300;
var sceneDirector = stage.AddComponent<SceneDirector>();
var teleporter = new GameObject("Teleporter").AddComponent<TeleporterInteraction>();
teleporter.bossDirector = teleporter.gameObject.AddComponent<CombatDirector>();
teleporter.companionBoss = teleporter.gameObject.AddComponent<CombatDirector>();
teleporter.companionBoss.overrideBoss = "Companion";
// With one shrine stack each charge adds 600 × √coefficient × 2 to the boss credit, 12000 at
// coefficient 100, and the credit keeps growing across steps because the charge adds to it.
teleporter.shrineBonusStacks = 1;
// Each Update(1f) passes the half-second interval, and the stub subtracts one interval per call,
// so a step adds 0.5 × (1 + 0.4 × coefficient): 20.5 at coefficient 100, paid as 20 with 0.5 kept.
var moneyWave = new CombatDirector.DirectorMoneyWave { interval = 0.5f, multiplier = 1f };

var player = Body("Survivor", TeamIndex.Player, new Vector3(0f, 0f, 0f));
player.inputBank = player.gameObject.AddComponent<InputBankTest>();
LocalUserManager.localUser = new LocalUser { cachedBody = player };
var monster = Body("Lemurian", TeamIndex.Monster, new Vector3(1f, 0f, 30f));
monster.bodyFlags = CharacterBody.BodyFlags.AffectedByDifficultyScaling;
// WardOnLevel makes this monster's level-ups print a warbanner line.
monster.inventory.GiveItem(RoR2Content.Items.WardOnLevel);
var drone = Body("Gunner drone", TeamIndex.Player, new Vector3(2f, 0f, 0f));
// UseAmbientLevel makes RecalculateStats give this player-team drone the run's level, as it does
// for monsters.
drone.inventory.GiveItem(RoR2Content.Items.UseAmbientLevel);

foreach (var arg in args) {
  var coefficient = float.Parse(arg, CultureInfo.InvariantCulture);
  Console.WriteLine($"== Difficulty coefficient {coefficient}");
  // Time moves one second per step, so one-second intervals between level-up sounds and effects
  // can elapse between steps.
  Time.time += 1f;
  Time.unscaledTime += 1f;
  Time.unscaledDeltaTime = 1f;
  run.difficultyCoefficient = run.compensatedDifficultyCoefficient = coefficient;
  // Derives the level from the coefficient, e.g. 100 gives 1 + 99 / 0.33 = 301. It must run before
  // the bodies, whose RecalculateStats reads ambientLevelFloor.
  run.RecalculateDifficultyCoefficentInternal();
  foreach (var body in new[] { player, monster, drone }) body.RecalculateStats();
  var award = moneyWave.Update(1f, coefficient);
  sceneDirector.PopulateScene();
  new TeleporterInteraction.ChargingState { gameObject = teleporter.gameObject }.OnEnter();
  var surprise = new Surprise();
  surprise.OnEnter();
  hud.Update();
  plugin.gameObject.SendMessage("Update");
  // The event type is set to Repaint before OnGUI is sent, as the engine's paint pass would set
  // it.
  Event.current.type = EventType.Repaint;
  plugin.gameObject.SendMessage("OnGUI");
  Console.WriteLine($"Monster level {run.ambientLevel:R}, the game's floor {run.ambientLevelFloor}, HUD \"{hud.text.text}\"");
  Console.WriteLine($"Money wave award {award:R}, scene credit {sceneDirector.monsterCredit}, boss credit {teleporter.bossDirector.monsterCredit:R}");
  Console.WriteLine($"Surprise ran at level {surprise.ambientLevel:R}; the monster is level {monster.level:R} with {monster.maxHealth:R} max health");
}

static CharacterBody Body(string name, TeamIndex team, Vector3 position) {
  var body = new GameObject(name).AddComponent<CharacterBody>();
  body.teamComponent.teamIndex = team;
  body.transform.position = position;
  body.baseMaxHealth = body.baseDamage = 100f;
  body.levelMaxHealth = body.levelDamage = 30f;
  body.levelArmor = body.levelRegen = 0.2f;
  return body;
}
