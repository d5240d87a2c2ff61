/*
 * Raises metallic and smoothness values on renderers whose object names, material names or
 * material values suggest glass, a mirror, metal or a gun, and makes them blend reflection probes.
 * Refresh first undoes its previous pass through Restore, then classifies each enabled renderer
 * and writes overrides through a MaterialPropertyBlock, leaving shared materials untouched. A
 * State entry holds each renderer's prior block and probe mode so Restore can put them back.
 * Strength, between 0 and 1, moves each value between a lower and an upper bound set per kind.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Rendering;

namespace LumaLab
{
    internal static class MaterialReflections
    {
        private static readonly string[] GlassWords = new[] { "glass", "window", "pane", "transparent", "crystal" };
        private static readonly string[] MirrorWords = new[] { "mirror", "reflect", "reflection" };
        private static readonly string[] MetalWords = new[]
        {
            "metal", "steel", "iron", "chrome", "aluminum", "aluminium", "silver",
            "brass", "copper", "titanium", "alloy"
        };
        private static readonly string[] GunWords = new[]
        {
            "gun", "rifle", "pistol", "weapon", "firearm", "receiver", "slide",
            "barrel", "magazine", "smg", "shotgun", "revolver"
        };

        /// <summary>
        /// Holds one entry per changed renderer since the last Restore; because Refresh clears it
        /// first, entries never pile up.
        /// </summary>
        private static readonly List<State> Modified = new List<State>();
        public static bool Enabled = true;
        public static float Strength = 0.80f;

        public static void Refresh()
        {
            Restore();
            if (!Enabled)
                return;
            var renderers = UnityEngine.Object.FindObjectsOfType<Renderer>();
            if (renderers == null)
                return;
            foreach (var renderer in renderers)
            {
                if (renderer == null)
                    continue;
                // Disabled renderers are skipped and get no entry, so one enabled later waits for
                // the next Refresh.
                if (!renderer.enabled)
                    continue;
                int kind = Classify(renderer);
                if (kind == 0)
                    continue;
                // The same block is read twice: original stays unchanged for Restore, while block
                // keeps any existing overrides and receives the new values on top.
                var original = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(original);
                var block = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(block);
                float s = Mathf.Clamp01(Strength);
                // Kinds from Classify are 1 glass, 2 mirror, 3 metal and 4 gun. With the default
                // 0.80, glass smoothness is 0.80 + 0.18 × 0.80 = 0.944, and metal's metallic value
                // is 0.62 + 0.33 × 0.80 = 0.884.
                if (kind == 1)
                {
                    block.SetFloat("_Metallic", 0f);
                    // Both smoothness property names are written; a shader that lacks one of them
                    // ignores that value.
                    block.SetFloat("_Smoothness", Mathf.Lerp(0.80f, 0.98f, s));
                    block.SetFloat("_Glossiness", Mathf.Lerp(0.80f, 0.98f, s));
                }
                else if (kind == 2)
                {
                    block.SetFloat("_Metallic", Mathf.Lerp(0.80f, 1.0f, s));
                    block.SetFloat("_Smoothness", Mathf.Lerp(0.92f, 1.0f, s));
                    block.SetFloat("_Glossiness", Mathf.Lerp(0.92f, 1.0f, s));
                }
                else if (kind == 3)
                {
                    block.SetFloat("_Metallic", Mathf.Lerp(0.62f, 0.95f, s));
                    block.SetFloat("_Smoothness", Mathf.Lerp(0.52f, 0.86f, s));
                    block.SetFloat("_Glossiness", Mathf.Lerp(0.52f, 0.86f, s));
                }
                else
                {
                    block.SetFloat("_Metallic", Mathf.Lerp(0.40f, 0.80f, s));
                    block.SetFloat("_Smoothness", Mathf.Lerp(0.48f, 0.78f, s));
                    block.SetFloat("_Glossiness", Mathf.Lerp(0.48f, 0.78f, s));
                }
                renderer.SetPropertyBlock(block);
                var oldProbeUsage = renderer.reflectionProbeUsage;
                renderer.reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
                Modified.Add(new State
                {
                    Renderer = renderer,
                    OriginalBlock = original,
                    OriginalProbeUsage = oldProbeUsage
                });
            }
        }

        /// <summary>
        /// Checks the object name first, then each shared material in order, and returns the first
        /// hit; within one name, mirror wins over glass and gun wins over metal. The value tests
        /// are fallbacks: metallic of at least 0.55 or smoothness of at least 0.82 counts as metal,
        /// and a render queue of 3000 or more, Unity's transparent range, counts as glass. Zero
        /// means the renderer is left alone.
        /// </summary>
        private static int Classify(Renderer renderer)
        {
            string objectName = renderer.gameObject != null ? renderer.gameObject.name : string.Empty;
            if (Contains(objectName, MirrorWords))
                return 2;
            if (Contains(objectName, GlassWords))
                return 1;
            if (Contains(objectName, GunWords))
                return 4;
            if (Contains(objectName, MetalWords))
                return 3;

            Material[] materials = renderer.sharedMaterials;
            if (materials == null)
                return 0;
            foreach (var material in materials)
            {
                if (material == null)
                    continue;
                string materialName = material.name;
                if (Contains(materialName, MirrorWords))
                    return 2;
                if (Contains(materialName, GlassWords))
                    return 1;
                if (Contains(materialName, GunWords))
                    return 4;
                if (Contains(materialName, MetalWords))
                    return 3;

                // An exception while reading a value is swallowed, and the next material is tried.
                try
                {
                    if (material.HasProperty("_Metallic") && material.GetFloat("_Metallic") >= 0.55f)
                        return 3;
                    if (material.HasProperty("_Smoothness") && material.GetFloat("_Smoothness") >= 0.82f)
                        return 3;
                    if (material.renderQueue >= 3000)
                        return 1;
                }
                catch
                {
                }
            }

            return 0;
        }

        private static bool Contains(string value, string[] words)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            // Names are split into words at separators, digits and case changes, so "SteelBeam"
            // matches "steel" but "Environment" does not match "iron".
            foreach (Match part in Regex.Matches(value, "[A-Z]?[a-z]+|[A-Z]+(?![a-z])"))
            {
                // Each token must equal a listed word exactly, so "Mirrors" or "Windows" does not
                // match.
                if (System.Array.IndexOf(words, part.Value.ToLowerInvariant()) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Skips renderers destroyed since the change, and empties the list once the loop ends.
        /// </summary>
        public static void Restore()
        {
            foreach (var state in Modified)
            {
                if (state == null || state.Renderer == null)
                    continue;
                state.Renderer.SetPropertyBlock(state.OriginalBlock);
                state.Renderer.reflectionProbeUsage = state.OriginalProbeUsage;
            }
            Modified.Clear();
        }

        private sealed class State
        {
            public Renderer Renderer;
            public MaterialPropertyBlock OriginalBlock;
            public ReflectionProbeUsage OriginalProbeUsage;
        }
    }
}
