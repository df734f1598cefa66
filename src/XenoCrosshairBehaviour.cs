/*
 * Links a crosshair to its sample display when the HUD's target body is controlled on this peer.
 * The crosshair's root child and its RawImage dots are handed to the body's XenoSampleBehaviour,
 * and each dot is coloured for the tracked sample it represents.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Xenologist {
    internal class XenoCrosshairBehaviour : CrosshairController {
        private void Start() {
            HudElement h = GetComponent<HudElement>();
            if (h && h.targetBodyObject && Util.HasEffectiveAuthority(h.targetBodyObject)) {
                XenoSampleBehaviour behaviour = h.targetBodyObject.GetComponent<XenoSampleBehaviour>();
                behaviour.dotRoot = GetComponent<ChildLocator>().FindChild("root");
                behaviour.dots = behaviour.dotRoot.GetComponentsInChildren<RawImage>();

                if (behaviour.tracker) {
                    // Dot i shows sample i, so there must be at least as many dots as tracked
                    // samples.
                    for (int i = 0; i < behaviour.tracker.sampleList.Count; i++) {
                        behaviour.dots[i].color = behaviour.dotColor(behaviour.tracker.sampleList[i]);
                    }
                }
            }
        }
    }
}
