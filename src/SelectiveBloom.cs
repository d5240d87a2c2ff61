using System.Collections.Generic;
using UnityEngine;

namespace LumaLab
{
    /// <summary>
    /// Brightens the emission of materials that already glow past a threshold. Every refresh puts
    /// the previous boosts back first.
    /// </summary>
    internal static class SelectiveBloom
    {
        /// <summary>
        /// Original emission of each boosted material. It is changed on the material, not in a
        /// property block, because MaterialReflections puts back whole blocks on restore.
        /// </summary>
        private static readonly Dictionary<Material, Color> _boosted = new Dictionary<Material, Color>();
        public static bool Enabled = true;
        public static float Threshold = 1.75f;
        public static float Intensity = 0.16f;

        public static void Refresh()
        {
            // Restoring first stops boosts from stacking, and disabling clears everything.
            RestoreRenderers();
            if (!Enabled)
                return;
            var renderers = UnityEngine.Object.FindObjectsOfType<Renderer>();
            if (renderers == null)
                return;
            foreach (var renderer in renderers)
            {
                if (renderer == null || !renderer.enabled || renderer.sharedMaterials == null)
                    continue;
                foreach (var material in renderer.sharedMaterials)
                {
                    // A material shared by several renderers is boosted once per pass.
                    if (material == null || _boosted.ContainsKey(material) || !material.HasProperty("_EmissionColor"))
                        continue;
                    Color emission = material.GetColor("_EmissionColor");
                    if (emission.maxColorComponent < Threshold)
                        continue;
                    _boosted.Add(material, emission);
                    material.SetColor("_EmissionColor", emission * (1f + Intensity));
                }
            }
        }

        public static void RestoreRenderers()
        {
            foreach (var pair in _boosted)
            {
                // Materials destroyed since the refresh compare equal to null and are skipped.
                if (pair.Key == null)
                    continue;
                pair.Key.SetColor("_EmissionColor", pair.Value);
            }
            _boosted.Clear();
        }
    }
}
