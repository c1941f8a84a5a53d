// A plain stand-in of the engine's types that the plug-in uses, not the real engine. The renderer is a
// stand-in too: GUI.Box writes the box's place and text to standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public class Object {
    public string name;
    bool destroyed;

    public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

    /// <summary>
    /// Unity destroys at the end of the frame; this stub marks the object and calls OnDestroy at
    /// once, and a destroyed component stays in its object's list, so GetComponent still returns
    /// it.
    /// </summary>
    public static void Destroy(Object obj) {
      obj.destroyed = true;
      if (obj is GameObject gameObject) gameObject.components.ForEach(Destroy);
      obj.Call("OnDestroy");
    }

    // Calls an engine message such as Awake or Update when the object has it.
    internal void Call(string message) {
      GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
    }
  }

  public class GameObject : Object {
    internal readonly List<Component> components = new();
    public readonly Transform transform;

    public GameObject(string name = "GameObject") {
      this.name = name;
      transform = AddComponent<Transform>();
    }

    // As the engine does, a new component gets Awake and OnEnable at once.
    public T AddComponent<T>() where T : Component, new() {
      var component = new T { gameObject = this };
      components.Add(component);
      component.Call("Awake");
      component.Call("OnEnable");
      return component;
    }

    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Unity's SendMessage logs an error when no component has the method; this stub passes over
    /// such components silently.
    /// </summary>
    public void SendMessage(string methodName) => components.ForEach(component => component.Call(methodName));
  }

  public class Component : Object {
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
  }

  public class Transform : Component {
    public Vector3 position;
    public Vector3 forward = new(0f, 0f, 1f);
  }

  public class Behaviour : Component { }

  public class MonoBehaviour : Behaviour {
    public bool useGUILayout = true;
  }

  public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
  }

  public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public float magnitude => (float) Math.Sqrt(Dot(this, this));
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    // In degrees; NaN when either vector is zero.
    public static float Angle(Vector3 a, Vector3 b) => (float) (Math.Acos(Math.Clamp(Dot(a, b) / (a.magnitude * b.magnitude), -1f, 1f)) * 180.0 / Math.PI);
  }

  public struct Ray {
    public Vector3 origin, direction;
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
  }

  public static class Mathf {
    public static float Floor(float f) => (float) Math.Floor(f);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static float Min(float a, float b) => Math.Min(a, b);
  }

  // The host's part moves time on.
  public static class Time {
    public static float time, unscaledTime, unscaledDeltaTime;
  }

  public static class Screen {
    /// <summary>
    /// Fixed at 1080 here; in Unity it is the window's current height.
    /// </summary>
    public static int height = 1080;
  }

  public enum EventType { Layout, Repaint }

  public class Event {
    public static Event current = new();
    public EventType type;
  }

  public enum TextAnchor { UpperLeft }

  public struct Rect {
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
  }

  public class RectOffset {
    public int left, right, top, bottom;
    public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
  }

  public struct Matrix4x4 {
    public Vector3 scale;
    public static Matrix4x4 Scale(Vector3 vector) => new() { scale = vector };
  }

  public class GUIContent {
    public string text;
  }

  public class GUIStyle {
    public TextAnchor alignment;
    public int fontSize = 12;
    public bool wordWrap;
    public RectOffset padding = new(0, 0, 0, 0);

    public GUIStyle() { }
    public GUIStyle(GUIStyle other) { alignment = other.alignment; fontSize = other.fontSize; wordWrap = other.wordWrap; padding = other.padding; }

    // A stand-in measure: each character half the font size wide, each line 1.2 font sizes high.
    public Vector2 CalcSize(GUIContent content) {
      var lines = content.text.Split('\n');
      return new Vector2(lines.Max(line => line.Length) * fontSize * 0.5f + padding.left + padding.right, lines.Length * fontSize * 1.2f + padding.top + padding.bottom);
    }
  }

  public class GUISkin {
    public GUIStyle box = new();
  }

  public static class GUI {
    public static GUISkin skin = new();
    public static Matrix4x4 matrix;
    public static void Box(Rect position, GUIContent content, GUIStyle style) => Console.WriteLine($"[box at {position.x:0},{position.y:0} size {position.width:0}x{position.height:0}, scale {matrix.scale.x:0.##}]\n{content.text}");
  }
}

namespace UnityEngine.Networking {
  public static class NetworkServer {
    public static bool active;
  }
}
