/*
 * Drives the mod outside the game and prints what it has changed. Host.Start starts the mod, and
 * the Host.Add calls build a scene with a blood and a dust particle system, renderers with plain
 * and emissive materials, and three lights. OnSceneWasInitialized then signals the scene load, and
 * Host.Frames runs the clock past the mod's one-second wait, so the first printout already shows
 * the first refresh. Each command-line argument is pressed as a menu element, followed by a
 * quarter second of frames and a fresh printout. A press that throws ArgumentException ends the
 * run with exit code 1.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Rendering;

namespace LumaLab.Example
{
    /// <summary>
    /// Starts the mod, lays out one small scene, runs past the first refresh, presses each BoneMenu
    /// element named on the command line and prints what the mod has set.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Invariant culture keeps a dot as the decimal separator in every number printed
            // below, whatever the machine's locale.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var mod = Host.Start();

            Host.AddParticles("BloodSpray", "BloodSprayMaterial");
            Host.AddParticles("Dust", "DustMaterial");
            Host.AddRenderer("Bathroom_Mirror", new Material("Default"));
            Host.AddRenderer("Window", new Material("Default"));
            Host.AddRenderer("Crate", new Material("SteelPlate"));
            Host.AddRenderer("Pistol", new Material("Default"));
            Host.AddRenderer("Floor", new Material("Concrete"));
            // The sign's strongest channel, 2.4, is above the default bloom threshold of 1.75, and
            // the lamp's 0.9 is below it, so only the sign's emission should rise.
            Host.AddRenderer("Sign", Host.Emissive("NeonSign", new Color(2.4f, 0.6f, 1.2f)));
            Host.AddRenderer("Lamp", Host.Emissive("LampShade", new Color(0.9f, 0.8f, 0.6f)));
            Host.AddLight("Sun", LightType.Directional, LightShadows.Hard);
            Host.AddLight("Fill", LightType.Directional, LightShadows.None);
            Host.AddLight("Bulb", LightType.Point, LightShadows.Hard);
            mod.OnSceneWasInitialized(1, "Example");

            Host.Frames(mod, 1.5f);
            Print("after the first refresh");
            foreach (var command in args)
            {
                try
                {
                    Host.Press(command);
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine(e.Message);
                    return 1;
                }
                Host.Frames(mod, 0.25f);
                Print("after \"" + command + "\"");
            }
            return 0;
        }

        private static void Print(string title)
        {
            Console.WriteLine("== " + title);
            Console.WriteLine($"QualitySettings: pixelLightCount {QualitySettings.pixelLightCount}, shadowResolution {QualitySettings.shadowResolution}, shadowDistance {QualitySettings.shadowDistance:0.##}, shadowCascades {QualitySettings.shadowCascades}, lodBias {QualitySettings.lodBias:0.###}, maximumLODLevel {QualitySettings.maximumLODLevel}, anisotropicFiltering {QualitySettings.anisotropicFiltering}, softParticles {QualitySettings.softParticles}, realtimeReflectionProbes {QualitySettings.realtimeReflectionProbes}");
            Console.WriteLine($"RenderSettings: ambientIntensity {RenderSettings.ambientIntensity:0.###}, reflectionIntensity {RenderSettings.reflectionIntensity:0.###}");
            foreach (var light in UnityEngine.Object.FindObjectsOfType<Light>())
                Console.WriteLine($"Light {light.name} ({light.type}): shadows {light.shadows}, strength {light.shadowStrength:0.###}, bias {light.shadowBias:0.###}, normal bias {light.shadowNormalBias:0.###}");
            // One block serves all renderers: each GetPropertyBlock replaces its contents, and a
            // metallic or smoothness that was never set reads as 0.
            var block = new MaterialPropertyBlock();
            foreach (var renderer in UnityEngine.Object.FindObjectsOfType<Renderer>())
            {
                renderer.GetPropertyBlock(block);
                Console.WriteLine($"Renderer {renderer.name}: metallic {block.GetFloat("_Metallic"):0.###}, smoothness {block.GetFloat("_Smoothness"):0.###}, probes {renderer.reflectionProbeUsage}");
            }
            foreach (var material in UnityEngine.Object.FindObjectsOfType<Material>())
            {
                // Only materials that were given an emission colour pass this check, so plain
                // materials are left out of the printout.
                if (material.HasProperty("_EmissionColor"))
                    Console.WriteLine($"Material {material.name}: emission {Format(material.GetColor("_EmissionColor"))}");
            }
            foreach (var system in UnityEngine.Object.FindObjectsOfType<ParticleSystem>())
            {
                var main = system.main;
                Console.WriteLine($"ParticleSystem {system.name}: start colour {Format(main.startColor.colorMin)}..{Format(main.startColor.colorMax)}, size {main.startSize.constantMax:0.####}, lifetime {main.startLifetime.constantMax:0.###}");
            }
        }

        /// <summary>
        /// Drops alpha and rounds each channel to three decimal places.
        /// </summary>
        private static string Format(Color color)
        {
            return $"({color.r:0.###}, {color.g:0.###}, {color.b:0.###})";
        }
    }
}
