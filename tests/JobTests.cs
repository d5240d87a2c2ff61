/*
 * Checks each job of the mod by driving it as the loader and the game would. Boot starts from a
 * cleared scene and a fresh preferences file; each test then adds objects through Host, signals a
 * scene load, moves time with Host.Frames and presses menu elements with Host.Press. Results are
 * read back from QualitySettings, RenderSettings, light fields, renderer property blocks, material
 * colours, particle modules and the saved preferences file. The engine classes, the menu and the
 * mod hold static state, and all tests share one preferences file on disk, so the assembly
 * attribute runs the tests one at a time.
 */
using System;
using System.IO;
using System.Linq;
using BoneLib.BoneMenu;
using LumaLab.Example;
using MelonLoader;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using static System.FormattableString;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LumaLab.Tests
{
    /// <summary>
    /// One test a job, each driving Core as the loader and the game do, with the rules that the job
    /// rests on. The mod keeps its state in statics, so each test clears the scene first.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The preferences path is read at each CreateEntry and written on every save; Boot
        /// overwrites it before each start.
        /// </summary>
        private const string PreferencesFile = "UserData/MelonPreferences.cfg";
        /// <summary>
        /// These are the values the Realism preset writes, in the order that Quality prints them.
        /// </summary>
        private const string Realism = "5 High 58 4 1.55 0 ForceEnable True False";
        // Smoothness that each class gets at the default Reflection Strength 0.8.
        private const float Mirror = 0.984f, Glass = 0.944f, Metal = 0.792f, Gun = 0.72f;

        /// <summary>
        /// Empty preferences leave every entry at its default, since Saved finds no line and
        /// CreateEntry falls back to the default. Destroying all live objects and resetting the
        /// clock and the touched settings keeps one test's scene and values out of the next.
        /// </summary>
        private static MelonMod Boot(string preferences = "")
        {
            foreach (var obj in UnityEngine.Object.FindObjectsOfType<UnityEngine.Object>())
                UnityEngine.Object.Destroy(obj);
            Directory.CreateDirectory("UserData");
            File.WriteAllText(PreferencesFile, preferences);
            Time.realtimeSinceStartup = 0f;
            // Starting at 1 makes the presets' 0 for maximumLODLevel and their pixel light counts
            // show up as changes.
            QualitySettings.pixelLightCount = QualitySettings.maximumLODLevel = 1;
            QualitySettings.shadowDistance = 150f;
            RenderSettings.ambientIntensity = RenderSettings.reflectionIntensity = 1f;
            return Host.Start();
        }

        /// <summary>
        /// 1.1 s of frames passes the one-second wait after a scene load, so the first refresh has
        /// run by the time Load returns.
        /// </summary>
        private static void Load(MelonMod mod)
        {
            mod.OnSceneWasInitialized(1, "Test");
            Host.Frames(mod, 1.1f);
        }

        private static string Quality()
        {
            return Invariant($"{QualitySettings.pixelLightCount} {QualitySettings.shadowResolution} {QualitySettings.shadowDistance} {QualitySettings.shadowCascades} {QualitySettings.lodBias} {QualitySettings.maximumLODLevel} {QualitySettings.anisotropicFiltering} {QualitySettings.softParticles} {QualitySettings.realtimeReflectionProbes}");
        }

        private static string Shadows(Light light)
        {
            return Invariant($"{light.shadows} {light.shadowStrength} {light.shadowBias} {light.shadowNormalBias}");
        }

        /// <summary>
        /// Copy clears the block first, so a renderer that was never given a smoothness reads 0.
        /// </summary>
        private static float Smoothness(Renderer renderer)
        {
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            return block.GetFloat("_Smoothness");
        }

        private static float Emission(Material material)
        {
            return material.GetColor("_EmissionColor").r;
        }

        private static float Size(ParticleSystem system)
        {
            return system.main.startSize.constantMax;
        }

        /// <summary>
        /// The expected file has one [LumaLab] section holding all thirteen defaults, because
        /// CreateCategory replaces any category of the same name and Save writes every entry.
        /// </summary>
        [Fact]
        public void StartCreatesEntriesAndMenuAndLogs()
        {
            var stdout = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            Boot();
            Console.SetOut(stdout);

            Assert.Contains("LumaLab v2 initialized", log.ToString());
            Assert.Equal(16, Page.Root.Pages.Last(p => p.Name == "LumaLab").Elements.Count);
            // The press triggers a save; Preset = 1 is Realism, as the saves checked in
            // EachMenuElementStoresSavesAndApplies show.
            Host.Press("Realism Preset");
            Assert.Equal(new[]
            {
                "[LumaLab]", "Enabled = True", "Preset = 1", "LightingTuning = True", "LocalLightShadows = True",
                "ShadowDistanceScale = 1", "LODScale = 1", "SelectiveBloom = True", "BloomThreshold = 1.75",
                "BloomIntensity = 0.16", "MaterialReflections = True", "ReflectionStrength = 0.8",
                "BloodParticleReplacement = True", "BloodParticleSize = 1.15"
            }, File.ReadAllLines(PreferencesFile));
        }

        /// <summary>
        /// Taking the first refresh at 1 s, blood passes fall at 1.75 s and graphics passes at 7 s;
        /// the checks at 1.6 and 1.9 s, and at 6.7 and 7.2 s, fall on either side of them.
        /// </summary>
        [Fact]
        public void SceneLoadWaitsOneSecondThenRefreshesOnTimers()
        {
            var mod = Boot();
            var blood = Host.AddParticles("Blood", "Plain");
            mod.OnSceneWasInitialized(1, "A");
            Host.Frames(mod, 0.9f);
            Assert.Equal(150f, QualitySettings.shadowDistance);
            Assert.Equal(1f, Size(blood));

            Host.Frames(mod, 0.2f);
            Assert.Equal(58f, QualitySettings.shadowDistance);
            Assert.Equal(1.15f, Size(blood), 3);

            // Blood every 0.75 s, graphics every 6 s.
            var later = Host.AddParticles("Blood", "Plain");
            // A value set by hand stands until the next graphics pass writes the preset again.
            QualitySettings.shadowDistance = 10f;
            Host.Frames(mod, 0.5f);
            Assert.Equal(1f, Size(later));
            Host.Frames(mod, 0.3f);
            Assert.Equal(1.15f, Size(later), 3);
            Host.Frames(mod, 4.8f);
            Assert.Equal(10f, QualitySettings.shadowDistance);
            Host.Frames(mod, 0.5f);
            Assert.Equal(58f, QualitySettings.shadowDistance);

            // A new scene takes a new baseline and changes blood systems again.
            QualitySettings.shadowDistance = 33f;
            // Scene B records 33 as its baseline, which the Enabled press below puts back, and
            // changes the still-live blood system again: 1.15 × 1.15 ≈ 1.3225.
            mod.OnSceneWasInitialized(2, "B");
            Host.Frames(mod, 1.1f);
            Assert.Equal(1.15f * 1.15f, Size(blood), 3);
            Host.Press("Enabled");
            Assert.Equal(33f, QualitySettings.shadowDistance);
        }

        [Fact]
        public void PresetsWriteQualitySettingsWithClampedScales()
        {
            var mod = Boot();
            Load(mod);
            Assert.Equal(Realism, Quality());
            Host.Press("Performance Preset");
            Assert.Equal("3 Medium 38 2 1.15 0 Enable True False", Quality());
            Host.Press("Cinematic Preset");
            Assert.Equal("8 VeryHigh 90 4 2.25 0 ForceEnable True True", Quality());

            // Eleven 0.05 steps would take both scales to 1.55, yet the values stop at 120 and 3.0
            // rather than 90 × 1.55 = 139.5 and 2.25 × 1.55 ≈ 3.49.
            for (int i = 0; i < 11; i++)
            {
                Host.Press("Shadow Distance Scale+");
                Host.Press("LOD Detail Scale+");
            }
            Assert.Equal((120f, 3.0f), (QualitySettings.shadowDistance, QualitySettings.lodBias));
            Host.Press("Performance Preset");
            // Twenty steps down still leave the LOD bias at 0.7 under Performance, so it has a
            // lower bound.
            for (int i = 0; i < 20; i++)
                Host.Press("LOD Detail Scale-");
            Assert.Equal(0.7f, QualitySettings.lodBias);
        }

        [Fact]
        public void LightingTunesIntensitiesAndShadowsByItsSwitches()
        {
            var mod = Boot();
            var sun = Host.AddLight("Sun", LightType.Directional, LightShadows.Hard);
            var fill = Host.AddLight("Fill", LightType.Directional, LightShadows.None);
            var bulb = Host.AddLight("Bulb", LightType.Point, LightShadows.Hard);
            Load(mod);
            Assert.Equal((0.95f, 1.01f), (RenderSettings.ambientIntensity, RenderSettings.reflectionIntensity));
            Assert.Equal("Soft 0.97 0.045 0.28", Shadows(sun));
            // The fill light had no shadows and keeps the Light defaults; the point light turns
            // soft at strength 0.9 but keeps the default biases that the sun's tuning changes.
            Assert.Equal("None 1 0.05 0.4", Shadows(fill));
            Assert.Equal("Soft 0.9 0.05 0.4", Shadows(bulb));

            // With both switches off, Cinematic still retunes the sun's shadows, while ambient
            // stays at 0.95 and the bulb stays as it was, so switching off does not put those
            // values back.
            Host.Press("Lighting Tuning");
            Host.Press("Local Light Shadows");
            Host.Press("Cinematic Preset");
            Assert.Equal(0.95f, RenderSettings.ambientIntensity);
            Assert.Equal("Soft 1 0.035 0.22", Shadows(sun));
            Assert.Equal("Soft 0.9 0.05 0.4", Shadows(bulb));
        }

        /// <summary>
        /// The material shared by both signs is boosted once, 2 × 1.16 = 2.32 rather than 2 × 1.16
        /// × 1.16, and the graphics pass six seconds later does not raise it again.
        /// </summary>
        [Fact]
        public void BloomBoostsBrightEmissionOnceAndPutsItBackWhenOff()
        {
            var mod = Boot();
            var bright = Host.Emissive("Neon", new Color(2f, 0.5f, 0.5f));
            var dim = Host.Emissive("Lamp", new Color(1.5f, 1.5f, 1.5f));
            var hidden = Host.Emissive("Hidden", new Color(3f, 0f, 0f));
            Host.AddRenderer("SignA", bright);
            Host.AddRenderer("SignB", bright);
            Host.AddRenderer("Lamp", dim);
            // A material seen only on a disabled renderer keeps its 3, and the lamp's 1.5 lies
            // below the default threshold of 1.75.
            Host.AddRenderer("Off", hidden).enabled = false;
            Load(mod);
            Assert.Equal(2.32f, Emission(bright), 3);
            Assert.Equal((1.5f, 3f), (Emission(dim), Emission(hidden)));

            Host.Frames(mod, 6f);
            Assert.Equal(2.32f, Emission(bright), 3);
            Host.Press("Selective Bloom");
            Assert.Equal(2f, Emission(bright));
        }

        /// <summary>
        /// Name matches rank mirror first, then glass, gun and metal, and the renderer's name
        /// counts before its material's, so Window with a Mirror material is glass. Without a name
        /// match, metallic 0.55 or smoothness 0.82 means metal, metallic 0.54 means no class, and
        /// render queue 3000 means glass.
        /// </summary>
        [Fact]
        public void ReflectionsClassifyRenderersAndPutOriginalsBack()
        {
            var mod = Boot();
            Material With(string property, float value)
            {
                var material = new Material("Plain");
                material.SetFloat(property, value);
                return material;
            }
            // It has the same name as the mirror but is disabled, so it is skipped.
            var disabled = Host.AddRenderer("Mirror", new Material("Plain"));
            disabled.enabled = false;
            var original = Host.AddRenderer("Mirror", new Material("Plain"));
            // A smoothness already in the block, which turning reflections off must bring back.
            var block = new MaterialPropertyBlock();
            block.SetFloat("_Smoothness", 0.1f);
            original.SetPropertyBlock(block);
            var expected = new (Renderer Renderer, float Smoothness)[]
            {
                (Host.AddRenderer("MirrorGlass", new Material("Plain")), Mirror),
                (Host.AddRenderer("GlassGun", new Material("Plain")), Glass),
                (Host.AddRenderer("GunMetal", new Material("Plain")), Gun),
                (Host.AddRenderer("SteelBeam", new Material("Plain")), Metal),
                (Host.AddRenderer("Window", new Material("Mirror")), Glass),
                (Host.AddRenderer("Crate", new Material("ChromeTrim")), Metal),
                (Host.AddRenderer("Crate", With("_Metallic", 0.55f)), Metal),
                (Host.AddRenderer("Crate", With("_Smoothness", 0.82f)), Metal),
                (Host.AddRenderer("Crate", new Material("Plain") { renderQueue = 3000 }), Glass),
                (Host.AddRenderer("Crate", With("_Metallic", 0.54f)), 0f),
                (disabled, 0f),
                (original, Mirror)
            };
            Load(mod);
            // Six more seconds run another graphics pass, so the expected values must also hold
            // after a repeat.
            Host.Frames(mod, 6f);
            foreach (var (renderer, smoothness) in expected)
                Assert.Equal(smoothness, Smoothness(renderer), 3);
            Assert.Equal(ReflectionProbeUsage.BlendProbes, original.reflectionProbeUsage);

            Host.Press("Material Reflections");
            Assert.Equal(0.1f, Smoothness(original));
            Assert.Equal(ReflectionProbeUsage.Off, original.reflectionProbeUsage);
        }

        /// <summary>
        /// Blood is recognised by the system's name or its material's name; Dust, with neither,
        /// keeps size 1.
        /// </summary>
        [Fact]
        public void BloodSystemsChangeOncePerScene()
        {
            var mod = Boot();
            var named = Host.AddParticles("NPC_BloodSpray", "Plain");
            var byMaterial = Host.AddParticles("Spray", "GoreMat");
            var plain = Host.AddParticles("Dust", "Plain");
            Load(mod);
            Host.Frames(mod, 1f);
            foreach (var system in new[] { named, byMaterial })
            {
                var main = system.main;
                var renderer = system.GetComponent<ParticleSystemRenderer>();
                Assert.Equal((0.32f, 0.62f), (main.startColor.colorMin.r, main.startColor.colorMax.r));
                Assert.Equal("1.15 1.15 4.25 4.25", Invariant($"{main.startSize.constantMin} {main.startSize.constantMax} {main.startLifetime.constantMin} {main.startLifetime.constantMax}"));
                Assert.Equal((ParticleSystemSortMode.Distance, 0.0015f, 0.18f), (renderer.sortMode, renderer.minParticleSize, renderer.maxParticleSize));
            }
            Assert.Equal(1f, Size(plain));

            // The size slider reaches only systems not yet changed.
            Host.Press("Blood Particle Size+");
            // The slider now reads 1.2: the new system gets 1 × 1.2, while the one changed before
            // keeps 1.15.
            var later = Host.AddParticles("Blood", "Plain");
            Host.Frames(mod, 1f);
            Assert.Equal(1.15f, Size(named), 3);
            Assert.Equal(1.2f, Size(later), 3);
        }

        [Fact]
        public void EachMenuElementStoresSavesAndApplies()
        {
            var mod = Boot();
            Load(mod);
            Host.Press("Cinematic Preset");
            Assert.Equal(8, QualitySettings.pixelLightCount);

            // Each slider moves one step: threshold 1.75 + 0.05 = 1.8, intensity 0.16 + 0.01 =
            // 0.17, strength 0.8 − 0.05 = 0.75, size 1.15 − 0.05 = 1.1, and the scales 1 ± 0.05.
            var presses = new (string Command, string Saved)[]
            {
                ("Performance Preset", "Preset = 0"), ("Cinematic Preset", "Preset = 2"), ("Realism Preset", "Preset = 1"),
                ("Enabled", "Enabled = False"), ("Enabled", "Enabled = True"), ("Selective Bloom", "SelectiveBloom = False"),
                ("Material Reflections", "MaterialReflections = False"),
                ("Blood Particle Replacement", "BloodParticleReplacement = False"),
                ("Lighting Tuning", "LightingTuning = False"), ("Local Light Shadows", "LocalLightShadows = False"),
                ("Bloom Threshold+", "BloomThreshold = 1.8"), ("Bloom Intensity+", "BloomIntensity = 0.17"),
                ("Reflection Strength-", "ReflectionStrength = 0.75"), ("Blood Particle Size-", "BloodParticleSize = 1.1"),
                ("Shadow Distance Scale-", "ShadowDistanceScale = 0.95"), ("LOD Detail Scale+", "LODScale = 1.05"),
                ("Restore Game Defaults", "Enabled = False")
            };
            foreach (var (command, saved) in presses)
            {
                Host.Press(command);
                Assert.Contains(saved, File.ReadAllLines(PreferencesFile));
            }
            // Trimming + and - folds each slider's pair of buttons into one name, so the presses
            // cover all 16 menu elements.
            Assert.Equal(16, presses.Select(p => p.Command.TrimEnd('+', '-')).Distinct().Count());
        }

        /// <summary>
        /// While the mod is off, timed passes change nothing, not even a blood system added
        /// afterwards; turning it on reapplies quality, bloom and reflections at once, before any
        /// frame runs.
        /// </summary>
        [Fact]
        public void EnabledOffRestoresEveryModuleAndOnBringsThemBack()
        {
            var mod = Boot();
            var baseline = Quality();
            var neon = Host.Emissive("Neon", new Color(2f, 0f, 0f));
            Host.AddRenderer("Sign", neon);
            var mirror = Host.AddRenderer("Mirror", new Material("Plain"));
            Load(mod);
            Host.Press("Enabled");
            var blood = Host.AddParticles("Blood", "Plain");
            Host.Frames(mod, 7f);
            Assert.Equal(baseline, Quality());
            Assert.Equal((2f, 0f, 1f), (Emission(neon), Smoothness(mirror), Size(blood)));

            Host.Press("Enabled");
            Assert.Equal(Realism, Quality());
            Assert.Equal(2.32f, Emission(neon), 3);
            Assert.Equal(Mirror, Smoothness(mirror), 3);
        }

        [Fact]
        public void RestoreGameDefaultsPutsTheSceneBaselineBack()
        {
            var mod = Boot();
            var baseline = Quality();
            var sun = Host.AddLight("Sun", LightType.Directional, LightShadows.Hard);
            var bulb = Host.AddLight("Bulb", LightType.Point, LightShadows.Hard);
            var neon = Host.Emissive("Neon", new Color(2f, 0f, 0f));
            Host.AddRenderer("Sign", neon);
            var mirror = Host.AddRenderer("Mirror", new Material("Plain"));
            Load(mod);
            // Restore saves Enabled as off and also returns lights and render settings to their
            // values before the load: Hard shadows with the Light defaults 1, 0.05 and 0.4.
            Host.Press("Restore Game Defaults");
            Assert.Contains("Enabled = False", File.ReadAllLines(PreferencesFile));
            Assert.Equal(baseline, Quality());
            Assert.Equal((1f, 1f), (RenderSettings.ambientIntensity, RenderSettings.reflectionIntensity));
            Assert.Equal("Hard 1 0.05 0.4", Shadows(sun));
            Assert.Equal("Hard 1 0.05 0.4", Shadows(bulb));
            Assert.Equal((2f, 0f), (Emission(neon), Smoothness(mirror)));
        }

        /// <summary>
        /// Saved values out of range come back clamped: Preset 5 acts as Cinematic, and
        /// BloomIntensity 5 takes the neon's 2 to 3.5, a factor of 1.75 against 1.16 at the default
        /// 0.16.
        /// </summary>
        [Fact]
        public void SavedPreferencesComeBackClamped()
        {
            var mod = Boot("[LumaLab]\nPreset = 5\nBloomIntensity = 5\n");
            var neon = Host.Emissive("Neon", new Color(2f, 0f, 0f));
            Host.AddRenderer("Sign", neon);
            Load(mod);
            Assert.Equal("8 VeryHigh 90 4 2.25 0 ForceEnable True True", Quality());
            Assert.Equal(3.5f, Emission(neon), 3);
        }
    }
}
