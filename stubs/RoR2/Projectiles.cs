// Stand-in for the game's projectiles: plain movement and touch tests, just what the plug-in calls.
using System.Collections.Generic;
using System.Linq;
using RoR2.Audio;
using UnityEngine;

namespace RoR2.Projectile
{
    /// <summary>
    /// Projectiles here are made only on this machine: firing instantiates the prefab and fills in
    /// owner, damage, team and target, and no NetworkServer.Spawn is called, unlike the game's
    /// manager; after that the controller, the motion helper and the impact behaviours move, touch
    /// and end them.
    /// </summary>
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public GameObject target;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo? damageTypeOverride;
        public ProcChainMask procChainMask;
        public bool useFuseOverride;
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance { get; } = new ProjectileManager();

        public void FireProjectile(FireProjectileInfo info)
        {
            // The info's proc chain mask and fuse flag go unused here, and no speed override is
            // passed; the game's manager carries those over to the projectile.
            Spawn(info.projectilePrefab, info.position, info.rotation, info.owner, info.damage, info.force, info.crit,
                info.damageColorIndex, info.target, -1f, info.damageTypeOverride);
        }

        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f, DamageTypeCombo? damageType = null)
        {
            Spawn(prefab, position, rotation, owner, damage, force, crit, damageColorIndex, target, speedOverride, damageType);
        }

        private static void Spawn(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex, GameObject target, float speedOverride, DamageTypeCombo? damageType)
        {
            GameObject go = Object.Instantiate(prefab, position, rotation);
            Need<ProjectileController>(go).owner = owner;
            ProjectileDamage pd = Need<ProjectileDamage>(go);
            pd.damage = damage;
            pd.force = force;
            pd.crit = crit;
            pd.damageColorIndex = damageColorIndex;
            if (damageType.HasValue)
            {
                pd.damageType = damageType.Value;
            }
            Need<TeamFilter>(go).teamIndex = TeamComponent.GetObjectTeam(owner);
            ProjectileSimple simple = go.GetComponent<ProjectileSimple>();
            if (simple && speedOverride > 0f)
            {
                simple.desiredForwardSpeed = speedOverride;
            }
            if (target)
            {
                Need<ProjectileTargetComponent>(go).target = target.transform;
            }
        }

        /// <summary>
        /// The game expects these components on the prefab; this stub adds any that are missing, so
        /// a bare prefab still fires.
        /// </summary>
        private static T Need<T>(GameObject go) where T : Component
        {
            T c = go.GetComponent<T>();
            return c ? c : go.AddComponent<T>();
        }
    }

    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
        public Vector3 estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    /// <summary>
    /// Owner, ghost and touches: after each step's movement the path since the last step is swept against live
    /// solid world and hurtbox colliders (not the owner's); the first touch goes to every impact behaviour, once.
    /// </summary>
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public GameObject ghostPrefab;
        public object ghostPrefabAddress;
        public bool allowPrediction = true;
        public LoopSoundDef flightSoundLoop;

        public ProjectileGhostController ghost { get; private set; }

        private const float TouchRadius = 0.25f;

        private Vector3 lastPosition;
        private bool impacted;
        private bool destroyRequested;

        private void Awake()
        {
            lastPosition = transform.position;
        }

        private void Start()
        {
            if (ghostPrefab)
            {
                GameObject ghostObject = Instantiate(ghostPrefab, transform.position, transform.rotation);
                ghost = ghostObject.GetComponent<ProjectileGhostController>();
                if (!ghost)
                {
                    ghost = ghostObject.AddComponent<ProjectileGhostController>();
                }
                ghost.projectileTransform = transform;
            }
        }

        /// <summary>
        /// The game reports touches from Unity collision and trigger events; this stub instead
        /// sweeps the path moved since the last frame with a fixed 0.25 radius and reports only the
        /// nearest touch, and only once per projectile.
        /// </summary>
        private void Update()
        {
            Vector3 from = lastPosition;
            lastPosition = transform.position;
            if (impacted)
            {
                return;
            }
            Vector3 path = lastPosition - from;
            float length = path.magnitude;
            Vector3 direction = length > 1e-6f ? path / length : transform.forward;
            Collider nearest = null;
            float nearestDistance = 0f;
            Vector3 nearestNormal = Vector3.zero;
            foreach (Collider c in Physics.Colliders(LayerIndex.world.mask | LayerIndex.entityPrecise.mask))
            {
                if (c.isTrigger || Ignores(c) || !c.Raycast(from, direction, length, TouchRadius, out float d, out Vector3 n))
                {
                    continue;
                }
                if (!nearest || d < nearestDistance)
                {
                    nearest = c;
                    nearestDistance = d;
                    nearestNormal = n;
                }
            }
            if (nearest)
            {
                impacted = true;
                var info = new ProjectileImpactInfo
                {
                    collider = nearest,
                    estimatedPointOfImpact = nearest.ClosestPoint(from + direction * nearestDistance),
                    estimatedImpactNormal = nearestNormal
                };
                foreach (IProjectileImpactBehavior behaviour in GetComponents<IProjectileImpactBehavior>())
                {
                    behaviour.OnProjectileImpact(info);
                }
                if (destroyRequested)
                {
                    Destroy(gameObject);
                }
            }
        }

        /// <summary>Own, owner's and dead bodies' colliders are never touched.</summary>
        private bool Ignores(Collider c)
        {
            if (Within(c.transform, transform) || (owner && Within(c.transform, owner.transform)))
            {
                return true;
            }
            HurtBox h = c.GetComponent<HurtBox>();
            return h && (!h.healthComponent || !h.healthComponent.alive || (owner && h.healthComponent.gameObject == owner));
        }

        private static bool Within(Transform t, Transform root)
        {
            for (; !(t is null); t = t.parent)
            {
                if (t == root)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Impact behaviours ask for the end here, so every behaviour still sees the projectile.</summary>
        internal void DestroyAfterImpact()
        {
            destroyRequested = true;
        }

        private void OnDestroy()
        {
            if (ghost)
            {
                Destroy(ghost.gameObject);
            }
        }
    }

    public class ProjectileGhostController : MonoBehaviour
    {
        internal Transform projectileTransform;

        private void Update()
        {
            if (!projectileTransform)
            {
                return;
            }
            transform.position = projectileTransform.position;
            transform.rotation = projectileTransform.rotation;
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    public class ProjectileTargetComponent : MonoBehaviour
    {
        public Transform target;
    }

    /// <summary>Moves along its forward each step (the forward at launch unless updateAfterFiring); ends after its lifetime.</summary>
    public class ProjectileSimple : MonoBehaviour
    {
        public bool updateAfterFiring;
        public float desiredForwardSpeed = 10f;
        public float lifetime = 5f;

        private Vector3 launchDirection;
        private float age;

        private void Start()
        {
            launchDirection = transform.forward;
        }

        private void FixedUpdate()
        {
            Vector3 direction = updateAfterFiring ? transform.forward : launchDirection;
            ProjectileMotion.Move(this, direction * desiredForwardSpeed);
            age += Time.fixedDeltaTime;
            if (age >= lifetime)
            {
                Destroy(gameObject);
            }
        }
    }

    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
        public float rotationSpeed = 90f;

        private void FixedUpdate()
        {
            ProjectileTargetComponent targetComponent = GetComponent<ProjectileTargetComponent>();
            if (!targetComponent || !targetComponent.target)
            {
                return;
            }
            Vector3 forward = transform.forward;
            Vector3 wanted = (targetComponent.target.position - transform.position).normalized;
            float angle = Vector3.Angle(forward, wanted);
            float step = rotationSpeed * Time.fixedDeltaTime;
            if (wanted == Vector3.zero || angle < 1e-3f)
            {
                return;
            }
            if (angle <= step)
            {
                transform.forward = wanted;
                return;
            }
            Vector3 across = (wanted - forward * Vector3.Dot(wanted, forward)).normalized;
            float radians = step * Mathf.Deg2Rad;
            transform.forward = forward * Mathf.Cos(radians) + across * Mathf.Sin(radians);
        }
    }

    public class ProjectileSingleTargetImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public GameObject impactEffect;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            HurtBox h = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            ProjectileDamage pd = GetComponent<ProjectileDamage>();
            ProjectileController controller = GetComponent<ProjectileController>();
            TeamFilter filter = GetComponent<TeamFilter>();
            if (h && h.healthComponent && pd && FriendlyFireManager.ShouldDirectHitProceed(h.healthComponent, filter ? filter.teamIndex : TeamIndex.None))
            {
                h.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = controller ? controller.owner : null,
                    inflictor = gameObject,
                    damage = pd.damage,
                    crit = pd.crit,
                    damageType = pd.damageType,
                    damageColorIndex = pd.damageColorIndex,
                    position = impactInfo.estimatedPointOfImpact,
                    force = transform.forward * pd.force,
                });
            }
            if (impactEffect)
            {
                EffectManager.SimpleImpactEffect(impactEffect, impactInfo.estimatedPointOfImpact, impactInfo.estimatedImpactNormal, true);
            }
            // Any touch, world or body, ends the projectile here; the game's version has settings
            // for whether a world hit or a spent projectile is destroyed.
            ProjectileMotion.End(this);
        }
    }

    public class ProjectileImpactExplosion : MonoBehaviour, IProjectileImpactBehavior
    {
        public GameObject impactEffect;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public float blastRadius = 8f;

        /// <summary>
        /// Detonates at once with the projectile's full damage and a proc coefficient of 1; the
        /// game's explosion can scale damage by a blast coefficient, set its own proc coefficient
        /// and wait out a lifetime after impact.
        /// </summary>
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            ProjectileDamage pd = GetComponent<ProjectileDamage>();
            ProjectileController controller = GetComponent<ProjectileController>();
            TeamFilter filter = GetComponent<TeamFilter>();
            Vector3 point = impactInfo.estimatedPointOfImpact;
            if (pd)
            {
                new BlastAttack
                {
                    attacker = controller ? controller.owner : null,
                    inflictor = gameObject,
                    teamIndex = filter ? filter.teamIndex : TeamIndex.None,
                    position = point,
                    radius = blastRadius,
                    falloffModel = falloffModel,
                    baseDamage = pd.damage,
                    baseForce = pd.force,
                    crit = pd.crit,
                    damageType = pd.damageType,
                    damageColorIndex = pd.damageColorIndex,
                    procCoefficient = 1f
                }.Fire();
            }
            if (impactEffect)
            {
                EffectManager.SpawnEffect(impactEffect, new EffectData { origin = point, scale = blastRadius }, true);
            }
            ProjectileMotion.End(this);
        }
    }

    /// <summary>Fires an overlap attack from its hit boxes every step.</summary>
    public class ProjectileOverlapAttack : MonoBehaviour
    {
        public float damageCoefficient = 1f;
        public GameObject impactEffect;
        public OverlapAttack attack;

        private void Start()
        {
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage pd = GetComponent<ProjectileDamage>();
            TeamFilter filter = GetComponent<TeamFilter>();
            HitBoxGroup group = GetComponentInChildren<HitBoxGroup>();
            if (!group)
            {
                group = gameObject.AddComponent<HitBoxGroup>();
                group.hitBoxes = GetComponentsInChildren<HitBox>();
            }
            attack = new OverlapAttack
            {
                attacker = controller ? controller.owner : null,
                inflictor = gameObject,
                teamIndex = filter ? filter.teamIndex : TeamIndex.None,
                damage = pd ? pd.damage * damageCoefficient : 0f,
                isCrit = pd && pd.crit,
                damageType = pd ? pd.damageType : default,
                damageColorIndex = pd ? pd.damageColorIndex : default,
                forceVector = pd ? transform.forward * pd.force : Vector3.zero,
                hitEffectPrefab = impactEffect,
                hitBoxGroup = group
            };
        }

        /// <summary>
        /// Fires every physics step and never resets by itself; the game's version paces firing by
        /// a frequency and can clear its hit list on an interval.
        /// </summary>
        private void FixedUpdate()
        {
            attack?.Fire();
        }

        public void ResetOverlapAttack()
        {
            attack?.ResetIgnoredHealthComponents();
        }
    }

    /// <summary>Flies out for maxFlyStopwatch, slows over transitionDuration, then flies back to its owner.</summary>
    public class BoomerangProjectile : MonoBehaviour
    {
        public enum BoomerangState
        {
            FlyOut,
            Transition,
            FlyBack
        }

        public float travelSpeed = 40f;
        public float transitionDuration = 1f;
        public float maxFlyStopwatch = 0.7f;
        public float stopwatch;
        public BoomerangState boomerangState;

        private const float Lifetime = 30f;

        private float transitionStopwatch;
        private float age;

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            age += dt;
            stopwatch += dt;
            switch (boomerangState)
            {
                case BoomerangState.FlyOut:
                    ProjectileMotion.Move(this, transform.forward * travelSpeed);
                    if (stopwatch >= maxFlyStopwatch)
                    {
                        boomerangState = BoomerangState.Transition;
                    }
                    break;
                case BoomerangState.Transition:
                    transitionStopwatch += dt;
                    float t = transitionDuration > 0f ? Mathf.Clamp01(transitionStopwatch / transitionDuration) : 1f;
                    ProjectileMotion.Move(this, transform.forward * (travelSpeed * (1f - t)));
                    if (t >= 1f)
                    {
                        boomerangState = BoomerangState.FlyBack;
                    }
                    break;
                case BoomerangState.FlyBack:
                    ProjectileController controller = GetComponent<ProjectileController>();
                    GameObject owner = controller ? controller.owner : null;
                    if (!owner)
                    {
                        Destroy(gameObject);
                        return;
                    }
                    CharacterBody body = owner.GetComponent<CharacterBody>();
                    Vector3 home = body ? body.corePosition : owner.transform.position;
                    Vector3 offset = home - transform.position;
                    if (offset.magnitude <= Mathf.Max(2f, travelSpeed * dt))
                    {
                        Destroy(gameObject);
                        return;
                    }
                    ProjectileMotion.Move(this, offset.normalized * travelSpeed);
                    break;
            }
            if (age >= Lifetime)
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Empty here, so it does nothing; the game's dot zone repeatedly damages whatever stays inside
    /// it.
    /// </summary>
    public class ProjectileDotZone : MonoBehaviour
    {
    }

    internal static class ProjectileMotion
    {
        /// <summary>Moves by velocity for one step; a kinematic rigidbody holds the projectile still.</summary>
        internal static void Move(Component projectile, Vector3 velocity)
        {
            Rigidbody body = projectile.GetComponent<Rigidbody>();
            if (body)
            {
                body.velocity = velocity;
                if (body.isKinematic)
                {
                    return;
                }
            }
            // Without a rigidbody this stub moves the transform itself each step; the game's
            // projectiles are moved by their rigidbody's velocity.
            projectile.transform.position += velocity * Time.fixedDeltaTime;
        }

        internal static void End(Component projectile)
        {
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.DestroyAfterImpact();
            }
            else
            {
                Object.Destroy(projectile.gameObject);
            }
        }
    }
}
