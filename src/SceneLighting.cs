/*
 * Snapshots and adjusts ambient intensity, reflection intensity and the shadow settings of the
 * scene's lights. Capture records the current values. Apply writes a GraphicsProfile's values to
 * enabled lights that already cast shadows. Restore writes the snapshot back and then clears it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LumaLab
{
    internal static class SceneLighting
    {
        private static readonly List<LightState> _originalLights = new List<LightState>();
        private static bool _capturedRenderSettings;
        private static float _ambientIntensity;
        private static float _reflectionIntensity;

        public static void Capture()
        {
            _originalLights.Clear();
            _ambientIntensity = RenderSettings.ambientIntensity;
            _reflectionIntensity = RenderSettings.reflectionIntensity;
            _capturedRenderSettings = true;

            // FindObjectsOfType returns only active objects, so lights that are inactive at
            // capture time are not in the snapshot.
            var lights = UnityEngine.Object.FindObjectsOfType<Light>();
            if (lights == null)
                return;

            foreach (var light in lights)
            {
                if (light == null)
                    continue;

                _originalLights.Add(new LightState
                {
                    Light = light,
                    Shadows = light.shadows,
                    ShadowStrength = light.shadowStrength,
                    ShadowBias = light.shadowBias,
                    ShadowNormalBias = light.shadowNormalBias
                });
            }
        }

        public static void Apply(GraphicsProfile profile, bool tuneLighting, bool tuneLocalLights)
        {
            if (profile == null)
                return;

            if (tuneLighting)
            {
                RenderSettings.ambientIntensity = profile.AmbientIntensity;
                RenderSettings.reflectionIntensity = profile.ReflectionIntensity;
            }

            var lights = UnityEngine.Object.FindObjectsOfType<Light>();
            if (lights == null)
                return;

            // Lights are found again on every call, so a light added after Capture is changed but
            // has no snapshot entry, and Restore does not revert it.
            foreach (var light in lights)
            {
                if (light == null || !light.enabled)
                    continue;

                if (light.type == LightType.Directional)
                {
                    // Directional lights that cast shadows are switched to soft shadows and tuned
                    // whatever tuneLocalLights says; lights with shadows off are never turned on.
                    if (light.shadows != LightShadows.None)
                    {
                        light.shadows = LightShadows.Soft;
                        light.shadowStrength = profile.DirectionalShadowStrength;
                        light.shadowBias = profile.DirectionalShadowBias;
                        light.shadowNormalBias = profile.DirectionalShadowNormalBias;
                    }
                }
                else if (tuneLocalLights && light.shadows != LightShadows.None)
                {
                    // Other light types take the preset's shadow mode, hard for Performance and
                    // soft for the other presets, plus its strength; their bias is left unchanged.
                    light.shadows = profile.LocalShadowMode;
                    light.shadowStrength = profile.LocalShadowStrength;
                }
            }
        }

        public static void Restore()
        {
            if (_capturedRenderSettings)
            {
                RenderSettings.ambientIntensity = _ambientIntensity;
                RenderSettings.reflectionIntensity = _reflectionIntensity;
            }

            foreach (var item in _originalLights)
            {
                if (item == null || item.Light == null)
                    continue;
                item.Light.shadows = item.Shadows;
                item.Light.shadowStrength = item.ShadowStrength;
                item.Light.shadowBias = item.ShadowBias;
                item.Light.shadowNormalBias = item.ShadowNormalBias;
            }

            // After this, lights changed by a later Apply can only be reverted once Capture runs
            // again.
            _originalLights.Clear();
        }

        private sealed class LightState
        {
            public Light Light;
            public LightShadows Shadows;
            public float ShadowStrength;
            public float ShadowBias;
            public float ShadowNormalBias;
        }
    }
}
