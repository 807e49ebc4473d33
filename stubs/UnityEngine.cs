// Stand-in for the Unity engine, which no registry serves: only what the plugin, the game and the example use.
using System.Reflection;

namespace UnityEngine;

public struct Vector2(float x, float y) { public float x = x, y = y; public static Vector2 zero => default; public static Vector2 operator *(Vector2 a, float k) => new(a.x * k, a.y * k); }
public struct Vector4(float x, float y, float z, float w) { public float x = x, y = y, z = z, w = w; }
public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public static Vector3 zero => default;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1f;
    public static Vector3 operator *(Vector3 a, float k) => new(a.x * k, a.y * k, a.z * k);
    public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
}
public static class Mathf { public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value; }
// The host advances these each frame.
public static class Time { public static int frameCount; public static float time, deltaTime; }

public class Object
{
    bool destroyed;
    // Runs a message such as Awake, which components declare privately.
    protected static void Run(Object o, string message) => o.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(o, null);
    // False for null and for a destroyed object, as in Unity.
    public static implicit operator bool(Object o) => o is not null && !o.destroyed;
    public static void Destroy(Object o) { o.destroyed = true; Run(o, "OnDestroy"); }
}
public class MonoBehaviour : Object { }
public class GameObject : Object { public T AddComponent<T>() where T : MonoBehaviour, new() { var component = new T(); Run(component, "Awake"); return component; } }
