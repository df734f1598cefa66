// Stand-in for asset bundles and addressable loading: plain, just what the plug-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RoR2;

namespace UnityEngine
{
    // Reads the placeholder bundle: `<Type> <name>` per asset, a GameObject's children indented two spaces per level,
    // `name : Comp1 Comp2` naming components by their simple type names.
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

        readonly List<string> names = new List<string>();
        readonly List<Object> assets = new List<Object>();

        /// <summary>
        /// Unity's LoadFromStream reads a binary bundle built by the engine; this stub reads the
        /// indented text format instead and throws InvalidDataException on a line it cannot parse.
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            var parents = new List<GameObject>();
            var reader = new StreamReader(stream);
            string line;
            int number = 0;
            while ((line = reader.ReadLine()) != null)
            {
                number++;
                string text = line.Trim();
                if (text.Length == 0 || text[0] == '#')
                {
                    continue;
                }
                int level = (line.Length - line.TrimStart(' ').Length) / 2;
                string[] components = Array.Empty<string>();
                int colon = text.IndexOf(" :", StringComparison.Ordinal);
                if (colon >= 0)
                {
                    components = text.Substring(colon + 2).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    text = text.Substring(0, colon).Trim();
                }
                if (level == 0)
                {
                    int space = text.IndexOf(' ');
                    if (space < 0)
                    {
                        throw new InvalidDataException($"Bundle line {number}: expected '<Type> <name>'.");
                    }
                    string type = text.Substring(0, space);
                    string name = text.Substring(space + 1).Trim();
                    Object asset = type == "GameObject" ? NewObject(null, name, components, number) : GameAssets.Blank(AssetType(type, number), name);
                    parents.Clear();
                    if (asset is GameObject root)
                    {
                        parents.Add(root);
                    }
                    bundle.names.Add(name);
                    bundle.assets.Add(asset);
                }
                else
                {
                    if (level > parents.Count)
                    {
                        throw new InvalidDataException($"Bundle line {number}: child without a GameObject parent.");
                    }
                    GameObject child = NewObject(parents[level - 1], text, components, number);
                    parents.RemoveRange(level, parents.Count - level);
                    parents.Add(child);
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        public Object LoadAsset(string name, Type type)
        {
            for (int i = 0; i < names.Count; i++)
            {
                if (names[i] == name && type.IsInstanceOfType(assets[i]))
                {
                    return assets[i];
                }
            }
            return null;
        }

        static GameObject NewObject(GameObject parent, string name, string[] components, int number)
        {
            bool rect = components.Contains(nameof(RectTransform));
            GameObject go = parent is null ? GameAssets.NewRoot(name, rect) : GameAssets.NewChild(parent, name, rect);
            foreach (string component in components)
            {
                if (component != nameof(RectTransform))
                {
                    GameAssets.Add(go, ComponentType(component, number));
                }
            }
            return go;
        }

        static Type AssetType(string name, int number)
        {
            return FindType(name, typeof(Object)) ?? throw new InvalidDataException($"Bundle line {number}: unknown asset type '{name}'.");
        }

        static Type ComponentType(string name, int number)
        {
            if (!componentTypes.TryGetValue(name, out Type type))
            {
                type = FindType(name, typeof(Component)) ?? throw new InvalidDataException($"Bundle line {number}: unknown component '{name}'.");
                componentTypes[name] = type;
            }
            return type;
        }

        static Type FindType(string name, Type baseType)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                Type match = types.FirstOrDefault(t => t.Name == name && !t.IsAbstract && baseType.IsAssignableFrom(t));
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static ResourceManagement.AsyncOperations.AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            return new ResourceManagement.AsyncOperations.AsyncOperationHandle<T>((T)GameAssets.Load(key.ToString(), typeof(T)));
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    // Loads complete at once: the result is there when the handle is made.
    public struct AsyncOperationHandle<T>
    {
        internal AsyncOperationHandle(T result)
        {
            Result = result;
        }

        public T Result { get; }

        public T WaitForCompletion() => Result;
    }
}
