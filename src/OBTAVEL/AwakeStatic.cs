using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Calls every [AwakeStatic] method of the game's assembly once when the application starts;
    /// a type recorded by Done is not awoken again.
    /// </summary>
    public static class AwakeStatic
    {
        private static readonly HashSet<Type> done = new HashSet<Type>();

        [RuntimeInitializeOnLoadMethod]
        private static void AwakeAll()
        {
            done.Clear();

            foreach (Type type in typeof(AwakeStatic).Assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    AwakeStaticAttribute attribute = method.GetCustomAttribute<AwakeStaticAttribute>();
                    if (attribute == null || done.Contains(type)) continue;

                    method.Invoke(null, null);
                    if (attribute.auto_done) Done(type);
                }
            }
        }

        public static void Done(Type type)
        {
            done.Add(type);
        }
    }
}
