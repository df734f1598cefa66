using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Xenologist {
    /// <summary>
    /// Colors the crosshair dots to match the collected samples, but only for the body this client
    /// has authority over.
    /// </summary>
    internal class XenoCrosshairBehaviour : CrosshairController {
        private void Start() {
            HudElement h = GetComponent<HudElement>();
            if (h && h.targetBodyObject && Util.HasEffectiveAuthority(h.targetBodyObject)) {
                XenoSampleBehaviour dots = h.targetBodyObject.GetComponent<XenoSampleBehaviour>();
                dots.dotRoot = GetComponent<ChildLocator>().FindChild("root");
                dots.dots = dots.dotRoot.GetComponentsInChildren<RawImage>();

                if (dots.tracker) {
                    // This assumes there are at least as many dots as there are samples in the
                    // list.
                    for (int i = 0; i < dots.tracker.sampleList.Count; i++) {
                        dots.dots[i].color = dots.dotColor(dots.tracker.sampleList[i]);
                    }
                }
            }
        }
    }
}
