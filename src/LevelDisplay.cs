using System;
using System.Globalization;
using RoR2;
using UnityEngine;

namespace UncapMonsterLevel {
  // Shows the ambient level from 1000 up in full, scientific, or short notation (Settings).
  internal static class LevelDisplay {
    static readonly string[] SUFFIXES = {
      "", "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc"
    };
    const double THOUSAND = 1000.0;
    // Full style switches to scientific from here on.
    const double FULL_LIMIT = 1e15;
    const string FORMAT_TOKEN = "AMBIENT_LEVEL_DISPLAY_FORMAT";

    static string shownText;
    static double shownLevel;

    public static void Init() {
      On.RoR2.UI.AmbientLevelDisplay.Update += Update;
      // A changed style or digit count clears the cache, so the next Update formats again.
      UncapMonsterLevel.numberStyle.SettingChanged += (_, _) => shownText = null;
      UncapMonsterLevel.digits.SettingChanged += (_, _) => shownText = null;
    }

    static void Update(On.RoR2.UI.AmbientLevelDisplay.orig_Update orig, RoR2.UI.AmbientLevelDisplay self) {
      orig(self);
      if (!Run.instance || !self.text) return;
      // Floored so the text changes only on whole levels.
      var level = Math.Floor(MonsterLevelHooks.Level);
      // Nothing needed below 1000: vanilla shows those levels the same way.
      if (level < THOUSAND || level < Run.instance.ambientLevelFloor) return;
      // Format only when the level changed, and set the text only when it differs.
      if (shownText == null || shownLevel != level) {
        shownText = Language.GetStringFormatted(FORMAT_TOKEN, Format(level));
        shownLevel = level;
      }
      if (self.text.text != shownText) self.text.text = shownText;
    }

    // Numbers below 1000 after rounding to the configured digits are written plainly.
    public static string Format(double number) {
      if (double.IsInfinity(number) || double.IsNaN(number)) return number.ToString(CultureInfo.InvariantCulture);
      var digits = UncapMonsterLevel.digits.Value;
      // Rounding is checked first so a value that rounds to 1000 gets the configured style. With 3
      // digits, 999.6 becomes 1000 and is formatted as 1.00K, not 999.6.
      if (Math.Abs(RoundToDigits(number, digits)) < THOUSAND) {
        return RoundToDigits(number, digits).ToString("0.##########", CultureInfo.InvariantCulture);
      }
      switch (UncapMonsterLevel.numberStyle.Value) {
        case NumberStyle.Scientific: return FormatScientific(number, digits);
        case NumberStyle.Full:
          // N0 groups thousands with commas: 1234567 gives "1,234,567".
          return Math.Abs(number) < FULL_LIMIT ? number.ToString("N0", CultureInfo.InvariantCulture) : FormatScientific(number, digits);
        default: return FormatShort(number, digits);
      }
    }

    static string FormatScientific(double number, int digits) {
      GetMantissa(number, digits, out var mantissa, out var exponent);
      // With 3 digits, 12345 gives mantissa 1.23 and exponent 4, written "1.23e4".
      return mantissa.ToString("F" + (digits - 1), CultureInfo.InvariantCulture) + "e" + exponent;
    }

    static string FormatShort(double number, int digits) {
      GetMantissa(number, digits, out var mantissa, out var exponent);
      // With 3 digits, 12345 has exponent 4: group 1, remainder 1, value 12.3 written with F1 as
      // "12.3K".
      var group = exponent / 3;
      // Beyond the last suffix, scientific notation is used.
      if (group >= SUFFIXES.Length) return FormatScientific(number, digits);
      var remainder = exponent % 3;
      var value = mantissa * Math.Pow(10, remainder);
      return value.ToString("F" + Math.Max(0, digits - 1 - remainder), CultureInfo.InvariantCulture) + SUFFIXES[group];
    }

    // Mantissa in [1, 10) with the exponent of scientific notation; a mantissa that rounds up to
    // 10 carries over into the exponent.
    static void GetMantissa(double number, int digits, out double mantissa, out int exponent) {
      // Format only gets here when the rounded magnitude is at least 1000, so Log10 never sees
      // zero.
      exponent = (int) Math.Floor(Math.Log10(Math.Abs(number)));
      mantissa = Math.Round(number / Math.Pow(10, exponent), digits - 1);
      // With 3 digits, 9996 gives 9.996, which rounds to 10.00 and becomes 1.00 with exponent 4.
      if (Math.Abs(mantissa) >= 10) {
        mantissa /= 10;
        exponent += 1;
      }
    }

    // Rounds to N significant digits, at most 15 decimal places; zero passes through.
    static double RoundToDigits(double number, int digits) {
      if (number == 0) return 0;
      var exponent = (int) Math.Floor(Math.Log10(Math.Abs(number)));
      // Integer parts are never rounded: 12345 with 3 digits stays 12345. 0.000123 with 3 digits
      // keeps 6 decimals.
      var precision = Math.Max(0, digits - 1 - exponent);
      // Math.Round throws above 15 decimals, hence the cap.
      return Math.Round(number, Math.Min(precision, 15));
    }
  }
}
