// Stand-in for MonoMod.RuntimeDetour's HookGen: keeps the hooks on each method, and the stand-in game runs its hookable methods through them
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        public static void Add(MethodBase method, Delegate hook)
        {
            if (!hooks.TryGetValue(method, out List<Delegate> methodHooks))
            {
                hooks[method] = methodHooks = new List<Delegate>();
            }
            methodHooks.Add(hook);
        }

        // Takes off the hook equal to the one given: a new delegate of the same method is equal
        public static void Remove(MethodBase method, Delegate hook)
        {
            hooks[method].Remove(hook);
        }

        // A call goes to the newest hook, which gets as orig the next hook, or last the method's own body
        internal static void Run<T>(MethodBase method, Action<T> body, T self)
        {
            Action<T> call = body;
            if (hooks.TryGetValue(method, out List<Delegate> methodHooks))
            {
                foreach (Action<Action<T>, T> hook in methodHooks)
                {
                    Action<T> orig = call;
                    call = instance => hook(orig, instance);
                }
            }
            call(self);
        }
    }
}
