/*
 * Turns metadata tokens into runtime type and field handles, resolving them against the first
 * module returned for the assembly that declares MetadataTokenResolver. The static constructor
 * captures that module's handle once, and both resolver methods read it, so tokens must come from
 * that module. The remaining helpers wrap reflection calls behind object-typed parameters or
 * return constant booleans. Every method is marked NoInlining, so the JIT keeps each one as a
 * separate call.
 */
using System;
using System.Runtime;
using System.Reflection;
using System.Security;
using System.Security.Policy;

namespace RuntimeHandles {
    class MetadataTokenResolver {
        /// <summary>
        /// Set only by the static constructor, which the runtime runs before ResolveTypeHandle or
        /// ResolveFieldHandle can read this field.
        /// </summary>
        internal static ModuleHandle moduleHandle;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static RuntimeTypeHandle ResolveTypeHandle(int token) { return moduleHandle.GetRuntimeTypeHandleFromMetadataToken(token); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static RuntimeFieldHandle ResolveFieldHandle(int token) { return moduleHandle.GetRuntimeFieldHandleFromMetadataToken(token); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MetadataTokenResolver() {
            GetTypeFromHandle(GetType().TypeHandle);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static MetadataTokenResolver() {
            // GetModules returns a Module array typed as object, so it is cast back to object[]
            // and element 0 supplies the handle.
            moduleHandle = GetModuleHandle(((object[])GetModules(GetTypeFromHandle(typeof(MetadataTokenResolver).TypeHandle).Assembly))[0]);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AlwaysTrue() { return true; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AlwaysFalse() { return false; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Type GetTypeFromHandle(RuntimeTypeHandle e) { return Type.GetTypeFromHandle(e); }
        /// <summary>
        /// The argument is cast inside, so passing anything but an Assembly here, or anything but a
        /// Module to GetModuleHandle, throws InvalidCastException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetModules(object e) { return ((Assembly)e).GetModules(); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static ModuleHandle GetModuleHandle(object e) { return ((Module)e).ModuleHandle; }
    }
}
