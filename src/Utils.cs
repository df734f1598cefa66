/*
 * Static helpers for building this mod's content. They set up effect prefabs (pooling, timers,
 * registration), add scale and rotation components, create skill and buff definitions registered
 * through ContentAddition, clone display models, make sprites and skin info, copy components by
 * reflection, search loaded objects by name, add hitboxes, and clone base-game materials with new
 * textures.
 */
using EntityStates;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using RoR2.Skills;
using R2API;
using System.Linq.Expressions;
using Rewired.ComponentControls.Effects;
using System.Reflection;

namespace Xenologist
{
    class Utils
    {
        /// <summary>
        /// Adds VFXAttributes when it is missing, then sets both flags so instances of this effect
        /// are neither pooled nor culled from a pool.
        /// </summary>
        internal static void DisablePooling(GameObject obj)
        {
            var vfx = obj.GetComponent<VFXAttributes>();
            if (!vfx)
            {
                vfx = obj.AddComponent<VFXAttributes>();
            }
            vfx.DoNotCullPool = true;
            vfx.DoNotPool = true;
        }
        /// <summary>
        /// The curve is linear from 0 to 1, so the target grows from zero to full size over
        /// timeMax. With useOverallCurveOnly set, that one curve drives every axis.
        /// </summary>
        public static ObjectScaleCurve AddScaleComponent(GameObject target, float timeMax)
        {
            var curve = target.AddComponent<ObjectScaleCurve>();
            curve.useOverallCurveOnly = true;
            curve.timeMax = timeMax;
            curve.overallCurve = AnimationCurve.Linear(0, 0, 1, 1);
            return curve;
        }
        /// <summary>
        /// The Fast speed mode makes fastRotationSpeed the rate that is used, so the caller's speed
        /// takes effect.
        /// </summary>
        public static RotateAroundAxis AddRotationComponent(GameObject target, float speed, RotateAroundAxis.RotationAxis axis)
        {
            var rotator = target.AddComponent<RotateAroundAxis>();
            rotator.speed = RotateAroundAxis.Speed.Fast;
            rotator.fastRotationSpeed = speed;
            rotator.rotateAroundAxis = axis;
            return rotator;
        }

        /// <summary>
        /// Builds an XenoSkillDef, so the sample-based execute checks apply, and runs it on the
        /// "Weapon" state machine. Each use needs, consumes and recharges one stock. The cooldown
        /// starts only when the skill ends, and a new assignment refills every stock. Sprinting
        /// never cancels the skill, while cancelSprint decides whether activation stops a sprint.
        /// nameKey becomes both the skill name and the name token, and XenoSkillDef compares that
        /// token to recognise the utility skill. The def is registered before it is returned.
        /// </summary>
        public static SkillDef NewSpecialSkillDef(SerializableEntityStateType s, int stocks, float cd, bool cancelSprint, Sprite icon, string nameKey, string descKey)
        {
            var skillDef = ScriptableObject.CreateInstance<XenoSkillDef>();
            skillDef.activationState = s;
            skillDef.activationStateMachineName = "Weapon";
            skillDef.baseMaxStock = stocks;
            skillDef.baseRechargeInterval = cd;
            skillDef.beginSkillCooldownOnSkillEnd = true;
            skillDef.canceledFromSprinting = false;
            skillDef.fullRestockOnAssign = true;
            skillDef.interruptPriority = InterruptPriority.Skill;
            skillDef.isCombatSkill = true;
            skillDef.mustKeyPress = true;
            skillDef.cancelSprintingOnActivation = cancelSprint;
            skillDef.rechargeStock = 1;
            skillDef.requiredStock = 1;
            skillDef.stockToConsume = 1;
            skillDef.icon = icon;
            skillDef.skillDescriptionToken = descKey;
            skillDef.skillName = nameKey;
            skillDef.skillNameToken = nameKey;
            ContentAddition.AddSkillDef(skillDef);
            return skillDef;
        }
        /// <summary>
        /// Creates a buff from the given flags and colour and registers it with ContentAddition
        /// before returning it.
        /// </summary>
        public static BuffDef NewBuffDef(string name, bool stack, bool hidden, Sprite sprite, Color color, bool isDebuff = false)
        {
            var def = ScriptableObject.CreateInstance<BuffDef>();
            def.name = name;
            def.canStack = stack;
            def.isHidden = hidden;
            def.iconSprite = sprite;
            def.buffColor = color;
            def.isDebuff = isDebuff;
            ContentAddition.AddBuffDef(def);
            return def;
        }
        /// <summary>
        /// Clones the model without network registration. Each base renderer's default material
        /// gets its shader keywords cleared and an emission power of 2. Child objects named
        /// BowString, HuntressScarfMesh or ArrowDisplay are deactivated, so those parts are hidden
        /// on the display.
        /// </summary>
        public static GameObject NewDisplayModel(GameObject model, string name)
        {
            GameObject newModel = PrefabAPI.InstantiateClone(model, name, false);
            CharacterModel characterModel = newModel.GetComponentInChildren<CharacterModel>();
            CharacterModel.RendererInfo[] rendererInfos = characterModel.baseRendererInfos;
            for (int i = 0; i < rendererInfos.Length; i++)
            {
                rendererInfos[i].defaultMaterial.shaderKeywords = null;
                rendererInfos[i].defaultMaterial.SetFloat("_EmPower", 2);
            }
            foreach (Transform t in newModel.GetComponentsInChildren<Transform>())
            {
                if (t.name is "BowString" or "HuntressScarfMesh" or "ArrowDisplay")
                    t.gameObject.SetActive(false);
            }
            return newModel;
        }
        /// <summary>
        /// Uses the whole texture with a centred pivot at 128 pixels per unit.
        /// CreateSpriteFromTexture below uses Unity's default of 100 and returns null for a missing
        /// texture.
        /// </summary>
        internal static Sprite CreateSprite(Texture2D tex)
        {
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), 128);
        }
        /// <summary>
        /// Every skinned mesh renderer gets an activation entry. Only those named exactly
        /// objectToEnable are switched on and the rest are switched off. The icon is loaded from
        /// the asset bundle under that same name. Base skins, minion and projectile replacements,
        /// and mesh replacements are all empty, and no unlockable is required.
        /// </summary>
        internal static SkinDefInfo CreateNewSkinDefInfo(SkinnedMeshRenderer[] childList, GameObject rootObject, string skinName, string objectToEnable, CharacterModel.RendererInfo[] rendererInfos)
        {
            SkinDefInfo baseSkinDefInfo = default(SkinDefInfo);
            baseSkinDefInfo.BaseSkins = Array.Empty<SkinDef>();
            baseSkinDefInfo.MinionSkinReplacements = new SkinDef.MinionSkinReplacement[0];
            baseSkinDefInfo.ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0];
            List<SkinDef.GameObjectActivation> gameObjectActivation = new List<SkinDef.GameObjectActivation>();
            foreach (SkinnedMeshRenderer skinnedMeshRenderer in childList)
            {
                var activation = new SkinDef.GameObjectActivation
                {
                    gameObject = skinnedMeshRenderer.gameObject
                };
                if (skinnedMeshRenderer.name == objectToEnable)
                {
                    activation.shouldActivate = true;
                }
                else
                {
                    activation.shouldActivate = false;
                }
                gameObjectActivation.Add(activation);
            }
            baseSkinDefInfo.GameObjectActivations = gameObjectActivation.ToArray();
            baseSkinDefInfo.Icon = Assets.MainAssetBundle.LoadAsset<Sprite>(objectToEnable);
            baseSkinDefInfo.MeshReplacements = new SkinDef.MeshReplacement[0];
            baseSkinDefInfo.Name = skinName;
            baseSkinDefInfo.NameToken = skinName;
            baseSkinDefInfo.RendererInfos = rendererInfos;
            baseSkinDefInfo.RootObject = rootObject;
            baseSkinDefInfo.UnlockableDef = null;
            return baseSkinDefInfo;
        }
        /// <summary>
        /// The new component is added with the original's runtime type, and every public field is
        /// copied from the original. Properties and non-public fields are not copied.
        /// </summary>
        internal static T CopyComponent<T>(T original, GameObject destination) where T : Component
        {
            System.Type type = original.GetType();
            Component copy = destination.AddComponent(type);
            System.Reflection.FieldInfo[] fields = type.GetFields();
            foreach (System.Reflection.FieldInfo field in fields)
            {
                field.SetValue(copy, field.GetValue(original));
            }
            return copy as T;
        }
        public static Sprite CreateSpriteFromTexture(Texture2D texture)
        {
            if (texture)
            {
                return Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            return null;
        }




        /// <summary>
        /// Scans every loaded Transform, inactive ones included, on each call. Objects with any
        /// hide flag are skipped. The first exact name match is returned, or null if none matches.
        /// </summary>
        public static GameObject FindInActiveObjectByName(string name)
        {
            Transform[] objs = Resources.FindObjectsOfTypeAll<Transform>();
            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i].hideFlags == HideFlags.None)
                {
                    if (objs[i].name == name)
                    {
                        return objs[i].gameObject;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The child is placed at the parent's origin with the given scale, on the projectile
        /// layer. Each call adds a new HitBoxGroup to the parent holding only this hitbox, with a
        /// group name equal to the object's name.
        /// </summary>
        public static GameObject CreateHitbox(string name, Transform parent, Vector3 scale)
        {
            var obj = new GameObject(name);
            obj.transform.SetParent(parent);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = scale;
            var group = parent.gameObject.AddComponent<HitBoxGroup>();
            var hit = obj.AddComponent<HitBox>();
            obj.layer = LayerIndex.projectile.intVal;
            group.hitBoxes = new HitBox[] { hit };
            group.groupName = name;
            return obj;
        }
        /// <summary>
        /// Each required component is added only when missing. An existing DestroyOnTimer keeps its
        /// own duration, and an existing VFXAttributes keeps its priority. The EffectComponent
        /// settings below are always overwritten. The index is left Invalid, and the effect is then
        /// registered with ContentAddition.
        /// </summary>
        internal static void RegisterEffect(GameObject effect, float duration, string soundName = "", bool parentToReferencedTransform = true, bool positionAtReferencedTransform = true)
        {
            EffectComponent effectComp = effect.GetComponent<EffectComponent>();
            if (!effectComp)
            {
                effectComp = effect.AddComponent<EffectComponent>();
            }
            if (!effect.GetComponent<DestroyOnTimer>())
            {
                var destroyTimer = effect.AddComponent<DestroyOnTimer>();
                destroyTimer.duration = duration;
            }
            if (!effect.GetComponent<UnityEngine.Networking.NetworkIdentity>())
            {
                effect.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            }
            if (!effect.GetComponent<VFXAttributes>())
            {
                var vfx = effect.AddComponent<VFXAttributes>();
                vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            }
            effectComp.applyScale = false;
            effectComp.effectIndex = EffectIndex.Invalid;
            effectComp.parentToReferencedTransform = parentToReferencedTransform;
            effectComp.positionAtReferencedTransform = positionAtReferencedTransform;
            effectComp.soundName = soundName;
            ContentAddition.AddEffect(effect);
        }
        /// <summary>
        /// Clones the first base renderer material of the Commando body. The clone gets a white
        /// tint and the given texture, with emission and the normal map cleared, so only the
        /// texture shows.
        /// </summary>
        public static Material InstantiateMaterial(Texture tex)
        {
            var mat = UnityEngine.Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial);
            if (mat)
            {
                mat.SetColor("_Color", Color.white);
                mat.SetTexture("_MainTex", tex);
                mat.SetColor("_EmColor", Color.black);
                mat.SetFloat("_EmPower", 0f);
                mat.SetTexture("_EmTex", null);
                mat.SetFloat("_NormalStrength", 1f);
                mat.SetTexture("_NormalTex", null);
                return mat;
            }
            return mat;
        }
        /// <summary>
        /// Works the same way, but starts from the Huntress material and applies the caller's
        /// emission colour, power and texture.
        /// </summary>
        public static Material InstantiateMaterial(Texture tex, Color emColor, float emPower, Texture emTex)
        {
            var mat = UnityEngine.Object.Instantiate(Prefabs.Load<Material>("RoR2/Base/Huntress/matHuntress.mat"));
            if (mat)
            {
                mat.SetColor("_Color", Color.white);
                mat.SetTexture("_MainTex", tex);
                mat.SetColor("_EmColor", emColor);
                mat.SetFloat("_EmPower", emPower);
                mat.SetTexture("_EmTex", emTex);
                mat.SetFloat("_NormalStrength", 1f);
                mat.SetTexture("_NormalTex", null);
                return mat;
            }
            return mat;
        }
        /// <summary>
        /// Uses the same search as FindInActiveObjectByName, but over loaded materials: hidden
        /// objects are skipped and the first exact name match is returned, or null.
        /// </summary>
        public static Material FindMaterial(string name)
        {
            Material[] objs = Resources.FindObjectsOfTypeAll<Material>();
            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i].hideFlags == HideFlags.None)
                {
                    if (objs[i].name == name)
                    {
                        return objs[i];
                    }
                }
            }
            return null;
        }
    }
}
