/*
 * Implements the translation provider over a standard .NET ResourceManager that reads compiled
 * resources for the given base name and assembly. Translate returns the string for a key, and this
 * provider offers no language list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Ralbevel.Localization
{
    /// <summary>
    /// Resx file translation provider
    /// </summary>
    public class ResxTranslationProvider : ITranslationProvider
    {
        // ------------------------------------------------------------------
        //Member Var
        private readonly ResourceManager _resourceManager;

        public ResxTranslationProvider( string baseName, Assembly assembly )
        {
            _resourceManager = new ResourceManager( baseName, assembly );
        }

        public object Translate( string key )
        {
            // GetString looks up the key under the current UI culture, falling back through parent
            // cultures, and returns null when no resource has the key.
            return _resourceManager.GetString( key );
        }

        public IList<CultureInfo> Languages
        {
            get
            {
                // Any read of the language list throws, so callers must not query it on this
                // provider.
                throw new NotSupportedException();
            }
        }
    }
}
