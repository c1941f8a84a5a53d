// A plain stand-in of the loader's types that the plug-in uses, not the real loader: settings live in
// BepInEx/config/<GUID>.cfg under the current folder, and the log goes to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
  [AttributeUsage(AttributeTargets.Class)]
  public class BepInPlugin : Attribute {
    public string GUID, Name, Version;
    public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
  }

  public class BaseUnityPlugin : MonoBehaviour {
    protected ConfigFile Config { get; }
    protected ManualLogSource Logger { get; }

    protected BaseUnityPlugin() {
      var info = GetType().GetCustomAttribute<BepInPlugin>();
      Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
      Logger = new ManualLogSource(info.Name);
    }
  }
}

namespace BepInEx.Configuration {
  // Reads the file once; each Bind takes its value from there when it is there, else the default, and
  // writes the file anew with every entry bound so far, so that a user can edit it.
  public class ConfigFile {
    readonly string path;
    readonly Dictionary<(string, string), string> saved = new();
    readonly List<(string section, string text)> bound = new();

    public ConfigFile(string path) {
      this.path = path;
      if (!File.Exists(path)) return;
      var section = "";
      foreach (var line in File.ReadAllLines(path).Select(line => line.Trim())) {
        var equals = line.IndexOf('=');
        if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
        else if (!line.StartsWith("#") && equals > 0) saved[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
      }
    }

    /// <summary>
    /// Binding the same section and key twice gives a separate entry and writes the key twice,
    /// unlike BepInEx, which hands back the entry already bound.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
      // A stored value that fails to parse throws here, unlike BepInEx, which logs a warning and
      // keeps the default.
      var value = saved.TryGetValue((section, key), out var text) ? (T) (typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)) : defaultValue;
      bound.Add((section, $"## {description}\n# Default value: {Convert.ToString(defaultValue, CultureInfo.InvariantCulture)}\n{key} = {Convert.ToString(value, CultureInfo.InvariantCulture)}\n"));
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllLines(path, bound.GroupBy(entry => entry.section).Select(group => $"[{group.Key}]\n\n" + string.Join("\n", group.Select(entry => entry.text))));
      return new ConfigEntry<T>(value);
    }
  }

  public class ConfigEntry<T> {
    T value;
    public event EventHandler SettingChanged;

    public ConfigEntry(T value) => this.value = value;

    public T Value {
      get => value;
      // Setting the value does not write the file, unlike BepInEx, which saves on each change by
      // default.
      set {
        if (Equals(this.value, value)) return;
        this.value = value;
        SettingChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }
}

namespace BepInEx.Logging {
  public class ManualLogSource {
    readonly string sourceName;
    public ManualLogSource(string sourceName) => this.sourceName = sourceName;

    void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
    public void LogDebug(object data) => Log("Debug", data);
    public void LogError(object data) => Log("Error", data);
    public void LogFatal(object data) => Log("Fatal", data);
    public void LogInfo(object data) => Log("Info", data);
    public void LogMessage(object data) => Log("Message", data);
    public void LogWarning(object data) => Log("Warning", data);
  }
}
