// Stand-in for Unity's Resources (UnityEngine); written for this project, not Unity's code.
// Reads Assets/Resources next to the binaries (or UNITY_RESOURCES_PATH): a prefab is <path>.json
// (see PrefabBuilder), built once into a template outside the scene; a TextAsset is <path>.txt,
// .json or .bytes; a Sprite or Texture2D is <path>.png or .jpg, else a blank placeholder named after
// the path, as is an AudioClip; anything else missing is null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance;
            var root = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
            var file = Path.Combine(string.IsNullOrEmpty(root) ? Path.Combine(AppContext.BaseDirectory, "Assets", "Resources") : root, path);
            var name = Path.GetFileName(path);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                return File.Exists(file + ".json") ? LoadPrefab(path, file + ".json", type) : null;
            }
            var key = path + "|" + type.FullName;
            if (_cache.TryGetValue(key, out var asset))
            {
                return asset;
            }
            if (type == typeof(TextAsset))
            {
                var text = Existing(file, ".txt", ".json", ".bytes");
                asset = text == null ? null : new TextAsset(File.ReadAllBytes(text)) { name = name };
            }
            else if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture))
            {
                var image = Existing(file, ".png", ".jpg");
                var texture = new Texture2D(2, 2) { name = name };
                bool loaded = image != null && texture.LoadImage(File.ReadAllBytes(image));
                asset = type != typeof(Sprite) ? (loaded ? texture : Texture2D.Blank(name))
                    : loaded ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : Sprite.Blank(name);
            }
            else if (type == typeof(AudioClip))
            {
                asset = AudioClip.Blank(name);
            }
            return asset == null ? null : _cache[key] = asset;
        }

        static string Existing(string file, params string[] extensions)
        {
            return Array.Find(extensions, ext => File.Exists(file + ext)) is string ext ? file + ext : null;
        }

        /// <summary>The template (or its component of the type asked for); built once per path and root type.</summary>
        static Object LoadPrefab(string path, string file, Type type)
        {
            using (var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                var rootType = typeof(Component).IsAssignableFrom(type) ? type : null;
                if (doc.RootElement.TryGetProperty("type", out var typeName))
                {
                    rootType = PrefabBuilder.FindType(typeName.GetString()) ?? rootType;
                }
                var key = path + "|prefab|" + rootType?.FullName;
                if (!_cache.TryGetValue(key, out var template))
                {
                    template = _cache[key] = PrefabBuilder.Build(Path.GetFileName(path), doc.RootElement, rootType);
                }
                var go = (GameObject)template;
                return type == typeof(GameObject) ? go : go.GetComponent(type);
            }
        }

        internal static void Clear()
        {
            _cache.Clear();
        }
    }
}
