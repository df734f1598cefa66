// Stand-in for the content, prefab, language and skin helpers of the modding API: plain, just what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class ContentAddition
    {
        private static readonly List<GameObject> bodyList = new List<GameObject>();
        private static readonly List<GameObject> masterList = new List<GameObject>();
        private static readonly List<SurvivorDef> survivorList = new List<SurvivorDef>();
        private static readonly List<SkillDef> skillDefList = new List<SkillDef>();
        private static readonly List<SkillFamily> skillFamilyList = new List<SkillFamily>();
        private static readonly List<BuffDef> buffDefList = new List<BuffDef>();
        private static readonly List<GameObject> effectList = new List<GameObject>();
        private static readonly List<GameObject> projectileList = new List<GameObject>();
        private static readonly List<Type> entityStateList = new List<Type>();

        // What was registered, in order; an entry's position is its catalog index.
        public static IReadOnlyList<GameObject> bodies => bodyList;
        public static IReadOnlyList<GameObject> masters => masterList;
        public static IReadOnlyList<SurvivorDef> survivors => survivorList;
        public static IReadOnlyList<SkillDef> skillDefs => skillDefList;
        public static IReadOnlyList<SkillFamily> skillFamilies => skillFamilyList;
        public static IReadOnlyList<BuffDef> buffDefs => buffDefList;
        public static IReadOnlyList<GameObject> projectiles => projectileList;
        public static IReadOnlyList<Type> entityStates => entityStateList;

        public static bool AddBody(GameObject bodyPrefab) => AddOnce(bodyList, bodyPrefab);

        public static bool AddMaster(GameObject masterPrefab) => AddOnce(masterList, masterPrefab);

        public static bool AddSurvivorDef(SurvivorDef survivorDef) => AddOnce(survivorList, survivorDef);

        public static bool AddSkillDef(SkillDef skillDef) => AddOnce(skillDefList, skillDef);

        public static bool AddSkillFamily(SkillFamily skillFamily) => AddOnce(skillFamilyList, skillFamily);

        public static bool AddEffect(GameObject effect) => AddOnce(effectList, effect);

        public static bool AddProjectile(GameObject projectile) => AddOnce(projectileList, projectile);

        public static bool AddBuffDef(BuffDef buffDef)
        {
            if (!AddOnce(buffDefList, buffDef))
            {
                return false;
            }
            BuffCatalog.Add(buffDef);
            return true;
        }

        // Returns the state's catalog index.
        public static int AddEntityState<T>(out bool wasAdded) where T : EntityState
        {
            wasAdded = AddOnce(entityStateList, typeof(T));
            return entityStateList.IndexOf(typeof(T));
        }

        private static bool AddOnce<T>(List<T> list, T item)
        {
            if (item == null || list.Contains(item))
            {
                return false;
            }
            list.Add(item);
            return true;
        }
    }

    public static class PrefabAPI
    {
        // A clone that is a prefab (an asset): none of its components run.
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject clone = UnityEngine.Object.InstantiateAsset(g, nameToSet);
            if (registerNetwork)
            {
                RegisterNetworkPrefab(clone);
            }
            return clone;
        }

        /// <summary>
        /// Does nothing here; in R2API this call registers the prefab with the game's networking so
        /// clients can spawn it.
        /// </summary>
        public static void RegisterNetworkPrefab(GameObject prefab)
        {
        }
    }

    public static class LanguageAPI
    {
        private static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

        public static void Add(string key, string value) => tokens[key] = value;

        // The text for a token, or the token itself when none was added.
        public static string GetString(string token) => token != null && tokens.TryGetValue(token, out string text) ? text : token;
    }

    public struct SkinDefInfo
    {
        public SkinDef[] BaseSkins;
        public Sprite Icon;
        public string NameToken;
        public UnlockableDef UnlockableDef;
        public GameObject RootObject;
        public CharacterModel.RendererInfo[] RendererInfos;
        public SkinDef.MeshReplacement[] MeshReplacements;
        public SkinDef.GameObjectActivation[] GameObjectActivations;
        public SkinDef.ProjectileGhostReplacement[] ProjectileGhostReplacements;
        public SkinDef.MinionSkinReplacement[] MinionSkinReplacements;
        public string Name;
    }

    public static class Skins
    {
        // Art is plain data: a blank icon (the colours are not drawn).
        public static Sprite CreateSkinIcon(Color top, Color right, Color bottom, Color left)
        {
            var texture = new Texture2D(128, 128) { name = "SkinIcon" };
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        public static SkinDef CreateNewSkinDef(SkinDefInfo skin)
        {
            // Only the name, root object and renderer infos are copied here; R2API's version also
            // fills in the base skins, icon, name token, unlockable and the replacement and
            // activation arrays from the info.
            SkinDef def = ScriptableObject.CreateInstance<SkinDef>();
            def.name = skin.Name;
            def.rootObject = skin.RootObject;
            def.rendererInfos = skin.RendererInfos;
            return def;
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel
    {
        NoNeedForSync,
        EveryoneMustHaveMod,
    }

    public enum VersionStrictness
    {
        DifferentModVersionsAreOk,
        EveryoneNeedSameModVersion,
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        /// <summary>
        /// Both arguments are dropped here; in R2API the attribute keeps them so its network
        /// compatibility check can read them.
        /// </summary>
        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness versionStrictness = VersionStrictness.EveryoneNeedSameModVersion)
        {
        }
    }

    public static class ReflectionHelper
    {
        // Writes an instance field (public or not) declared on the object's type or one of its bases.
        public static void SetFieldValue<T>(this object instance, string fieldName, T value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = instance.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(fieldName, flags);
                if (field != null)
                {
                    field.SetValue(instance, value);
                    return;
                }
            }
            throw new MissingFieldException(instance.GetType().FullName, fieldName);
        }
    }
}
