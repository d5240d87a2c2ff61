// Stand-in for BoneLib's BoneMenu, the in-game menu that the host game's mod library draws; no
// registry serves it. A page keeps its pages and elements in order, and the host's part presses an
// element by name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BoneLib.BoneMenu
{
    public sealed class Page
    {
        public static readonly Page Root = new Page("Root");

        public readonly string Name;
        public readonly List<Page> Pages = new List<Page>();
        public readonly List<Element> Elements = new List<Element>();

        private Page(string name)
        {
            Name = name;
        }

        public Page CreatePage(string name, Color color)
        {
            var page = new Page(name);
            Pages.Add(page);
            return page;
        }

        public void CreateFunction(string name, Color color, Action action)
        {
            Elements.Add(new Element(name, step => action()));
        }

        public void CreateBool(string name, Color color, bool startValue, Action<bool> callback)
        {
            bool value = startValue;
            Elements.Add(new Element(name, step =>
            {
                value = !value;
                callback(value);
            }));
        }

        public void CreateFloat(string name, Color color, float startValue, float increment, float min, float max, Action<float> callback)
        {
            float value = startValue;
            Elements.Add(new Element(name, step =>
            {
                value = Mathf.Clamp(value + step * increment, min, max);
                callback(value);
            }));
        }
    }

    public sealed class Element
    {
        public readonly string Name;
        private readonly Action<int> _press;

        internal Element(string name, Action<int> press)
        {
            Name = name;
            _press = press;
        }

        /// <summary>
        /// Step is +1 or -1 for a float, which moves one increment that way; functions and bools
        /// ignore it.
        /// </summary>
        public void Press(int step)
        {
            _press(step);
        }
    }
}
