/*
 * A resource manager that builds its resource sets from XML translation files instead of compiled
 * resources. String lookups reach InternalGetResourceSet, which creates one XmlResourceSet per
 * culture name and caches it in the inherited ResourceSets table.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace Ralbevel.Localization
{
    /// <summary>
    /// XmlResourceManager for translation based on a XML file
    /// </summary>
    public sealed class XmlResourceManager : ResourceManager, IDisposable
    {
        public XmlResourceManager( string baseName, Assembly assembly, Type usingResourceSet )
            :
            base( baseName, assembly, usingResourceSet )
        {
        }

        // overrides the InternalGetResourceSet, All the GetString, GerObject resolves to this finally
        protected override ResourceSet InternalGetResourceSet( CultureInfo culture, bool createIfNotExists, bool tryParents )
        {
            if ( culture == null )
            {
                throw new ArgumentNullException( "culture" );
            }

            // An invariant or other unnamed culture is replaced by the thread's current UI
            // culture, so lookups without a specific culture use the UI language.
            if ( string.IsNullOrEmpty( culture.Name ) )
            {
                culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            }

            // Only five-character names such as en-US get a set; a neutral name such as en is
            // never added, and the Hashtable indexer below then returns null.
            if ( culture.Name.Length == 5 && !ResourceSets.Contains( culture.Name ) )
            {
                if ( createIfNotExists )
                {
                    ResourceSets.Add( culture.Name, new XmlResourceSet( culture ) );
                }
            }

            return ( XmlResourceSet )ResourceSets[culture.Name];
        }

        public void Dispose()
        {
            // Closes every cached resource set through the base class before finalization is
            // suppressed.
            ReleaseAllResources();

            GC.SuppressFinalize( this );
        }
    }
}
