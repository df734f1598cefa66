// Stand-in for the game's addressable assets: plain, just the prefabs the plug-in reaches into, built in code.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.CharacterAI;
using RoR2.Projectile;
using RoR2.UI;
using Rewired.ComponentControls.Effects;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;
using Object = UnityEngine.Object;

namespace RoR2
{
    // Serves every key: the listed prefabs are built with the parts the plug-in uses, anything else is a blank
    // asset of the asked type named after the key. The same key gives the same object.
    internal static class GameAssets
    {
        static readonly Dictionary<(string, Type), object> cache = new Dictionary<(string, Type), object>();

        static readonly Dictionary<string, Func<GameObject>> builders = new Dictionary<string, Func<GameObject>>
        {
            ["RoR2/Base/Huntress/HuntressBody.prefab"] = HuntressBody,
            ["RoR2/Base/Huntress/HuntressMonsterMaster.prefab"] = () => Master("HuntressMonsterMaster", "RoR2/Base/Huntress/HuntressBody.prefab", 0),
            ["RoR2/Base/Drones/Drone2Body.prefab"] = Drone2Body,
            ["RoR2/Base/Drones/Drone2Master.prefab"] = () => Master("Drone2Master", "RoR2/Base/Drones/Drone2Body.prefab", 9),
            ["RoR2/Base/RoboBallBoss/RoboBallDelayKnockupProjectile.prefab"] = RoboBallDelayKnockupProjectile,
            ["RoR2/Base/UI/HUDSimple.prefab"] = HUDSimple,
            ["RoR2/Base/ElitePoison/UrchinSeekingProjectile.prefab"] = UrchinSeekingProjectile,
            ["RoR2/Base/Huntress/HuntressTrackingIndicator.prefab"] = HuntressTrackingIndicator,
            ["RoR2/Base/LunarSkillReplacements/MuzzleflashLunarNeedle.prefab"] = () => Effect("MuzzleflashLunarNeedle", 0.5f, "Flash", "Ring", "Sparks"),
            ["RoR2/Base/Treebot/SyringeGhost.prefab"] = SyringeGhost,
            ["RoR2/Base/artifactworld/mdlArtifactConcentricCircles.fbx"] = ConcentricCircles,
            ["RoR2/Base/Treebot/SyringeProjectile.prefab"] = () => Projectile("SyringeProjectile", 80f, typeof(ProjectileSingleTargetImpact)),
            ["RoR2/DLC1/FlyingVermin/VerminSpitImpactEffect.prefab"] = () => LitEffect("VerminSpitImpactEffect", "Ring, Mesh", "Goo", "LightShafts", "Chunks"),
            ["RoR2/DLC1/CritGlassesVoid/CritGlassesVoidExecuteEffect.prefab"] = () => Effect("CritGlassesVoidExecuteEffect", 1f, "Flash", "Ring", "Sparks"),
            ["RoR2/Base/Grandparent/GrandparentGravSphereGhost.prefab"] = GravSphereGhost,
            ["RoR2/Base/Grandparent/GrandparentGravSphere.prefab"] = GravSphere,
            ["RoR2/Base/ExplosivePotDestructible/ExplosivePotExplosion.prefab"] = () => Effect("ExplosivePotExplosion", 2f, "Flash", "Fire", "Smoke", "Debris", "Shockwave"),
            ["RoR2/DLC1/Assassin2/AssassinShurikenGhost.prefab"] = ShurikenGhost,
            ["RoR2/Base/Huntress/HuntressGlaiveOrbEffect.prefab"] = GlaiveOrbEffect,
            ["RoR2/DLC1/VoidRaidCrab/VoidRaidCrabMuzzleflashEyeMissiles.prefab"] = EyeMissilesMuzzleflash,
            ["RoR2/Base/Saw/Sawmerang.prefab"] = Sawmerang,
            ["RoR2/Base/Golem/TracerGolem.prefab"] = () => Effect("TracerGolem", 0.5f, "Tracer"),
            ["RoR2/Base/LemurianBruiser/LemurianBigFireball.prefab"] = () => Projectile("LemurianBigFireball", 40f, typeof(ProjectileImpactExplosion)),
            ["RoR2/DLC1/Railgunner/RailgunnerMineExplosion.prefab"] = () => LitEffect("RailgunnerMineExplosion", "SparksOut", "Flash, Colored", "Flash, White", "Sphere, Color", "Core"),
            ["RoR2/DLC1/MajorAndMinorConstruct/MegaConstructBubbleShield.prefab"] = BubbleShield,
            ["RoR2/Base/NearbyDamageBonus/DisplayDiamond.prefab"] = DisplayDiamond,
            ["RoR2/DLC1/EliteEarth/AffixEarthHealExplosion.prefab"] = () => Effect("AffixEarthHealExplosion", 2f, "Nova Sphere", "LightShafts"),
            ["RoR2/Base/Nullifier/NullifierDeathBombGhost.prefab"] = NullifierDeathBombGhost,
            ["RoR2/Base/Tooth/HealPack.prefab"] = HealPack,
        };

        internal static object Load(string key, Type type)
        {
            if (!cache.TryGetValue((key, type), out object asset))
            {
                // Unlike Addressables, which fails on a key it does not know, this stub resolves
                // every key. A key with no builder, or a listed key asked for as a type that a
                // GameObject is not, gets a blank asset named after the key.
                asset = type.IsAssignableFrom(typeof(GameObject)) && builders.TryGetValue(key, out var build) ? build() : Blank(type, key);
                cache[(key, type)] = asset;
            }
            return asset;
        }

        internal static Object Blank(Type type, string name)
        {
            if (type == typeof(GameObject))
            {
                return GameObject.NewAsset(name);
            }
            if (!typeof(Object).IsAssignableFrom(type))
            {
                return null;
            }
            Object asset;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var create = typeof(ScriptableObject).GetMethods().First(m => m.Name == nameof(ScriptableObject.CreateInstance) && m.IsGenericMethodDefinition);
                asset = (Object)create.MakeGenericMethod(type).Invoke(null, null);
            }
            else if (type == typeof(Sprite))
            {
                asset = Sprite.Create(new Texture2D { name = name }, new Rect(0f, 0f, 0f, 0f), new Vector2(0.5f, 0.5f));
            }
            else
            {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            asset.name = name;
            return asset;
        }

        // Hierarchy helpers shared with the bundle reader. Children are parented before their components are added,
        // so nothing on an asset ever wakes.
        internal static GameObject NewRoot(string name, bool rect = false)
        {
            return rect ? new GameObject(name, new RectTransform(), true) : GameObject.NewAsset(name);
        }

        internal static GameObject NewChild(GameObject parent, string name, bool rect = false)
        {
            GameObject go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        internal static Component Add(GameObject go, Type type)
        {
            Component component = go.AddComponent(type);
            if (component is Renderer renderer)
            {
                renderer.material = new Material { name = go.name };
            }
            return component;
        }

        static GameObject Root(string name, params Type[] components)
        {
            GameObject go = NewRoot(name);
            AddAll(go, components);
            return go;
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject go = NewChild(parent, name);
            AddAll(go, components);
            return go;
        }

        static void AddAll(GameObject go, Type[] components)
        {
            foreach (Type type in components)
            {
                Add(go, type);
            }
        }

        static GameObject Particles(GameObject parent, string name) => Child(parent, name, typeof(ParticleSystem), typeof(ParticleSystemRenderer));

        static T Get<T>(GameObject go) => go.GetComponent<T>();

        static GameObject LoadObject(string key) => (GameObject)Load(key, typeof(GameObject));

        static HurtBox Hurtbox(GameObject parent, string name, GameObject body, float radius)
        {
            GameObject go = Child(parent, name, typeof(HurtBox), typeof(SphereCollider));
            go.layer = LayerIndex.entityPrecise.intVal;
            go.transform.localPosition = new Vector3(0f, radius, 0f);
            Get<SphereCollider>(go).radius = radius;
            var hurtBox = Get<HurtBox>(go);
            hurtBox.healthComponent = Get<HealthComponent>(body);
            return hurtBox;
        }

        static EntityStateMachine Machine(EntityStateMachine machine, string customName, Type initial, Type main)
        {
            machine.customName = customName;
            if (initial != null)
            {
                machine.initialStateType = new SerializableEntityStateType(initial);
            }
            machine.mainStateType = new SerializableEntityStateType(main);
            return machine;
        }

        static void Stats(CharacterBody body, float health, float regen, float damage, float moveSpeed)
        {
            body.baseMaxHealth = health;
            body.levelMaxHealth = health * 0.3f;
            body.baseRegen = regen;
            body.levelRegen = regen * 0.2f;
            body.baseDamage = damage;
            body.levelDamage = damage * 0.2f;
            body.baseMoveSpeed = moveSpeed;
        }

        static GameObject HuntressBody()
        {
            GameObject root = Root("HuntressBody", typeof(NetworkIdentity), typeof(CharacterBody), typeof(HealthComponent), typeof(ModelLocator),
                typeof(EntityStateMachine), typeof(EntityStateMachine), typeof(CharacterDeathBehavior), typeof(NetworkStateMachine),
                typeof(SkillLocator), typeof(GenericSkill), typeof(GenericSkill), typeof(GenericSkill), typeof(GenericSkill),
                typeof(HuntressTracker), typeof(CharacterMotor), typeof(InputBankTest), typeof(TeamComponent), typeof(CameraTargetParams), typeof(SetStateOnHurt));
            Stats(Get<CharacterBody>(root), 90f, 1f, 12f, 7f);
            Get<HealthComponent>(root).health = 90f;

            // The body machine leaves its initial state unset: it starts in its main state.
            EntityStateMachine[] machines = root.GetComponents<EntityStateMachine>();
            Machine(machines[0], "Body", null, typeof(GenericCharacterMain));
            Machine(machines[1], "Weapon", typeof(Idle), typeof(Idle));
            Get<NetworkStateMachine>(root).stateMachines = machines;
            Get<CharacterDeathBehavior>(root).deathStateMachine = machines[0];

            GenericSkill[] skills = root.GetComponents<GenericSkill>();
            var skillLocator = Get<SkillLocator>(root);
            skillLocator.primary = skills[0];
            skillLocator.secondary = skills[1];
            skillLocator.utility = skills[2];
            skillLocator.special = skills[3];

            GameObject modelBase = Child(root, "ModelBase");
            GameObject model = Child(modelBase, "mdlHuntress", typeof(ChildLocator), typeof(CharacterModel), typeof(ModelSkinController),
                typeof(Animator), typeof(AimAnimator), typeof(AnimationEvents), typeof(HurtBoxGroup));
            var locator = Get<ModelLocator>(root);
            locator.modelBaseTransform = modelBase.transform;
            locator.modelTransform = model.transform;
            Get<Animator>(model).fireCurveStates = new[] { "FireSeekingShot", "ThrowGlaive" };

            var bow = Get<Renderer>(Child(model, "BowMesh", typeof(SkinnedMeshRenderer)));
            var mesh = Get<Renderer>(Child(model, "HuntressMesh", typeof(SkinnedMeshRenderer)));
            Child(model, "QuiverMesh", typeof(SkinnedMeshRenderer));
            Get<CharacterModel>(model).baseRendererInfos = new[]
            {
                new CharacterModel.RendererInfo { renderer = bow, defaultMaterial = bow.material },
                new CharacterModel.RendererInfo { renderer = mesh, defaultMaterial = mesh.material },
            };

            Child(model, "Muzzle").transform.localPosition = new Vector3(0f, 1.3f, 0.4f);
            Child(model, "Chest").transform.localPosition = new Vector3(0f, 1.4f, 0f);
            Child(model, "Stomach").transform.localPosition = new Vector3(0f, 1f, 0f);
            Child(model, "BowString");
            Child(model, "HuntressScarfMesh");
            Child(model, "ArrowDisplay");

            Get<HurtBoxGroup>(model).mainHurtBox = Hurtbox(model, "TempHurtbox", root, 0.8f);
            return root;
        }

        // A flyer: it has no character motor, so it does not fall.
        static GameObject Drone2Body()
        {
            GameObject root = Root("Drone2Body", typeof(NetworkIdentity), typeof(CharacterBody), typeof(HealthComponent), typeof(TeamComponent),
                typeof(ModelLocator), typeof(SkillLocator), typeof(GenericSkill), typeof(EntityStateMachine), typeof(EntityStateMachine),
                typeof(InputBankTest));
            Stats(Get<CharacterBody>(root), 150f, 1f, 10f, 17f);
            Get<HealthComponent>(root).health = 150f;
            EntityStateMachine[] machines = root.GetComponents<EntityStateMachine>();
            Machine(machines[0], "Body", null, typeof(GenericCharacterMain));
            Machine(machines[1], "Weapon", typeof(Idle), typeof(Idle));
            Get<SkillLocator>(root).primary = Get<GenericSkill>(root);

            GameObject modelBase = Child(root, "ModelBase");
            GameObject model = Child(modelBase, "mdlDrone2");
            var locator = Get<ModelLocator>(root);
            locator.modelBaseTransform = modelBase.transform;
            locator.modelTransform = model.transform;
            // Beside the model, so it outlives a model swap.
            Hurtbox(modelBase, "HurtBox", root, 0.6f);
            return root;
        }

        static GameObject Master(string name, string bodyKey, int skillDrivers)
        {
            GameObject root = Root(name, typeof(NetworkIdentity), typeof(CharacterMaster), typeof(Inventory), typeof(BaseAI), typeof(EntityStateMachine));
            Get<CharacterMaster>(root).bodyPrefab = LoadObject(bodyKey);
            Machine(Get<EntityStateMachine>(root), "AI", typeof(EntityStates.AI.Walker.Wander), typeof(EntityStates.AI.Walker.Wander));
            for (int i = 0; i < skillDrivers; i++)
            {
                root.AddComponent<AISkillDriver>().customName = "Driver" + i;
            }
            return root;
        }

        static GameObject RoboBallDelayKnockupProjectile()
        {
            GameObject root = Root("RoboBallDelayKnockupProjectile");
            Child(root, "Indicator");
            Child(root, "Impact");
            GameObject vfx = Child(root, "ChargeVFX");
            Particles(vfx, "Rings");
            Child(vfx, "PostProcess", typeof(PostProcessVolume));
            Child(vfx, "Point Light", typeof(Light), typeof(LightIntensityCurve), typeof(LightScaleFromParent));
            Particles(vfx, "Rings");
            foreach (string name in new[] { "SquareParticles", "3DDebris", "FloorDust", "HarshGlow", "SquareParticles, Big" })
            {
                Particles(vfx, name);
            }
            return root;
        }

        static GameObject HUDSimple()
        {
            GameObject root = Root("HUDSimple", typeof(HUD));
            GameObject panel = NewChild(root, "MainContainer", true);
            NewChild(NewChild(NewChild(panel, "SpringCanvas", true), "BottomRightCluster", true), "Scaler", true);
            Get<HUD>(root).mainUIPanel = panel;
            return root;
        }

        static GameObject Projectile(string name, float speed, params Type[] impact)
        {
            GameObject root = Root(name, typeof(NetworkIdentity), typeof(ProjectileController), typeof(ProjectileDamage), typeof(ProjectileSimple), typeof(TeamFilter));
            AddAll(root, impact);
            Get<ProjectileSimple>(root).desiredForwardSpeed = speed;
            return root;
        }

        static GameObject UrchinSeekingProjectile()
        {
            // Seeking: it steers toward the target it is fired at.
            return Projectile("UrchinSeekingProjectile", 40f, typeof(ProjectileSingleTargetImpact), typeof(ProjectileTargetComponent), typeof(ProjectileSteerTowardTarget));
        }

        static GameObject HuntressTrackingIndicator()
        {
            GameObject root = Root("HuntressTrackingIndicator", typeof(RotateAroundAxis));
            Child(Child(root, "Inner"), "Sprite", typeof(SpriteRenderer));
            Child(Child(root, "Outer"), "Sprite", typeof(SpriteRenderer));
            return root;
        }

        static GameObject Effect(string name, float duration, params string[] particles)
        {
            GameObject root = Root(name, typeof(EffectComponent), typeof(DestroyOnTimer));
            Get<DestroyOnTimer>(root).duration = duration;
            foreach (string particle in particles)
            {
                Particles(root, particle);
            }
            return root;
        }

        static GameObject LitEffect(string name, params string[] particles)
        {
            GameObject root = Effect(name, 1f, particles);
            Child(root, "Point Light", typeof(Light));
            return root;
        }

        static GameObject SyringeGhost()
        {
            GameObject root = Root("SyringeGhost", typeof(ProjectileGhostController));
            Child(root, "SyringeMesh", typeof(MeshFilter), typeof(MeshRenderer));
            Child(root, "Trail", typeof(TrailRenderer));
            Particles(root, "Particles");
            return root;
        }

        static GameObject ConcentricCircles()
        {
            GameObject root = Root("mdlArtifactConcentricCircles", typeof(MeshFilter), typeof(MeshRenderer));
            Get<MeshFilter>(root).mesh = new Mesh { name = "mdlArtifactConcentricCircles" };
            return root;
        }

        static GameObject GravSphereGhost()
        {
            GameObject root = Root("GrandparentGravSphereGhost", typeof(ProjectileGhostController), typeof(ObjectScaleCurve));
            Child(root, "Sphere", typeof(MeshFilter), typeof(MeshRenderer));
            Particles(root, "Swirl");
            Particles(root, "Flare");
            return root;
        }

        static GameObject GravSphere()
        {
            GameObject root = Root("GrandparentGravSphere");
            Child(root, "Indicator", typeof(MeshFilter), typeof(MeshRenderer));
            return root;
        }

        static GameObject ShurikenGhost()
        {
            GameObject root = Root("AssassinShurikenGhost", typeof(ProjectileGhostController));
            GameObject mesh = Child(root, "Shuriken", typeof(MeshFilter), typeof(MeshRenderer));
            Get<MeshFilter>(mesh).mesh = new Mesh { name = "mdlShuriken" };
            return root;
        }

        static GameObject GlaiveOrbEffect()
        {
            GameObject root = Root("HuntressGlaiveOrbEffect");
            GameObject glaive = Child(root, "Glaive");
            Child(glaive, "Blade", typeof(MeshFilter), typeof(MeshRenderer), typeof(RotateObject));
            Child(glaive, "Ring", typeof(MeshFilter), typeof(MeshRenderer));
            for (int i = 0; i < 3; i++)
            {
                Child(glaive, "Trail" + i, typeof(TrailRenderer));
            }
            return root;
        }

        static GameObject EyeMissilesMuzzleflash()
        {
            GameObject root = Root("VoidRaidCrabMuzzleflashEyeMissiles", typeof(EffectComponent), typeof(VFXAttributes), typeof(DestroyOnTimer));
            Get<DestroyOnTimer>(root).duration = 1f;
            Particles(root, "Flash");
            Particles(root, "Sparks");
            return root;
        }

        static GameObject Sawmerang()
        {
            GameObject root = Root("Sawmerang", typeof(NetworkIdentity), typeof(ProjectileController), typeof(ProjectileDamage), typeof(TeamFilter),
                typeof(ProjectileOverlapAttack), typeof(BoomerangProjectile), typeof(ProjectileDotZone), typeof(Rigidbody), typeof(HitBoxGroup));
            GameObject hitBox = Child(root, "Hitbox", typeof(HitBox));
            hitBox.transform.localScale = new Vector3(5.9f, 1.5f, 5.9f);
            var group = Get<HitBoxGroup>(root);
            group.groupName = "Saw";
            group.hitBoxes = new[] { Get<HitBox>(hitBox) };
            return root;
        }

        static GameObject BubbleShield()
        {
            GameObject root = Root("MegaConstructBubbleShield", typeof(NetworkIdentity), typeof(NetworkedBodyAttachment), typeof(TeamFilter));
            Child(root, "Bubble", typeof(MeshFilter), typeof(MeshRenderer));
            Child(root, "Collision", typeof(MeshCollider));
            return root;
        }

        static GameObject DisplayDiamond()
        {
            GameObject root = Root("DisplayDiamond", typeof(ModelPanelParameters));
            Child(root, "mdlDiamond", typeof(MeshRenderer));
            return root;
        }

        static GameObject NullifierDeathBombGhost()
        {
            GameObject root = Root("NullifierDeathBombGhost", typeof(ProjectileGhostController));
            Particles(root, "Sphere");
            return root;
        }

        static GameObject HealPack()
        {
            GameObject root = Root("HealPack", typeof(NetworkIdentity), typeof(TeamFilter));
            Child(root, "HealthPickup", typeof(HealthPickup));
            return root;
        }
    }
}
