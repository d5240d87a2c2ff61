/*
 * Entry point of the mod: it keeps every setting as a saved preference, builds a menu page to
 * change them, and pushes the values into GraphicsManager, SelectiveBloom, MaterialReflections and
 * BloodParticleReplacement. Settings are applied on a timer from OnUpdate, about every 6 seconds
 * for graphics and every 0.75 seconds for blood particles. They are also applied at once whenever
 * a menu control changes. Each new scene clears the capture flag and the blood tracking, so the
 * first graphics pass in that scene records the scene's own settings before changing anything.
 */
using BoneLib.BoneMenu;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(LumaLab.Core), "LumaLab", "2.0.0", "LumaLab")]

namespace LumaLab
{
    public sealed class Core : MelonMod
    {
        /// <summary>
        /// Set in OnInitializeMelon so the static menu callbacks can reach the instance methods; it
        /// is null until then.
        /// </summary>
        private static Core _instance;
        private static MelonPreferences_Entry<bool> _enabled;
        private static MelonPreferences_Entry<int> _preset;
        private static MelonPreferences_Entry<bool> _lighting;
        private static MelonPreferences_Entry<bool> _localShadows;
        private static MelonPreferences_Entry<float> _shadowScale;
        private static MelonPreferences_Entry<float> _lodScale;
        private static MelonPreferences_Entry<bool> _bloom;
        private static MelonPreferences_Entry<float> _bloomThreshold;
        private static MelonPreferences_Entry<float> _bloomIntensity;
        private static MelonPreferences_Entry<bool> _reflections;
        private static MelonPreferences_Entry<float> _reflectionStrength;
        private static MelonPreferences_Entry<bool> _bloodParticles;
        private static MelonPreferences_Entry<float> _bloodSize;

        /// <summary>
        /// Both times are real seconds since startup and start at 0, so the first OnUpdate applies
        /// everything at once, even before any scene is initialized.
        /// </summary>
        private float _nextGraphicsRefresh;
        private float _nextBloodRefresh;
        private bool _sceneCaptured;

        public override void OnInitializeMelon()
        {
            _instance = this;
            var category = MelonPreferences.CreateCategory("LumaLab");
            _enabled = category.CreateEntry("Enabled", true);
            _preset = category.CreateEntry("Preset", (int)VisualPreset.Realism);
            _lighting = category.CreateEntry("LightingTuning", true);
            _localShadows = category.CreateEntry("LocalLightShadows", true);
            _shadowScale = category.CreateEntry("ShadowDistanceScale", 1.0f);
            _lodScale = category.CreateEntry("LODScale", 1.0f);
            _bloom = category.CreateEntry("SelectiveBloom", true);
            _bloomThreshold = category.CreateEntry("BloomThreshold", 1.75f);
            _bloomIntensity = category.CreateEntry("BloomIntensity", 0.16f);
            _reflections = category.CreateEntry("MaterialReflections", true);
            _reflectionStrength = category.CreateEntry("ReflectionStrength", 0.80f);
            _bloodParticles = category.CreateEntry("BloodParticleReplacement", true);
            _bloodSize = category.CreateEntry("BloodParticleSize", 1.15f);

            SetupBoneMenu();
            MelonLogger.Msg("LumaLab v2 initialized: graphics + bloom + reflections + blood particles.");
        }

        public override void OnSceneWasInitialized(int buildIndex, string sceneName)
        {
            // Forces a fresh snapshot of quality and lighting settings for this scene and lets
            // every blood system in it be processed once.
            _sceneCaptured = false;
            BloodParticleReplacement.ResetTracking();
            // Waiting one real second gives the scene's objects time to appear before the first
            // scan.
            _nextGraphicsRefresh = Time.realtimeSinceStartup + 1.0f;
            _nextBloodRefresh = Time.realtimeSinceStartup + 1.0f;
        }

        public override void OnUpdate()
        {
            float now = Time.realtimeSinceStartup;

            if (now >= _nextGraphicsRefresh)
            {
                // The next deadline is set from now, not from the old deadline, so a long frame
                // never causes a burst of catch-up passes.
                _nextGraphicsRefresh = now + 6.0f;
                EnsureCaptured();
                ApplyGraphics();
            }

            if (now >= _nextBloodRefresh)
            {
                _nextBloodRefresh = now + 0.75f;
                ApplyBlood();
            }
        }

        /// <summary>
        /// Records the original settings at most once per scene; it must run before any Apply so
        /// that RestoreOriginal has values to return to.
        /// </summary>
        private void EnsureCaptured()
        {
            if (_sceneCaptured)
                return;

            GraphicsManager.CaptureOriginal();
            _sceneCaptured = true;
        }

        private static VisualPreset CurrentPreset()
        {
            // A saved integer outside the range is pulled into the span between the Performance
            // and Cinematic values, so a hand-edited value past either end selects the preset at
            // that end.
            return (VisualPreset)Mathf.Clamp(_preset.Value, (int)VisualPreset.Performance, (int)VisualPreset.Cinematic);
        }

        private void ApplyGraphics()
        {
            // Values read from the preference file are clamped to the same ranges as the menu
            // sliders, so a saved shadow scale of 3.0 is used as 1.5.
            GraphicsManager.Apply(
                CurrentPreset(),
                _enabled.Value,
                _lighting.Value,
                _localShadows.Value,
                Mathf.Clamp(_shadowScale.Value, 0.5f, 1.5f),
                Mathf.Clamp(_lodScale.Value, 0.6f, 1.5f));

            // The master switch overrides each feature's own switch.
            SelectiveBloom.Enabled = _enabled.Value && _bloom.Value;
            SelectiveBloom.Threshold = Mathf.Clamp(_bloomThreshold.Value, 1.0f, 3.5f);
            SelectiveBloom.Intensity = Mathf.Clamp(_bloomIntensity.Value, 0.0f, 0.75f);
            SelectiveBloom.Refresh();

            // MaterialReflections.Refresh first undoes its previous pass, so each call reapplies
            // with the current strength instead of stacking.
            MaterialReflections.Enabled = _enabled.Value && _reflections.Value;
            MaterialReflections.Strength = Mathf.Clamp01(_reflectionStrength.Value);
            MaterialReflections.Refresh();
        }

        private void ApplyBlood()
        {
            // Only size comes from preferences, and LifetimeMultiplier keeps its default of 0.85;
            // a new size reaches only systems not yet processed in this scene.
            BloodParticleReplacement.Enabled = _enabled.Value && _bloodParticles.Value;
            BloodParticleReplacement.SizeMultiplier = Mathf.Clamp(_bloodSize.Value, 0.5f, 2.0f);
            BloodParticleReplacement.Refresh();
        }

        private static void ApplyFromMenu()
        {
            // Without an instance nothing is applied, although the preference change has already
            // been saved.
            if (_instance == null)
                return;

            _instance.EnsureCaptured();
            _instance.ApplyGraphics();
            _instance.ApplyBlood();
        }

        private static void SetupBoneMenu()
        {
            // Every control below follows the same order: write the preference, save it to disk,
            // then apply at once instead of waiting for the timer.
            Page root = Page.Root.CreatePage("LumaLab", new Color(0.72f, 0.86f, 1.0f));

            root.CreateFunction("Performance Preset", Color.green, () =>
            {
                _preset.Value = (int)VisualPreset.Performance;
                Save();
                ApplyFromMenu();
            });

            root.CreateFunction("Realism Preset", Color.white, () =>
            {
                _preset.Value = (int)VisualPreset.Realism;
                Save();
                ApplyFromMenu();
            });

            root.CreateFunction("Cinematic Preset", new Color(1.0f, 0.72f, 0.25f), () =>
            {
                _preset.Value = (int)VisualPreset.Cinematic;
                Save();
                ApplyFromMenu();
            });

            root.CreateBool("Enabled", Color.white, _enabled.Value, v =>
            {
                _enabled.Value = v;
                Save();
                ApplyFromMenu();
            });

            root.CreateBool("Selective Bloom", Color.white, _bloom.Value, v =>
            {
                _bloom.Value = v;
                Save();
                ApplyFromMenu();
            });

            root.CreateBool("Material Reflections", Color.white, _reflections.Value, v =>
            {
                _reflections.Value = v;
                Save();
                ApplyFromMenu();
            });

            root.CreateBool("Blood Particle Replacement", Color.white, _bloodParticles.Value, v =>
            {
                _bloodParticles.Value = v;
                Save();
                ApplyFromMenu();
            });

            root.CreateBool("Lighting Tuning", Color.white, _lighting.Value, v =>
            {
                _lighting.Value = v;
                Save();
                ApplyFromMenu();
            });

            root.CreateBool("Local Light Shadows", Color.white, _localShadows.Value, v =>
            {
                _localShadows.Value = v;
                Save();
                ApplyFromMenu();
            });

            // Float controls take a start value, a step, and a minimum and maximum; these bounds
            // match the clamps in ApplyGraphics and ApplyBlood.
            root.CreateFloat("Bloom Threshold", Color.white, _bloomThreshold.Value, 0.05f, 1.0f, 3.5f, v =>
            {
                _bloomThreshold.Value = v;
                Save();
                ApplyFromMenu();
            });

            root.CreateFloat("Bloom Intensity", Color.white, _bloomIntensity.Value, 0.01f, 0.0f, 0.75f, v =>
            {
                _bloomIntensity.Value = v;
                Save();
                ApplyFromMenu();
            });

            root.CreateFloat("Reflection Strength", Color.white, _reflectionStrength.Value, 0.05f, 0.0f, 1.0f, v =>
            {
                _reflectionStrength.Value = v;
                Save();
                ApplyFromMenu();
            });

            root.CreateFloat("Blood Particle Size", Color.white, _bloodSize.Value, 0.05f, 0.5f, 2.0f, v =>
            {
                _bloodSize.Value = v;
                Save();
                ApplyFromMenu();
            });

            root.CreateFloat("Shadow Distance Scale", Color.white, _shadowScale.Value, 0.05f, 0.5f, 1.5f, v =>
            {
                _shadowScale.Value = v;
                Save();
                ApplyFromMenu();
            });

            root.CreateFloat("LOD Detail Scale", Color.white, _lodScale.Value, 0.05f, 0.6f, 1.5f, v =>
            {
                _lodScale.Value = v;
                Save();
                ApplyFromMenu();
            });

            // Turning the master switch off makes later timer passes keep restoring, and this
            // button also undoes bloom, reflections, lighting and quality settings right away;
            // blood particles already changed keep their look.
            root.CreateFunction("Restore Game Defaults", Color.red, () =>
            {
                _enabled.Value = false;
                Save();
                SelectiveBloom.RestoreRenderers();
                MaterialReflections.Restore();
                if (_instance != null)
                {
                    // Capturing first guarantees a snapshot exists; if none had been taken yet,
                    // the current values are recorded, and restoring them changes nothing.
                    _instance.EnsureCaptured();
                    GraphicsManager.RestoreOriginal();
                }
            });
        }

        /// <summary>
        /// Writes the preferences to disk after each menu change.
        /// </summary>
        private static void Save()
        {
            MelonPreferences.Save();
        }
    }
}
