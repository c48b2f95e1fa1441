/*
 * Its instance constructor looks up a Type from a runtime type handle and discards the result,
 * while its static constructor is empty.
 */
using System;
using System.Security;

namespace ModuleInitialization {

    class TypeInitializer {
        static bool initialized;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Touch() { }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TypeInitializer() {
            // Touch is declared in this class, so the lookup yields TypeInitializer's own Type.
            Type.GetTypeFromHandle(((Action)Touch).Method.DeclaringType.TypeHandle);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static TypeInitializer() {
        }
    }
}
