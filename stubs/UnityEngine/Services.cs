// A stand-in for the Unity host services that the game's scripts call: camera, floor raycast, grid,
// legacy input, cursor, rigidbody, materials and renderers, text meshes, the data folder, JSON, logging.
// Only the members that the game and its example host call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public class Camera : Component
    {
        public const int pixelWidth = 1920, pixelHeight = 1080;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public static Camera main => FindFirstObjectByType<Camera>();

        /// <summary>A perspective ray from the camera through the screen point, with (0, 0) at the bottom left.</summary>
        public Ray ScreenPointToRay(Vector3 screenPosition)
        {
            float halfHeight = Mathf.Sin(fieldOfView / 2f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView / 2f * Mathf.Deg2Rad);
            var local = new Vector3((2f * screenPosition.x / pixelWidth - 1f) * halfHeight * pixelWidth / pixelHeight,
                (2f * screenPosition.y / pixelHeight - 1f) * halfHeight, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        /// <summary>The scene's only collider is the floor, the plane y = 0, on every layer.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            if (layerMask == 0 || !new Plane(Vector3.up, Vector3.zero).Raycast(ray, out float enter) || enter > maxDistance)
                return false;
            hit.point = ray.GetPoint(enter);
            hit.point.y = 0f;
            return true;
        }
    }

    /// <summary>A rectangular grid: cell n spans n to n + 1 cell sizes from the grid's position.</summary>
    public class Grid : Component
    {
        public Vector3 cellSize = Vector3.one;

        public Vector3Int WorldToCell(Vector3 world)
        {
            Vector3 p = world - transform.position;
            return new Vector3Int((int)MathF.Floor(p.x / cellSize.x), (int)MathF.Floor(p.y / cellSize.y), (int)MathF.Floor(p.z / cellSize.z));
        }

        public Vector3 CellToWorld(Vector3Int cell) =>
            transform.position + new Vector3(cell.x * cellSize.x, cell.y * cellSize.y, cell.z * cellSize.z);
    }

    public enum KeyCode { None, LeftShift }

    /// <summary>The legacy input state, which the host sets.</summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public class Rigidbody : Component
    {
        public bool freezeRotation;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material(string name) { this.name = name; }
        public Material(Material source) : this(source.name) { properties = new Dictionary<string, object>(source.properties); }
        public void SetFloat(string property, float value) => properties[property] = value;
        public void SetColor(string property, Color value) => properties[property] = value;
        public void SetVector(string property, Vector3 value) => properties[property] = value;
        public float GetFloat(string property) => properties.TryGetValue(property, out object v) ? (float)v : 0f;
        public bool HasColor(string property) => properties.TryGetValue(property, out object v) && v is Color;
        public Color color { get => HasColor("_Color") ? (Color)properties["_Color"] : Color.white; set => SetColor("_Color", value); }
    }

    public class Renderer : Component
    {
        public Material material;
        /// <summary>The size of what it draws, centred on its transform.</summary>
        public Vector3 size = Vector3.one;
        public Bounds bounds => new Bounds(transform.position, size);
    }

    public class MeshRenderer : Renderer
    {
        public int sortingOrder;
    }

    public enum TextAnchor { UpperLeft, MiddleLeft, LowerCenter }
    public enum TextAlignment { Left, Center }
    public enum FontStyle { Normal, Bold }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text;
        public TextAnchor anchor;
        public TextAlignment alignment;
        public int fontSize;
        public Color color;
        public FontStyle fontStyle;
    }

    public static class Application
    {
        static string dataPath = Environment.GetEnvironmentVariable("FACTORY_DATA_PATH");

        /// <summary>A per-user folder unless FACTORY_DATA_PATH or the setter points elsewhere; made when missing.</summary>
        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(dataPath ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Factory")).FullName;
            set => dataPath = value;
        }
    }

    /// <summary>JSON of public and [SerializeField] fields only, as Unity's serializer sees an object.</summary>
    public static class JsonUtility
    {
        static readonly IJsonTypeInfoResolver fieldsOnly = new DefaultJsonTypeInfoResolver { Modifiers = { SerializedFields } };

        static void SerializedFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            foreach (FieldInfo f in info.Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (Engine.IsSerialized(f))
                {
                    JsonPropertyInfo property = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    property.Get = f.GetValue;
                    property.Set = f.SetValue;
                    info.Properties.Add(property);
                }
        }

        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions { TypeInfoResolver = fieldsOnly, WriteIndented = prettyPrint });

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { TypeInfoResolver = fieldsOnly });
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception exception) => Console.WriteLine(exception);
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) =>
            Console.WriteLine($"line {start} to {end}");
    }

    /// <summary>Named by the game's UIManager, which calls none of its members.</summary>
    public static class Random { }
}
