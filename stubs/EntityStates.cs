// Stand-in for the game's entity states: plain, just what the plug-in calls.
using System;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }

    public struct SerializableEntityStateType
    {
        public Type stateType;

        public SerializableEntityStateType(Type stateType)
        {
            this.stateType = stateType;
        }

        // A fresh state of the stored type (null when no type is stored).
        public EntityState Instantiate() => stateType == null ? null : (EntityState)Activator.CreateInstance(stateType, true);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => gameObject ? gameObject.transform : null;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CameraTargetParams cameraTargetParams => GetComponent<CameraTargetParams>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public bool isAuthority => Util.HasEffectiveAuthority(gameObject);

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
        }

        public virtual void Update()
        {
        }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public T GetComponent<T>()
        {
            GameObject go = gameObject;
            return go ? go.GetComponent<T>() : default;
        }

        public Ray GetAimRay()
        {
            InputBankTest bank = inputBank;
            if (bank)
            {
                return new Ray(bank.aimOrigin, bank.aimDirection);
            }
            return new Ray(transform.position, transform.forward);
        }

        public Transform GetModelTransform()
        {
            ModelLocator locator = modelLocator;
            return locator ? locator.modelTransform : null;
        }

        public Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }

        public Transform FindModelChild(string childName)
        {
            Transform model = GetModelTransform();
            ChildLocator locator = model ? model.GetComponent<ChildLocator>() : null;
            return locator ? locator.FindChild(childName) : null;
        }

        public void PlayAnimation(string layerName, string animationStateName)
        {
            Animator animator = GetModelAnimator();
            if (animator)
            {
                animator.Play(animationStateName, 0f);
            }
        }

        /// <summary>
        /// The layer and the playback-rate parameter are ignored in this stub; the game plays on
        /// the named layer and sets the rate from the duration.
        /// </summary>
        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transitionDuration = 0f)
        {
            Animator animator = GetModelAnimator();
            if (animator)
            {
                animator.Play(animationStateName, duration);
            }
        }

        /// <summary>
        /// Plays at once in this stub with no blend; the game crossfades over the given duration.
        /// </summary>
        public void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            if (animator)
            {
                animator.Play(animationStateName, 0f);
            }
        }

        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            if (animator)
            {
                animator.Play(animationStateName, duration);
            }
        }

        public static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
    }

    public class BaseState : EntityState
    {
        public float attackSpeedStat = 1f;
        public float damageStat;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (body)
            {
                attackSpeedStat = body.attackSpeed;
                damageStat = body.damage;
            }
        }

        public bool RollCrit()
        {
            CharacterBody body = characterBody;
            return body && body.RollCrit();
        }

        /// <summary>
        /// Empty in this stub; the game keeps the body in aim mode for the duration.
        /// </summary>
        public void StartAimMode(float duration, bool snap)
        {
        }

        /// <summary>
        /// Empty in this stub; the game kicks the camera within the given ranges.
        /// </summary>
        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
        }

        public void SmallHop(CharacterMotor motor, float verticalSpeed)
        {
            if (motor)
            {
                motor.Motor.ForceUnground();
                motor.velocity = new Vector3(motor.velocity.x, verticalSpeed, motor.velocity.z);
            }
        }
    }

    public class BaseSkillState : BaseState
    {
        // The skill slot whose def started this state (set by SkillDef.OnExecute).
        public GenericSkill activatorSkillSlot;
    }

    public class Idle : EntityState
    {
    }

    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
            {
                return;
            }
            SkillLocator skills = skillLocator;
            InputBankTest bank = inputBank;
            if (!skills || !bank)
            {
                return;
            }
            Press(skills.primary, bank.skill1);
            Press(skills.secondary, bank.skill2);
            Press(skills.utility, bank.skill3);
            Press(skills.special, bank.skill4);
        }

        static void Press(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (!skill || button == null || !skill.skillDef)
            {
                return;
            }
            if (skill.skillDef.mustKeyPress ? button.justPressed : button.down)
            {
                skill.ExecuteIfReady();
            }
        }
    }
}

namespace EntityStates.Commando
{
    public class DeathState : BaseState
    {
    }
}

namespace EntityStates.AI.Walker
{
    public class Wander : BaseState
    {
        public BaseAI ai;
        public float lookTimer;
        public Vector3? targetPosition;

        public override void OnEnter()
        {
            base.OnEnter();
            ai = GetComponent<BaseAI>();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            lookTimer -= Time.fixedDeltaTime;
        }
    }
}

namespace EntityStates.BrotherMonster.Weapon
{
    public class FireLunarShards
    {
        public static string fireSound = "Play_FireLunarShards";
    }
}

namespace EntityStates.VoidInfestor
{
    public class Infest
    {
        public static GameObject successfulInfestEffectPrefab = GameObject.NewAsset("InfestSuccessEffect");
    }
}

namespace EntityStates.Huntress
{
    public class ArrowRain
    {
        public static GameObject areaIndicatorPrefab = MakeIndicator();

        static GameObject MakeIndicator()
        {
            GameObject root = GameObject.NewAsset("ArrowRainIndicator");
            GameObject mesh = GameObject.NewAsset("IndicatorMesh");
            mesh.transform.SetParent(root.transform, false);
            mesh.AddComponent<MeshRenderer>();
            return root;
        }
    }
}

namespace EntityStates.Mage.Weapon
{
    public class PrepWall
    {
        public static string prepWallSoundString = "Play_PrepWall";
        public static string fireSoundString = "Play_PrepWall_fire";
    }
}

namespace EntityStates.NewtMonster
{
    public class KickFromShop
    {
        public static string stompSoundString = "Play_KickFromShop_stomp";
    }
}
