using System;
using System.Linq;
using System.Reflection;
using BoneLib.BoneMenu;
using MelonLoader;
using UnityEngine;

namespace LumaLab.Example
{
    /// <summary>
    /// Plays the mod loader and the game: starts the mod that the assembly's MelonInfo names, lays
    /// out scene objects, runs frames and presses elements of its BoneMenu page.
    /// </summary>
    internal static class Host
    {
        public static MelonMod Start()
        {
            var info = Assembly.Load("LumaLab").GetCustomAttribute<MelonInfoAttribute>();
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.OnInitializeMelon();
            return mod;
        }

        /// <summary>
        /// Runs frames of 0.05 s for the given time.
        /// </summary>
        public static void Frames(MelonMod mod, float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < end)
            {
                Time.realtimeSinceStartup += 0.05f;
                mod.OnUpdate();
            }
        }

        /// <summary>
        /// "Name" presses a function or flips a toggle; "Name+" and "Name-" move a slider one step.
        /// </summary>
        public static void Press(string command)
        {
            int step = command.EndsWith("+") ? 1 : command.EndsWith("-") ? -1 : 0;
            string name = step == 0 ? command : command.Substring(0, command.Length - 1);
            Page page = Page.Root.Pages.Last(p => p.Name == "LumaLab");
            Element element = page.Elements.FirstOrDefault(e => e.Name == name);
            if (element == null)
                throw new ArgumentException("The LumaLab page has no element \"" + name + "\".");
            element.Press(step);
        }

        public static ParticleSystem AddParticles(string name, string materialName)
        {
            var gameObject = new GameObject(name);
            gameObject.AddComponent<ParticleSystemRenderer>().sharedMaterial = new Material(materialName);
            return gameObject.AddComponent<ParticleSystem>();
        }

        public static Renderer AddRenderer(string name, Material material)
        {
            var renderer = new GameObject(name).AddComponent<Renderer>();
            renderer.sharedMaterial = material;
            return renderer;
        }

        public static Material Emissive(string name, Color emission)
        {
            var material = new Material(name);
            material.SetColor("_EmissionColor", emission);
            return material;
        }

        public static Light AddLight(string name, LightType type, LightShadows shadows)
        {
            var light = new GameObject(name).AddComponent<Light>();
            light.type = type;
            light.shadows = shadows;
            return light;
        }
    }
}
