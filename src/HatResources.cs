/*
 * Puts a Resources override in front of the one already set. It builds hat objects on request and
 * passes every other load along the chain. Install stores the previous override, Load answers hat
 * ids, and anything unanswered goes to the stored override through reflection, or to Unity's
 * default loading.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
namespace HatsHatsHats
{
    // Answers Resources loads for the hats, and forwards everything else to the override that was
    // there before, or to the default.
    internal class HatResources : ResourcesAPI
    {
        private static ResourcesAPI previous;
        private static readonly MethodInfo LoadMethod;

        static HatResources()
        {
            // Load is protected, so the stored override can only be called through reflection.
            LoadMethod = AccessTools.Method(typeof(ResourcesAPI), "Load", new[] { typeof(string), typeof(Type) });
        }

        public static void Install()
        {
            // Keeping the override that was already set lets earlier overrides still answer their
            // own paths.
            previous = ResourcesAPI.overrideAPI;
            ResourcesAPI.overrideAPI = new HatResources();
        }

        protected override UnityEngine.Object Load(string path, Type systemTypeInstance)
        {
            // Only answer when a GameObject (or anything) is asked for, so other requests for the
            // same path still go where they went.
            if (Hats.Get(path) != null)
            {
                // Answers a null type or any type a GameObject can be assigned to, such as
                // GameObject or Object; a Sprite request for the same path is forwarded.
                if (systemTypeInstance == null || systemTypeInstance.IsAssignableFrom(typeof(GameObject)))
                {
                    try
                    {
                        UnityEngine.Object o = Hats.Template(path);
                        // A null template, as when the holiday hat prefab is missing, falls
                        // through to the chain.
                        if (o != null) return o;
                    }
                    catch (Exception e) { Plugin.Log.LogError("Couldn't create the hat " + path + ": " + e); }
                }
            }

            // The stored override gets the same path and type unchanged.
            if (previous != null && LoadMethod != null) return (UnityEngine.Object)LoadMethod.Invoke(previous, new object[] { path, systemTypeInstance });
            return base.Load(path, systemTypeInstance);
        }
    }
}
