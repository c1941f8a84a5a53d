/*
 * Every quarter second of unscaled time, Refresh rebuilds a text block with the run's monster
 * level and, for the enemy nearest the local player's aim, its level, health, shield, damage,
 * armor, regen and per-level stat factor. OnGUI only draws that cached text, in a box at the left
 * edge, centred vertically. The search, string builder and GUI content are reused between
 * refreshes, every number goes through LevelDisplay.Format, and clearing the text hides the box.
 */
using System.Linq;
using System.Text;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace UncapMonsterLevel {
  // Shows the monster level and the stats of the monster the player aims at on screen.
  internal class MonsterStatsOverlay : MonoBehaviour {
    private const float REFRESH_INTERVAL = 0.25f;
    private const float REFERENCE_SCREEN_HEIGHT = 1080f;
    private const float MARGIN = 10f;
    private const float MAX_AIM_ANGLE = 10f;
    private const float MAX_AIM_DISTANCE = 1000f;

    private float elapsed;
    private CharacterBody target;
    private GUIStyle style;
    private readonly StringBuilder builder = new();
    private readonly GUIContent content = new();
    private readonly BullseyeSearch search = new() {
      sortMode = BullseyeSearch.SortMode.Angle,
      filterByLoS = true,
      maxAngleFilter = MAX_AIM_ANGLE,
      maxDistanceFilter = MAX_AIM_DISTANCE,
    };

    private void Awake() {
      // OnGUI uses only fixed-rect calls, so the layout pass is turned off.
      useGUILayout = false;
    }

    private void OnEnable() {
      target = null;
      content.text = null;
      // Starting at the interval makes the first Update after enabling refresh at once instead of
      // a quarter second later.
      elapsed = REFRESH_INTERVAL;
    }

    private void Update() {
      elapsed += Time.unscaledDeltaTime;
      if (elapsed < REFRESH_INTERVAL) return;
      elapsed = 0f;
      Refresh();
    }

    private void Refresh() {
      var run = Run.instance;
      var player = LocalUserManager.GetFirstLocalUser()?.cachedBody;
      if (!run || !player) {
        content.text = null;
        return;
      }

      var aimed = FindAimedAt(player);
      if (aimed) target = aimed;
      // Nobody aimed at: keep showing the last monster until it is dead.
      if (target && (!target.healthComponent || !target.healthComponent.alive)) target = null;

      builder.Clear();
      builder.Append("Uncap monster level\n");
      builder.Append($"Monster level: {LevelDisplay.Format(MonsterLevelHooks.Level)} (the game counts {run.ambientLevelFloor})\n");
      if (!target) {
        builder.Append("Aim at a monster to see its stats");
        content.text = builder.ToString();
        return;
      }

      var health = target.healthComponent;
      builder.Append($"{Util.GetBestBodyName(target.gameObject)}, level {LevelDisplay.Format(target.level)}\n");
      builder.Append($"Health: {LevelDisplay.Format(health.health)} / {LevelDisplay.Format(target.maxHealth)}");
      if (target.maxShield > 0f) builder.Append($", shield: {LevelDisplay.Format(health.shield)} / {LevelDisplay.Format(target.maxShield)}");
      builder.Append($"\nDamage: {LevelDisplay.Format(target.damage)}, armor: {LevelDisplay.Format(target.armor)}, regen: {LevelDisplay.Format(target.regen)}/s\n");
      builder.Append($"Stats per level: x{LevelDisplay.Format(MonsterStatHooks.GetFactor(target, MonsterLevelHooks.Level))}");
      content.text = builder.ToString();
    }

    private CharacterBody FindAimedAt(CharacterBody player) {
      // Without an input bank, the body's core position and facing stand in for the aim ray.
      var ray = player.inputBank ? player.inputBank.GetAimRay() : new Ray(player.corePosition, player.transform.forward);
      search.viewer = player;
      search.searchOrigin = ray.origin;
      search.searchDirection = ray.direction;
      search.teamMaskFilter = TeamMask.GetEnemyTeams(player.teamComponent.teamIndex);
      search.RefreshCandidates();
      // The search is set to line of sight, 10 degrees and 1000 units around the ray, and enemy
      // teams only, sorted by angle, so the first hit box belongs to the enemy nearest the
      // crosshair.
      var hurtBox = search.GetResults().FirstOrDefault();
      if (!hurtBox || !hurtBox.healthComponent) return null;
      return hurtBox.healthComponent.body;
    }

    private void OnGUI() {
      // Drawing only on Repaint skips the other event passes; empty text draws nothing.
      if (Event.current.type != EventType.Repaint || string.IsNullOrEmpty(content.text)) return;
      // The style is built here because GUI.skin is only available inside OnGUI.
      if (style == null) {
        style = new GUIStyle(GUI.skin.box) {
          alignment = TextAnchor.UpperLeft,
          fontSize = 14,
          wordWrap = false,
          padding = new RectOffset(8, 8, 6, 6),
        };
      }
      // Scale so the handful of lines keeps its size and margin on any resolution.
      var scale = Screen.height / REFERENCE_SCREEN_HEIGHT;
      GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
      var size = style.CalcSize(content);
      // Positions are in a 1080-high virtual screen, so this centres the box vertically; on a
      // 2160-pixel screen the scale of 2 doubles its size and margin.
      var y = (REFERENCE_SCREEN_HEIGHT - size.y) / 2f;
      GUI.Box(new Rect(MARGIN, y, size.x, size.y), content, style);
    }
  }
}
