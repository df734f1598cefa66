/*
 * Extension helpers that restyle prefabs and materials, scale a float, divide a color's channels
 * down from a 0–255 range, and set tooltip override text. Every helper that edits an object
 * returns that same object, so calls can be chained.
 */
using RoR2;
using RoR2.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Xenologist
{
    static class Extensions
    {
        public static bool IsNullOrEmpty<T>(this List<T> l) => l == null || l.Count == 0;
        public static bool IsNullOrEmpty<T>(this T[] l) => l == null || l.Length == 0;
        /// <summary>
        /// The materials go by position, so at least three are needed: m[0] goes on the first
        /// active mesh renderer, m[1] on the first trail, and m[2] on the first particle renderer.
        /// The trail is also set to stretch its texture along its length.
        /// </summary>
        public static GameObject NewSyringe(this GameObject g, params Material[] m)
        {
            var renderer = g.GetComponentsInChildren<MeshRenderer>(false)[0];
            renderer.material = m[0];
            var trail = g.GetComponentInChildren<TrailRenderer>();
            trail.material = m[1];
            trail.textureMode = LineTextureMode.Stretch;
            var particle = g.GetComponentInChildren<ParticleSystemRenderer>();
            particle.material = m[2];
            return g;
        }
        public static Material SwapTexture(this Material m, Texture2D t)
        {
            m.mainTexture = t;
            return m;
        }
        /// <summary>
        /// Renderers are paired with materials by index, so m needs an entry for every active
        /// renderer. A null entry leaves that renderer's material as it is.
        /// </summary>
        public static GameObject SwapMaterials(this GameObject g, params Material[] m)
        {
            var renders = g.GetComponentsInChildren<Renderer>(false);
            for(int i = 0; i < renders.Length; i++)
            {
                if (m[i]) { 
                    renders[i].material = m[i];
                }
            }
            return g;
        }
        /// <summary>
        /// With the default multiplier, 0.25 becomes 25.
        /// </summary>
        public static float Mult(this float f, float mult = 100f)
        {
            return f * mult;
        }
        /// <summary>
        /// Each channel is divided by 255, so a channel of 255 becomes 1 and 51 becomes 0.2. The
        /// three-channel constructor gives an alpha of 1.
        /// </summary>
        public static Color ToRGB255(this Color c, string title, string body)
        {
            return new Color(c.r / 255, c.g / 255, c.b / 255);
        }
        public static void SetStrings(this TooltipProvider t, string title, string body)
        {
            t.overrideTitleText = title;
            t.overrideBodyText = body;
        }
    }
}
