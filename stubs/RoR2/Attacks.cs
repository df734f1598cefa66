// Stand-in for the game's attacks, searches, layers and body-area components: plain, just what the plug-in calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;

        public LayerMask mask => 1 << intVal;

        public static LayerIndex world => new LayerIndex { intVal = 11 };
        public static LayerIndex entityPrecise => new LayerIndex { intVal = 14 };
        public static LayerIndex projectile => new LayerIndex { intVal = 15 };
    }

    public enum AttackerFiltering
    {
        Default,
        AlwaysHit,
        NeverHitSelf,
        AlwaysHitSelf
    }

    /// <summary>Live hurtboxes and bodies, and the geometry the attacks share.</summary>
    internal static class CombatQuery
    {
        internal static IEnumerable<HurtBox> HurtBoxes()
        {
            return World.Live.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<HurtBox>())
                .Where(h => h.enabled && h.healthComponent && h.healthComponent.alive);
        }

        internal static IEnumerable<CharacterBody> Bodies()
        {
            return World.Live.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<CharacterBody>())
                .Where(b => b && b.healthComponent && b.healthComponent.alive);
        }

        internal static TeamIndex TeamOf(HealthComponent hc)
        {
            return hc.body ? TeamComponent.GetObjectTeam(hc.body.gameObject) : TeamComponent.GetObjectTeam(hc.gameObject);
        }

        /// <summary>The hurtbox's nearest point to p: on its collider when it has one, else its position.</summary>
        internal static Vector3 NearestPoint(HurtBox h, Vector3 p)
        {
            Collider c = h.GetComponent<Collider>();
            return c && c.enabled ? c.ClosestPoint(p) : h.transform.position;
        }

        internal static void Hit(HealthComponent hc, DamageInfo info)
        {
            hc.TakeDamage(info);
        }
    }

    public class BullseyeSearch
    {
        public enum SortMode
        {
            None,
            Distance,
            Angle
        }

        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public SortMode sortMode = SortMode.Distance;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float maxAngleFilter = 180f;

        private List<(HurtBox hurtBox, float distance, float angle)> candidates = new List<(HurtBox, float, float)>();

        /// <summary>
        /// filterByLoS is ignored here, so a target behind walls can still be a candidate; the
        /// game's search drops targets it has no line of sight to when that flag is set.
        /// </summary>
        public void RefreshCandidates()
        {
            bool useAngle = searchDirection != Vector3.zero;
            var nearest = new Dictionary<HealthComponent, (HurtBox, float, float)>();
            foreach (HurtBox h in CombatQuery.HurtBoxes())
            {
                if (!teamMaskFilter.HasTeam(CombatQuery.TeamOf(h.healthComponent)))
                {
                    continue;
                }
                Vector3 offset = h.transform.position - searchOrigin;
                float distance = offset.magnitude;
                float angle = useAngle ? Vector3.Angle(searchDirection, offset) : 0f;
                if (distance > maxDistanceFilter || angle > maxAngleFilter)
                {
                    continue;
                }
                if (!nearest.TryGetValue(h.healthComponent, out var known) || distance < known.Item2)
                {
                    nearest[h.healthComponent] = (h, distance, angle);
                }
            }
            candidates = nearest.Values.ToList();
            if (sortMode == SortMode.Distance)
            {
                candidates = candidates.OrderBy(c => c.distance).ToList();
            }
            else if (sortMode == SortMode.Angle)
            {
                candidates = candidates.OrderBy(c => c.angle).ToList();
            }
        }

        public void FilterOutGameObject(GameObject gameObject)
        {
            candidates.RemoveAll(c => c.hurtBox.healthComponent.gameObject == gameObject);
        }

        public IEnumerable<HurtBox> GetResults() => candidates.Select(c => c.hurtBox).ToList();
    }

    public class SphereSearch
    {
        public float radius;
        public LayerMask mask;
        public Vector3 origin;

        private List<(HurtBox hurtBox, float distance)> candidates = new List<(HurtBox, float)>();

        public SphereSearch RefreshCandidates()
        {
            candidates = Physics.OverlapSphere(origin, radius, mask)
                .Select(c => c.GetComponent<HurtBox>())
                .Where(h => h && h.healthComponent)
                .Select(h => (h, Vector3.Distance(origin, CombatQuery.NearestPoint(h, origin))))
                .ToList();
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            candidates.RemoveAll(c => !teamMask.HasTeam(CombatQuery.TeamOf(c.hurtBox.healthComponent)));
            return this;
        }

        public SphereSearch OrderCandidatesByDistance()
        {
            candidates = candidates.OrderBy(c => c.distance).ToList();
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            var seen = new HashSet<HealthComponent>();
            candidates = candidates.Where(c => seen.Add(c.hurtBox.healthComponent)).ToList();
            return this;
        }

        public HurtBox[] GetHurtBoxes() => candidates.Select(c => c.hurtBox).ToArray();
    }

    public class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            Linear,
            SweetSpot
        }

        public struct Result
        {
            public int hitCount;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;

        public Result Fire()
        {
            var nearest = new Dictionary<HealthComponent, (Vector3 point, float distance)>();
            foreach (HurtBox h in CombatQuery.HurtBoxes())
            {
                Vector3 point = CombatQuery.NearestPoint(h, position);
                float distance = Vector3.Distance(point, position);
                if (distance <= radius && (!nearest.TryGetValue(h.healthComponent, out var known) || distance < known.distance))
                {
                    nearest[h.healthComponent] = (point, distance);
                }
            }
            var result = new Result();
            foreach (var pair in nearest)
            {
                HealthComponent hc = pair.Key;
                if (!hc.alive || !ShouldHit(hc))
                {
                    continue;
                }
                float scale = Falloff(pair.Value.distance);
                Vector3 direction = (pair.Value.point - position).normalized;
                CombatQuery.Hit(hc, new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * scale,
                    crit = crit,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex,
                    position = pair.Value.point,
                    force = direction * (baseForce * scale) + bonusForce,
                    procChainMask = procChainMask,
                    procCoefficient = procCoefficient
                });
                result.hitCount++;
            }
            return result;
        }

        private bool ShouldHit(HealthComponent hc)
        {
            bool self = attacker && hc.gameObject == attacker;
            bool enemy = teamIndex == TeamIndex.None || CombatQuery.TeamOf(hc) != teamIndex;
            switch (attackerFiltering)
            {
                case AttackerFiltering.AlwaysHit:
                    return true;
                case AttackerFiltering.NeverHitSelf:
                    return enemy && !self;
                case AttackerFiltering.AlwaysHitSelf:
                    return enemy || self;
                default:
                    return enemy;
            }
        }

        private float Falloff(float distance)
        {
            float t = radius > 0f ? distance / radius : 0f;
            switch (falloffModel)
            {
                case FalloffModel.Linear:
                    return Mathf.Max(0.25f, 1f - t);
                case FalloffModel.SweetSpot:
                    return t <= 0.25f ? 1f : 0.5f;
                default:
                    return 1f;
            }
        }
    }

    public class BulletAttack
    {
        public GameObject owner;
        public GameObject weapon;
        public Vector3 origin;
        public Vector3 aimVector;
        public float minSpread;
        public float maxSpread;
        public uint bulletCount = 1;
        public float damage = 1f;
        public float force;
        public bool isCrit;
        public float radius;
        public float maxDistance = 200f;
        public bool smartCollision;
        public LayerMask stopperMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
        public DamageTypeCombo damageType;
        public GameObject tracerEffectPrefab;
        public GameObject hitEffectPrefab;
        public string muzzleName = "";

        public void Fire()
        {
            for (uint i = 0; i < bulletCount; i++)
            {
                FireOne(Spread(aimVector.normalized));
            }
        }

        private Vector3 Spread(Vector3 direction)
        {
            if (maxSpread <= 0f)
            {
                return direction;
            }
            Vector3 side = Vector3.Cross(direction, Mathf.Abs(direction.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
            Vector3 tilt = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), direction) * side;
            float angle = UnityEngine.Random.Range(minSpread, maxSpread) * Mathf.Deg2Rad;
            return (direction * Mathf.Cos(angle) + tilt * Mathf.Sin(angle)).normalized;
        }

        private void FireOne(Vector3 direction)
        {
            TeamIndex ownerTeam = TeamComponent.GetObjectTeam(owner);
            int entityLayers = LayerIndex.entityPrecise.mask;
            int worldStop = stopperMask & ~entityLayers;
            float end = maxDistance;
            if (worldStop != 0 && Physics.Raycast(new Ray(origin, direction), out RaycastHit wall, maxDistance, worldStop))
            {
                end = wall.distance;
            }
            var hits = new List<(HurtBox hurtBox, float distance, Vector3 normal)>();
            foreach (HurtBox h in CombatQuery.HurtBoxes())
            {
                HealthComponent hc = h.healthComponent;
                if ((owner && hc.gameObject == owner) || (ownerTeam != TeamIndex.None && CombatQuery.TeamOf(hc) == ownerTeam))
                {
                    continue;
                }
                Collider c = h.GetComponent<Collider>();
                float d;
                Vector3 normal;
                bool touched = c && c.enabled
                    ? c.Raycast(origin, direction, end, radius, out d, out normal)
                    : RayNearPoint(h.transform.position, end, direction, out d, out normal);
                if (touched)
                {
                    hits.Add((h, d, normal));
                }
            }
            var done = new HashSet<HealthComponent>();
            bool stopAtEntity = (stopperMask & entityLayers) != 0;
            foreach (var hit in hits.OrderBy(x => x.distance))
            {
                HealthComponent hc = hit.hurtBox.healthComponent;
                if (!done.Add(hc))
                {
                    continue;
                }
                Vector3 point = origin + direction * hit.distance;
                CombatQuery.Hit(hc, new DamageInfo
                {
                    attacker = owner,
                    inflictor = weapon ? weapon : owner,
                    damage = damage,
                    crit = isCrit,
                    damageType = damageType,
                    position = point,
                    force = direction * force
                });
                if (hitEffectPrefab)
                {
                    EffectManager.SimpleImpactEffect(hitEffectPrefab, point, hit.normal, true);
                }
                if (stopAtEntity)
                {
                    end = hit.distance;
                    break;
                }
            }
            if (tracerEffectPrefab)
            {
                EffectManager.SpawnEffect(tracerEffectPrefab, new EffectData
                {
                    origin = origin + direction * end,
                    rotation = Quaternion.LookRotation(direction)
                }, true);
            }
        }

        private bool RayNearPoint(Vector3 point, float end, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = Mathf.Clamp(Vector3.Dot(point - origin, direction), 0f, end);
            normal = -direction;
            return Vector3.Distance(origin + direction * distance, point) <= radius;
        }
    }

    public class OverlapAttack
    {
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public float damage = 1f;
        public Vector3 forceVector;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public int maximumOverlapTargets = 100;
        public HitBoxGroup hitBoxGroup;
        public GameObject hitEffectPrefab;

        private readonly List<HealthComponent> ignoredHealthComponents = new List<HealthComponent>();

        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup || hitBoxGroup.hitBoxes == null)
            {
                return false;
            }
            int hitCount = 0;
            foreach (HitBox box in hitBoxGroup.hitBoxes)
            {
                if (!box || !box.gameObject.activeInHierarchy)
                {
                    continue;
                }
                // The box here is axis-aligned and sized by the hit box's scale, so the hit box's
                // rotation is ignored; the game's overlap attack tests a box turned with the hit
                // box.
                Vector3 size = box.transform.lossyScale;
                size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
                Vector3 min = box.transform.position - size * 0.5f;
                Vector3 max = box.transform.position + size * 0.5f;
                foreach (HurtBox h in CombatQuery.HurtBoxes())
                {
                    if (hitCount >= maximumOverlapTargets)
                    {
                        break;
                    }
                    HealthComponent hc = h.healthComponent;
                    if (ignoredHealthComponents.Contains(hc) || (attacker && hc.gameObject == attacker)
                        || (teamIndex != TeamIndex.None && CombatQuery.TeamOf(hc) == teamIndex) || !Touches(h, min, max))
                    {
                        continue;
                    }
                    ignoredHealthComponents.Add(hc);
                    hitCount++;
                    Vector3 point = CombatQuery.NearestPoint(h, box.transform.position);
                    CombatQuery.Hit(hc, new DamageInfo
                    {
                        attacker = attacker,
                        inflictor = inflictor,
                        damage = damage,
                        crit = isCrit,
                        damageType = damageType,
                        damageColorIndex = damageColorIndex,
                        position = point,
                        force = forceVector,
                        procChainMask = procChainMask,
                        procCoefficient = procCoefficient
                    });
                    if (hitEffectPrefab)
                    {
                        EffectManager.SimpleImpactEffect(hitEffectPrefab, point, (box.transform.position - point).normalized, true);
                    }
                    hitResults?.Add(h);
                }
            }
            return hitCount > 0;
        }

        internal void ResetIgnoredHealthComponents() => ignoredHealthComponents.Clear();

        private static bool Touches(HurtBox h, Vector3 min, Vector3 max)
        {
            Collider c = h.GetComponent<Collider>();
            if (c && c.enabled)
            {
                return c.OverlapsBox(min, max);
            }
            Vector3 p = h.transform.position;
            return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        }
    }

    public class HitBox : MonoBehaviour
    {
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public HitBox[] hitBoxes;
        public string groupName;
    }

    /// <summary>Pushes (positive) or pulls (negative) the motors of nearby bodies not on its own team.</summary>
    public class RadialForce : MonoBehaviour
    {
        public float radius = 10f;
        public float forceMagnitude;

        private void FixedUpdate()
        {
            TeamFilter filter = GetComponent<TeamFilter>();
            Vector3 center = transform.position;
            foreach (CharacterBody body in CombatQuery.Bodies())
            {
                CharacterMotor motor = body.characterMotor;
                Vector3 offset = body.corePosition - center;
                if (!motor || offset.magnitude > radius || (filter && TeamComponent.GetObjectTeam(body.gameObject) == filter.teamIndex))
                {
                    continue;
                }
                float mass = motor.mass > 0f ? motor.mass : 1f;
                motor.velocity += offset.normalized * (forceMagnitude * Time.fixedDeltaTime / mass);
            }
        }
    }

    /// <summary>Every interval, gives its buff to the bodies of its TeamFilter's team within the radius.</summary>
    public class BuffWard : MonoBehaviour
    {
        public enum BuffWardShape
        {
            Sphere
        }

        public float radius;
        public float interval = 1f;
        public float buffDuration;
        public BuffWardShape shape;
        public BuffDef buffDef;

        private float stopwatch;

        private void FixedUpdate()
        {
            stopwatch -= Time.fixedDeltaTime;
            if (stopwatch > 0f)
            {
                return;
            }
            stopwatch = interval;
            TeamFilter filter = GetComponent<TeamFilter>();
            if (!buffDef || !filter)
            {
                return;
            }
            foreach (CharacterBody body in CombatQuery.Bodies())
            {
                if (TeamComponent.GetObjectTeam(body.gameObject) == filter.teamIndex && Vector3.Distance(body.corePosition, transform.position) <= radius)
                {
                    body.AddTimedBuff(buffDef, buffDuration);
                }
            }
        }
    }

    public class NetworkedBodyAttachment : MonoBehaviour
    {
        public GameObject attachedBodyObject;

        public void AttachToGameObjectAndSpawn(GameObject newAttachedBodyObject)
        {
            attachedBodyObject = newAttachedBodyObject;
            transform.SetParent(newAttachedBodyObject.transform, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            NetworkServer.Spawn(gameObject);
        }
    }
}
