/*
 * Makes shallow copies of any reference-type object by calling object.MemberwiseClone through a
 * cached delegate.
 */
using System;

namespace VelviLin.Core.CgxmlEditor
{
    public static class Clonare
    {
        // Copie superficiala a obiectului, prin object.MemberwiseClone.
        public static T Superficial<T>(T obiect) where T : class
            => (T)_memberwiseClone(obiect);

        /// <summary>
        /// Reflection runs once, when the type initializes; each later call is a plain delegate
        /// invocation.
        /// </summary>
        private static readonly Func<object, object> _memberwiseClone =
            (Func<object, object>)typeof(object)
                .GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .CreateDelegate(typeof(Func<object, object>));
    }
}
