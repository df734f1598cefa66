// Stand-in for the game's smaller parts (sound and authority helpers, child lookup, skins, survivor def, HUD parts): plain, just what the plug-in calls.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>
    /// Helpers and data holders cut down to fields; the authority test, child lookup and skin setup
    /// below behave differently from the game's.
    /// </summary>
    public static class Util
    {
        // Posts the sound event; the id is the sound engine's playing id for it.
        public static uint PlaySound(string soundString, GameObject gameObject) => AkSoundEngine.PostEvent(soundString, gameObject);

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
        {
            return forward.sqrMagnitude > 1e-12f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        }

        /// <summary>
        /// On a server this is true for any object, even null or one a client has authority over;
        /// the game's test needs a NetworkIdentity and, on a server, holds only while no client
        /// owns it.
        /// </summary>
        public static bool HasEffectiveAuthority(GameObject gameObject)
        {
            if (NetworkServer.active)
            {
                return true;
            }
            NetworkIdentity identity = gameObject ? gameObject.GetComponent<NetworkIdentity>() : null;
            return identity && identity.hasAuthority;
        }
    }

    /// <summary>
    /// The game's ChildLocator finds names only in its own serialized list of name and transform
    /// pairs; this stub instead searches every descendant by its object name.
    /// </summary>
    public class ChildLocator : MonoBehaviour
    {
        // The first descendant with that name, depth first, inactive ones too.
        public Transform FindChild(string childName) => Find(transform, childName);

        private static Transform Find(Transform parent, string childName)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == childName)
                {
                    return child;
                }
                Transform found = Find(child, childName);
                if (found)
                {
                    return found;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Applies only the first skin's renderer infos, once on waking; the game's controller applies
    /// the skin chosen for the body, with its mesh replacements and object activations as well.
    /// </summary>
    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;

        // Applies the first skin when the model wakes: its renderer infos, each renderer found on this copy of the
        // model by its path under the skin's root.
        private void Awake()
        {
            if (skins == null || skins.Length == 0)
            {
                return;
            }
            SkinDef skin = skins[0];
            var infos = new CharacterModel.RendererInfo[skin.rendererInfos.Length];
            for (int i = 0; i < infos.Length; i++)
            {
                infos[i] = skin.rendererInfos[i];
                infos[i].renderer = Find(infos[i].renderer.transform, skin.rootObject.transform).GetComponent<Renderer>();
            }
            GetComponent<CharacterModel>().baseRendererInfos = infos;
        }

        // The transform at the same child indices under this model as the given one under the skin's root.
        private Transform Find(Transform part, Transform root)
        {
            return part == root ? transform : Find(part.parent, root).GetChild(part.GetSiblingIndex());
        }
    }

    public class SkinDef : ScriptableObject
    {
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos;

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public struct ProjectileGhostReplacement
        {
        }

        public struct MinionSkinReplacement
        {
        }
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public UnlockableDef unlockableDef;
        public string descriptionToken;
        public Color primaryColor;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public string outroFlavorToken;
        public float desiredSortPosition;
        public string mainEndingEscapeFailureFlavorToken;
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class AimAnimator : MonoBehaviour
    {
        public bool enableAimWeight;
    }

    public class AnimationEvents : MonoBehaviour
    {
    }

    public class HuntressTracker : MonoBehaviour
    {
    }

    public class LightIntensityCurve : MonoBehaviour
    {
    }

    public class LightScaleFromParent : MonoBehaviour
    {
    }

    public class ModelPanelParameters : MonoBehaviour
    {
    }

    public class Highlight : MonoBehaviour
    {
        public Renderer targetRenderer;
    }

    public class EntityLocator : MonoBehaviour
    {
        public GameObject entity;
    }

    public class RotateObject : MonoBehaviour
    {
        // Degrees per second about the local x, y and z axes.
        public Vector3 rotationSpeed;

        private void Update()
        {
            Vector3 step = rotationSpeed * Time.deltaTime;
            transform.localRotation = transform.localRotation * Quaternion.Euler(step.x, step.y, step.z);
        }
    }

    public class ScaleParticleSystemDuration : MonoBehaviour
    {
        public float initialDuration = 1f;
        public float newDuration = 1f;
    }

    public class HealthPickup : MonoBehaviour
    {
        public float flatHealing;
        public float fractionalHealing;
    }

    // Shows a copy of the visualizer at the target while active.
    public class Indicator
    {
        public readonly GameObject owner;
        public readonly GameObject visualizerPrefab;
        private bool isActive;
        private Transform target;

        public GameObject visualizerInstance { get; private set; }

        public Indicator(GameObject owner, GameObject visualizerPrefab)
        {
            this.owner = owner;
            this.visualizerPrefab = visualizerPrefab;
        }

        public bool active
        {
            get => isActive;
            set
            {
                isActive = value;
                Refresh();
            }
        }

        public Transform targetTransform
        {
            get => target;
            set
            {
                target = value;
                Refresh();
            }
        }

        private void Refresh()
        {
            if (isActive && target && visualizerPrefab)
            {
                if (!visualizerInstance)
                {
                    visualizerInstance = Object.Instantiate(visualizerPrefab, target.position, Quaternion.identity);
                }
                visualizerInstance.transform.position = target.position;
            }
            else if (visualizerInstance)
            {
                Object.Destroy(visualizerInstance);
                visualizerInstance = null;
            }
        }
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) => (T)GameAssets.Load(path, typeof(T));
    }
}

namespace RoR2.UI
{
    public class TooltipProvider : MonoBehaviour
    {
        public string overrideTitleText;
        public string overrideBodyText;
        public Color titleColor = Color.white;
    }

    public class HUD : MonoBehaviour
    {
        public GameObject mainUIPanel;
        public GameObject targetBodyObject;
    }

    public class CrosshairController : MonoBehaviour
    {
    }

    public class HudElement : MonoBehaviour
    {
        public HUD hud;
        public GameObject targetBodyObject;
    }
}

namespace RoR2.Audio
{
    public class LoopSoundDef : ScriptableObject
    {
    }
}
