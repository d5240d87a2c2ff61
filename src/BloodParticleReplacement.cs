/*
 * Darkens, slightly enlarges and shortens the life of particle systems whose object or material
 * name contains a blood-related word. Refresh scans every loaded particle system, filters it with
 * LooksLikeBlood, and changes each match through ApplyBloodLook. It records the system's instance
 * ID in Processed so later scans do not stack the multipliers. ResetTracking empties that set, so
 * the next Refresh treats every system as new.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LumaLab
{
    internal static class BloodParticleReplacement
    {
        private static readonly string[] BloodWords = new[]
        {
            "blood", "bleed", "wound", "gore", "hit_blood", "bloodimpact",
            "blood_impact", "bloodfx", "blood_fx", "splatter"
        };

        /// <summary>
        /// Instance IDs of systems already changed in this tracking period; without it a start size
        /// of 1.0 would grow to 1.15, 1.32 and 1.52 on successive scans.
        /// </summary>
        private static readonly HashSet<int> Processed = new HashSet<int>();

        public static bool Enabled = true;
        public static float SizeMultiplier = 1.15f;
        public static float LifetimeMultiplier = 0.85f;

        public static void Refresh()
        {
            // Turning this off only stops further changes; systems already altered keep their new
            // colour, size and lifetime.
            if (!Enabled)
                return;

            var systems = UnityEngine.Object.FindObjectsOfType<ParticleSystem>();
            if (systems == null)
                return;

            foreach (var ps in systems)
            {
                if (ps == null || !LooksLikeBlood(ps))
                    continue;

                int id = ps.GetInstanceID();
                if (Processed.Contains(id))
                    continue;

                ApplyBloodLook(ps);
                // Marked only after the change, so a later SizeMultiplier value reaches this
                // system only after ResetTracking.
                Processed.Add(id);
            }
        }

        private static bool LooksLikeBlood(ParticleSystem ps)
        {
            // The object name is checked first, then the renderer's shared material name; any
            // single hit counts as blood.
            if (ContainsBloodWord(ps.gameObject != null ? ps.gameObject.name : string.Empty))
                return true;

            var renderer = ps.GetComponent<ParticleSystemRenderer>();
            if (renderer != null)
            {
                if (renderer.sharedMaterial != null && ContainsBloodWord(renderer.sharedMaterial.name))
                    return true;
                if (ContainsBloodWord(renderer.gameObject.name))
                    return true;
            }

            return false;
        }

        private static void ApplyBloodLook(ParticleSystem ps)
        {
            // An exception stops the remaining changes, but properties already written before it
            // stay written.
            try
            {
                var main = ps.main;

                var darkA = new Color(0.32f, 0.015f, 0.010f, 1f);
                var darkB = new Color(0.62f, 0.025f, 0.012f, 1f);
                // Each particle starts with a random colour between these two dark reds.
                main.startColor = new ParticleSystem.MinMaxGradient(darkA, darkB);

                var size = main.startSize;
                // Both ends of the range are scaled: with the default 1.15, a 0.1 to 0.2 size
                // range becomes 0.115 to 0.23, and the lifetime factor of 0.85 below turns 2.0
                // seconds into 1.7.
                size.constantMin *= SizeMultiplier;
                size.constantMax *= SizeMultiplier;
                main.startSize = size;

                var life = main.startLifetime;
                life.constantMin *= LifetimeMultiplier;
                life.constantMax *= LifetimeMultiplier;
                main.startLifetime = life;

                var renderer = ps.GetComponent<ParticleSystemRenderer>();
                if (renderer != null)
                {
                    renderer.sortMode = ParticleSystemSortMode.Distance;
                    renderer.minParticleSize = 0.0015f;
                    // Caps the on-screen particle size at 0.18 but never raises an existing limit
                    // that is already smaller.
                    renderer.maxParticleSize = Mathf.Min(renderer.maxParticleSize, 0.18f);
                }
            }
            catch
            {
                // Unsupported Unity properties are left alone.
            }
        }

        private static bool ContainsBloodWord(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            // A case-insensitive substring test, so "FX_BloodSpray" matches through "blood", and
            // so does any longer word that contains one of these.
            string lower = value.ToLowerInvariant();
            foreach (var word in BloodWords)
            {
                if (lower.Contains(word))
                    return true;
            }

            return false;
        }

        public static void ResetTracking()
        {
            Processed.Clear();
        }
    }
}
