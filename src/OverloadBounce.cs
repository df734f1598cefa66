using UnityEngine;

namespace Xenologist
{
    /// <summary>
    /// On the overload syringe: how many more times it may bounce. Plain holder; SyringeBehaviour
    /// counts it down.
    /// </summary>
    class OverloadBounce : MonoBehaviour
    {
        public int remainingBounces;
    }
}
