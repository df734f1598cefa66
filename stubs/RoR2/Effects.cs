// Stand-in for the game's effects and timed visual components: plain records and timers, just what the plug-in calls.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum EffectIndex
    {
        Invalid = -1
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    /// <summary>One effect the game was asked to spawn.</summary>
    public sealed class SpawnedEffect
    {
        public GameObject prefab { get; internal set; }
        public Vector3 origin { get; internal set; }
        public Quaternion rotation { get; internal set; }
        public float scale { get; internal set; }
        public bool transmit { get; internal set; }
    }

    /// <summary>Records each effect request; nothing is instantiated.</summary>
    public static class EffectManager
    {
        private static readonly List<SpawnedEffect> requests = new List<SpawnedEffect>();

        public static IReadOnlyList<SpawnedEffect> spawned => requests;

        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            Record(effectPrefab, effectData.origin, effectData.rotation, effectData.scale, transmit);
        }

        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit)
        {
            Record(effectPrefab, position, rotation, 1f, transmit);
        }

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPosition, Vector3 normal, bool transmit)
        {
            Record(effectPrefab, hitPosition, normal == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(normal), 1f, transmit);
        }

        /// <summary>At the named child of the object's model (or of the object), else at the object.</summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            // Falls back to the object's own transform and still records a request; the game
            // spawns no flash unless the model has a ChildLocator holding that child.
            if (!obj)
            {
                return;
            }
            ModelLocator locator = obj.GetComponent<ModelLocator>();
            Transform model = locator && locator.modelTransform ? locator.modelTransform : obj.transform;
            ChildLocator children = model.GetComponent<ChildLocator>();
            Transform muzzle = children ? children.FindChild(muzzleName) : null;
            Transform at = muzzle ? muzzle : obj.transform;
            Record(effectPrefab, at.position, at.rotation, 1f, transmit);
        }

        private static void Record(GameObject prefab, Vector3 origin, Quaternion rotation, float scale, bool transmit)
        {
            requests.Add(new SpawnedEffect { prefab = prefab, origin = origin, rotation = rotation, scale = scale, transmit = transmit });
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectIndex effectIndex = EffectIndex.Invalid;
        public bool applyScale;
        public bool parentToReferencedTransform;
        public bool positionAtReferencedTransform;
        public string soundName;
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority
        {
            Always
        }

        public bool DoNotPool;
        public bool DoNotCullPool;
        public VFXPriority vfxPriority;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;

        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration)
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>Scales its object from baseScale by the overall curve over timeMax seconds.</summary>
    public class ObjectScaleCurve : MonoBehaviour
    {
        public bool useOverallCurveOnly;
        public AnimationCurve overallCurve;
        public float timeMax = 5f;
        public Vector3 baseScale;

        private float time;

        private void Awake()
        {
            baseScale = transform.localScale;
        }

        private void Update()
        {
            time += Time.deltaTime;
            float t = timeMax > 0f ? Mathf.Clamp01(time / timeMax) : 1f;
            // This stub ignores useOverallCurveOnly: the overall curve always drives all three
            // axes, and there are no per-axis curves as the game's component has.
            transform.localScale = baseScale * (overallCurve != null ? overallCurve.Evaluate(t) : 1f);
        }
    }

    /// <summary>An overlay laid on a character model for its duration; it removes itself when destroyComponentOnEnd.</summary>
    public class TemporaryOverlay : MonoBehaviour
    {
        public float duration = 1f;
        public bool animateShaderAlpha;
        public AnimationCurve alphaCurve;
        public bool destroyComponentOnEnd;
        public Material originalMaterial;

        private float age;

        /// <summary>
        /// Empty in this stub, so nothing is laid on the model; in the game this adds the overlay
        /// to the model's temporary overlays.
        /// </summary>
        public void AddToCharacerModel(CharacterModel model)
        {
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= duration && destroyComponentOnEnd)
            {
                Destroy(this);
            }
        }
    }
}
