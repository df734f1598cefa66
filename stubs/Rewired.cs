// Stand-in for the input library's rotate-around-axis effect: plain, just what the plug-in calls.
using UnityEngine;

namespace Rewired.ComponentControls.Effects
{
    public class RotateAroundAxis : MonoBehaviour
    {
        public enum Speed
        {
            Fast,
        }

        public enum RotationAxis
        {
            X,
            Y,
            Z,
            Right,
            Up,
            Forward,
        }

        public Speed speed;
        public float fastRotationSpeed;
        public RotationAxis rotateAroundAxis;

        // Degrees per second about the chosen local axis.
        private void Update()
        {
            transform.localRotation = transform.localRotation * Quaternion.AngleAxis(fastRotationSpeed * Time.deltaTime, Axis());
        }

        private Vector3 Axis()
        {
            switch (rotateAroundAxis)
            {
                case RotationAxis.X:
                case RotationAxis.Right:
                    return Vector3.right;
                case RotationAxis.Y:
                case RotationAxis.Up:
                    return Vector3.up;
                default:
                    return Vector3.forward;
            }
        }
    }
}
