/*
 * Adds an Each extension that runs an action on every element along with its zero-based position.
 */
namespace ElriZo.Capture
{
    using System;
    using System.Collections.Generic;

    public static class Extension
    {
        public static void Each<T>(this IEnumerable<T> ie, Action<T, int> action)
        {
            var i = 0;
            foreach (T e in ie) action(e, i++);
        }
    }
}
