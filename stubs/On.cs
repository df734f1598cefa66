// Stand-in for the generated hook events on the game's methods: each subscriber wraps the chain before it; the stand-in's own method runs last.
using System.Collections.Generic;

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        private static readonly List<hook_TakeDamage> hooks = new List<hook_TakeDamage>();
        private static orig_TakeDamage chain = Original;

        public static event hook_TakeDamage TakeDamage
        {
            add
            {
                hooks.Add(value);
                Rebuild();
            }
            remove
            {
                hooks.Remove(value);
                Rebuild();
            }
        }

        private static void Original(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo)
        {
            self.ApplyDamage(damageInfo);
        }

        private static void Rebuild()
        {
            orig_TakeDamage next = Original;
            foreach (var hook in hooks)
            {
                var orig = next;
                var h = hook;
                next = (self, damageInfo) => h(orig, self, damageInfo);
            }
            chain = next;
        }

        /// <summary>
        /// Only calls made through here pass the hooks; in the game every call to TakeDamage does.
        /// </summary>
        internal static void InvokeTakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo)
        {
            chain(self, damageInfo);
        }
    }

    public static class DotController
    {
        public delegate void orig_InflictDot_refInflictDotInfo(ref global::RoR2.InflictDotInfo inflictDotInfo);
        public delegate void hook_InflictDot_refInflictDotInfo(orig_InflictDot_refInflictDotInfo orig, ref global::RoR2.InflictDotInfo inflictDotInfo);

        private static readonly List<hook_InflictDot_refInflictDotInfo> hooks = new List<hook_InflictDot_refInflictDotInfo>();
        private static orig_InflictDot_refInflictDotInfo chain = Original;

        public static event hook_InflictDot_refInflictDotInfo InflictDot_refInflictDotInfo
        {
            add
            {
                hooks.Add(value);
                Rebuild();
            }
            remove
            {
                hooks.Remove(value);
                Rebuild();
            }
        }

        private static void Original(ref global::RoR2.InflictDotInfo inflictDotInfo)
        {
            global::RoR2.DotController.ApplyDot(ref inflictDotInfo);
        }

        private static void Rebuild()
        {
            orig_InflictDot_refInflictDotInfo next = Original;
            foreach (var hook in hooks)
            {
                var orig = next;
                var h = hook;
                next = (ref global::RoR2.InflictDotInfo info) => h(orig, ref info);
            }
            chain = next;
        }

        internal static void InvokeInflictDot(ref global::RoR2.InflictDotInfo inflictDotInfo)
        {
            chain(ref inflictDotInfo);
        }
    }
}
