using RoR2.UI;
using UnityEngine;

namespace Xenologist
{
    /// <summary>
    /// On the HUD: shows the sample panel while the HUD's target body has a XenoSampleBehaviour,
    /// handing the panel to that body once, and hides it for any other body.
    /// </summary>
    class HUDTracker : MonoBehaviour
    {
        public GameObject samplePanel;
        private HUD hud;
        private XenoSampleBehaviour current;

        private void Awake()
        {
            hud = GetComponent<HUD>();
        }

        private void Update()
        {
            // Prefabs leaves samplePanel null when the HUD layout has no place for it.
            if (!samplePanel)
            {
                return;
            }
            XenoSampleBehaviour behaviour = hud.targetBodyObject ? hud.targetBodyObject.GetComponent<XenoSampleBehaviour>() : null;
            samplePanel.SetActive(behaviour);
            if (behaviour && behaviour != current)
            {
                behaviour.SetPanel(samplePanel);
            }
            current = behaviour;
        }
    }
}
