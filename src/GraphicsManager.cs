/*
 * Switches Unity's global quality settings and scene lighting between a snapshot of their original
 * values and one of three fixed presets. CaptureOriginal records the quality values and asks
 * SceneLighting to record ambient, reflection and per-light shadow values. Apply writes a
 * GraphicsProfile's values, scaling and clamping shadow distance and LOD bias, and hands the
 * lighting part to SceneLighting. RestoreOriginal writes the snapshot back. A capture must come
 * before a restore, and an Apply with enabled false acts as a restore.
 */
using UnityEngine;

namespace LumaLab
{
    internal static class GraphicsManager
    {
        /// <summary>
        /// False until the first capture; it keeps RestoreOriginal from writing the fields' default
        /// zero values into the game.
        /// </summary>
        private static bool _captured;
        private static int _pixelLightCount;
        private static ShadowResolution _shadowResolution;
        private static float _shadowDistance;
        private static int _shadowCascades;
        private static float _lodBias;
        private static int _maximumLodLevel;
        private static AnisotropicFiltering _anisotropicFiltering;
        private static bool _softParticles;
        private static bool _realtimeReflectionProbes;

        /// <summary>
        /// Overwrites any earlier snapshot, so calling it after Apply would record the modified
        /// values as the originals.
        /// </summary>
        public static void CaptureOriginal()
        {
            _pixelLightCount = QualitySettings.pixelLightCount;
            _shadowResolution = QualitySettings.shadowResolution;
            _shadowDistance = QualitySettings.shadowDistance;
            _shadowCascades = QualitySettings.shadowCascades;
            _lodBias = QualitySettings.lodBias;
            _maximumLodLevel = QualitySettings.maximumLODLevel;
            _anisotropicFiltering = QualitySettings.anisotropicFiltering;
            _softParticles = QualitySettings.softParticles;
            _realtimeReflectionProbes = QualitySettings.realtimeReflectionProbes;
            _captured = true;
            SceneLighting.Capture();
        }

        public static void Apply(VisualPreset preset, bool enabled, bool lighting, bool localLightShadows, float shadowDistanceScale, float lodScale)
        {
            // A disabled call reverts instead of leaving the last preset in place, so timer passes
            // keep the game at its original values.
            if (!enabled)
            {
                RestoreOriginal();
                return;
            }

            GraphicsProfile profile = GraphicsProfile.For(preset);
            QualitySettings.pixelLightCount = profile.PixelLights;
            QualitySettings.shadowResolution = profile.ShadowResolution;
            // Scaled, then clamped to 15 to 120: Realism's 58 at scale 1.5 gives 87, Performance's
            // 38 at 0.5 gives 19, and Cinematic's 90 at 1.5 gives 135, which is cut to 120.
            QualitySettings.shadowDistance = Mathf.Clamp(profile.ShadowDistance * shadowDistanceScale, 15f, 120f);
            QualitySettings.shadowCascades = profile.ShadowCascades;
            // The same applies to LOD bias within 0.7 to 3.0: Cinematic's 2.25 at 1.5 gives 3.375,
            // cut to 3.0, and Performance's 1.15 at 0.6 gives 0.69, raised to 0.7.
            QualitySettings.lodBias = Mathf.Clamp(profile.LodBias * lodScale, 0.7f, 3.0f);
            QualitySettings.maximumLODLevel = profile.MaximumLodLevel;
            QualitySettings.anisotropicFiltering = profile.AnisotropicFiltering;
            QualitySettings.softParticles = profile.SoftParticles;
            QualitySettings.realtimeReflectionProbes = profile.RealtimeReflectionProbes;

            // Called even when lighting is false, because that flag gates only ambient and
            // reflection intensity while directional light shadows are still tuned.
            SceneLighting.Apply(profile, lighting, localLightShadows);
        }

        public static void RestoreOriginal()
        {
            if (!_captured)
                return;

            QualitySettings.pixelLightCount = _pixelLightCount;
            QualitySettings.shadowResolution = _shadowResolution;
            QualitySettings.shadowDistance = _shadowDistance;
            QualitySettings.shadowCascades = _shadowCascades;
            QualitySettings.lodBias = _lodBias;
            QualitySettings.maximumLODLevel = _maximumLodLevel;
            QualitySettings.anisotropicFiltering = _anisotropicFiltering;
            QualitySettings.softParticles = _softParticles;
            QualitySettings.realtimeReflectionProbes = _realtimeReflectionProbes;
            // This also empties SceneLighting's light snapshot, so a second restore resets only
            // ambient and reflection intensity.
            SceneLighting.Restore();
        }
    }

    /// <summary>
    /// Plain value holder for one preset: the first group of fields goes to QualitySettings, and
    /// the second goes to RenderSettings and light shadows through SceneLighting.
    /// </summary>
    internal sealed class GraphicsProfile
    {
        public int PixelLights;
        public ShadowResolution ShadowResolution;
        public float ShadowDistance;
        public int ShadowCascades;
        public float LodBias;
        public int MaximumLodLevel;
        public AnisotropicFiltering AnisotropicFiltering;
        public bool SoftParticles;
        public bool RealtimeReflectionProbes;

        public float AmbientIntensity;
        public float ReflectionIntensity;
        public float DirectionalShadowStrength;
        public float DirectionalShadowBias;
        public float DirectionalShadowNormalBias;
        public float LocalShadowStrength;
        public LightShadows LocalShadowMode;

        /// <summary>
        /// Builds a new object on every call, so changing one result never affects another.
        /// </summary>
        public static GraphicsProfile For(VisualPreset preset)
        {
            switch (preset)
            {
                case VisualPreset.Performance:
                    return new GraphicsProfile
                    {
                        PixelLights = 3,
                        ShadowResolution = ShadowResolution.Medium,
                        ShadowDistance = 38f,
                        ShadowCascades = 2,
                        LodBias = 1.15f,
                        MaximumLodLevel = 0,
                        AnisotropicFiltering = AnisotropicFiltering.Enable,
                        SoftParticles = true,
                        RealtimeReflectionProbes = false,
                        AmbientIntensity = 0.92f,
                        ReflectionIntensity = 1.0f,
                        DirectionalShadowStrength = 0.92f,
                        DirectionalShadowBias = 0.055f,
                        DirectionalShadowNormalBias = 0.35f,
                        LocalShadowStrength = 0.85f,
                        LocalShadowMode = LightShadows.Hard
                    };

                case VisualPreset.Cinematic:
                    return new GraphicsProfile
                    {
                        PixelLights = 8,
                        ShadowResolution = ShadowResolution.VeryHigh,
                        ShadowDistance = 90f,
                        ShadowCascades = 4,
                        LodBias = 2.25f,
                        MaximumLodLevel = 0,
                        AnisotropicFiltering = AnisotropicFiltering.ForceEnable,
                        SoftParticles = true,
                        RealtimeReflectionProbes = true,
                        AmbientIntensity = 0.96f,
                        ReflectionIntensity = 1.03f,
                        DirectionalShadowStrength = 1.0f,
                        DirectionalShadowBias = 0.035f,
                        DirectionalShadowNormalBias = 0.22f,
                        LocalShadowStrength = 0.95f,
                        LocalShadowMode = LightShadows.Soft
                    };

                // Every preset other than Performance and Cinematic, Realism included, gets these
                // values.
                default:
                    return new GraphicsProfile
                    {
                        PixelLights = 5,
                        ShadowResolution = ShadowResolution.High,
                        ShadowDistance = 58f,
                        ShadowCascades = 4,
                        LodBias = 1.55f,
                        MaximumLodLevel = 0,
                        AnisotropicFiltering = AnisotropicFiltering.ForceEnable,
                        SoftParticles = true,
                        RealtimeReflectionProbes = false,
                        AmbientIntensity = 0.95f,
                        ReflectionIntensity = 1.01f,
                        DirectionalShadowStrength = 0.97f,
                        DirectionalShadowBias = 0.045f,
                        DirectionalShadowNormalBias = 0.28f,
                        LocalShadowStrength = 0.90f,
                        LocalShadowMode = LightShadows.Soft
                    };
            }
        }
    }
}
