using UnityEngine;
using UnityEngine.Networking;

namespace Xenologist
{
    /// <summary>
    /// The sample pickup dropped by Hook's death handler. It shows its sample's material, and the
    /// server gives the sample to the first body with a XenoSampleBehaviour that enters its
    /// collection trigger, after which the pickup goes.
    /// </summary>
    class SampleInteraction : NetworkBehaviour
    {
        /// <summary>
        /// Sample indices by name, in the same 0 to 8 order as the aspect prefixes in MainPlugin.
        /// </summary>
        public static class SampleIdentifier
        {
            public const int Mending_Sample = 4;
            public const int Voidtouched_Sample = 8;
        }

        public Renderer renderer;
        [SyncVar]
        public int sampleIndex;

        public int NetworksampleIndex
        {
            get
            {
                return sampleIndex;
            }
            set
            {
                SetSyncVar(value, ref sampleIndex, 1u);
            }
        }

        private void Start()
        {
            renderer.material = XenoSampleBehaviour.getSampleMaterial(sampleIndex);
        }

        private void OnTriggerEnter(Collider other)
        {
            XenoSampleBehaviour behaviour = other.GetComponentInParent<XenoSampleBehaviour>();
            if (NetworkServer.active && behaviour)
            {
                behaviour.RpcAddSample(sampleIndex);
                Destroy(gameObject);
            }
        }
    }
}
