// Stand-in for the game's monster AI (on a master): plain, just what the plug-in calls.
using EntityStates;
using EntityStates.AI.Walker;
using UnityEngine;

namespace RoR2.CharacterAI
{
    public class BaseAI : MonoBehaviour
    {
        public bool isHealer;
        public float enemyAttention;
        public float skillDriverUpdateTimer;

        public readonly Target currentEnemy = new Target();
        public readonly Target customTarget = new Target();
        public readonly LocalNavigator localNavigator = new LocalNavigator();

        // The master's "AI" state machine (added with a Wander main state when the master has none).
        public EntityStateMachine stateMachine { get; private set; }

        // What the AI was last told: its goal (read-only).
        public Vector3? goalPosition { get; private set; }

        public CharacterMaster master => GetComponent<CharacterMaster>();
        public CharacterBody body => master ? master.GetBody() : null;
        public SkillLocator bodySkillLocator => body ? body.skillLocator : null;

        public void SetGoalPosition(Vector3? position)
        {
            goalPosition = position;
        }

        /// <summary>
        /// Does nothing here; in the game this makes the evaluation the AI's active skill driver,
        /// which then steers its movement and skill inputs.
        /// </summary>
        public void BeginSkillDriver(SkillDriverEvaluation evaluation)
        {
        }

        // Takes the nearest living body of another team when there is no current enemy.
        public void ForceAcquireNearestEnemyIfNoCurrentEnemy()
        {
            if (currentEnemy.gameObject)
            {
                return;
            }
            CharacterBody self = body;
            Vector3 origin = self ? self.corePosition : transform.position;
            TeamIndex team = self && self.teamComponent ? self.teamComponent.teamIndex : master ? master.teamIndex : TeamIndex.None;
            CharacterBody nearest = null;
            float best = float.PositiveInfinity;
            foreach (GameObject go in World.Live)
            {
                CharacterBody other = go.GetComponent<CharacterBody>();
                if (!other || other == self || !other.healthComponent || !other.healthComponent.alive)
                {
                    continue;
                }
                if (other.teamComponent && other.teamComponent.teamIndex == team)
                {
                    continue;
                }
                float d = (other.corePosition - origin).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    nearest = other;
                }
            }
            currentEnemy.gameObject = nearest ? nearest.gameObject : null;
        }

        private void Awake()
        {
            stateMachine = EntityStateMachine.FindByCustomName(gameObject, "AI");
            if (!stateMachine)
            {
                stateMachine = gameObject.AddComponent<EntityStateMachine>();
                stateMachine.customName = "AI";
                stateMachine.initialStateType = new SerializableEntityStateType(typeof(Wander));
                stateMachine.mainStateType = new SerializableEntityStateType(typeof(Wander));
            }
        }

        /// <summary>
        /// Only counts the timer down here; the game's BaseAI also picks a new skill driver when
        /// the timer runs out and feeds the body its inputs.
        /// </summary>
        private void FixedUpdate()
        {
            skillDriverUpdateTimer -= Time.fixedDeltaTime;
        }

        public class Target
        {
            public GameObject gameObject { get; set; }
            private CharacterBody characterBody => gameObject ? gameObject.GetComponent<CharacterBody>() : null;
            public HealthComponent healthComponent => gameObject ? gameObject.GetComponent<HealthComponent>() : null;
            public HurtBox mainHurtBox => characterBody ? characterBody.mainHurtBox : null;

            public void Reset()
            {
                gameObject = null;
            }
        }

        public struct SkillDriverEvaluation
        {
            public AISkillDriver dominantSkillDriver;
            public Target target;
            public Target aimTarget;
            public float separationSqrMagnitude;
        }
    }

    public class LocalNavigator
    {
        public Vector3 targetPosition;
    }

    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType
        {
            CurrentEnemy
        }

        public enum AimType
        {
            AtCurrentEnemy
        }

        public enum MovementType
        {
            ChaseMoveTarget,
            StrafeMovetarget
        }

        public string customName;
        public TargetType moveTargetType;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public AimType aimType;
        public float maxTargetHealthFraction = float.PositiveInfinity;
        public float driverUpdateTimerOverride = -1f;
        public bool requireSkillReady;
        public bool selectionRequiresTargetLoS;
        public MovementType movementType;
        public float moveInputScale = 1f;
    }
}
