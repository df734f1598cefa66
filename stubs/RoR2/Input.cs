// Stand-in for the game's input bank and camera aim parts: plain, just what the plug-in calls.
using UnityEngine;

namespace RoR2
{
    public class InputBankTest : MonoBehaviour
    {
        // Height of the aim origin above the body's position.
        private const float aimHeight = 1f;

        private Vector3? aimDirectionValue;

        public readonly ButtonState skill1 = new ButtonState();
        public readonly ButtonState skill2 = new ButtonState();
        public readonly ButtonState skill3 = new ButtonState();
        public readonly ButtonState skill4 = new ButtonState();

        public Vector3 aimOrigin => transform.position + Vector3.up * aimHeight;

        public Vector3 aimDirection
        {
            get => aimDirectionValue ?? transform.forward;
            set => aimDirectionValue = value.normalized;
        }

        // Runs after every FixedUpdate of the step, so justPressed holds for the step the button went down.
        private void Update()
        {
            skill1.wasDown = skill1.down;
            skill2.wasDown = skill2.down;
            skill3.wasDown = skill3.down;
            skill4.wasDown = skill4.down;
        }

        public class ButtonState
        {
            public bool down;
            internal bool wasDown;

            public bool justPressed => down && !wasDown;
        }
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public enum AimType
        {
            Standard,
            Aura
        }

        public AimRequest RequestAimType(AimType aimType)
        {
            return new AimRequest();
        }

        public class AimRequest
        {
            public void Dispose()
            {
            }
        }
    }

    public class CameraRigController
    {
        // No camera rig: the ray stays as it is.
        public static Ray ModifyAimRayIfApplicable(Ray originalAimRay, GameObject target, out float extraRaycastDistance)
        {
            extraRaycastDistance = 0f;
            return originalAimRay;
        }
    }
}
