using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;

namespace Ralbevel.Localization
{
    /// <summary>
    /// XmlResourceSet for Resx translation based on a XML file
    /// </summary>
    [SuppressMessage( "Reliability", "CA2000:Dispose objects before losing scope" )]
    public class XmlResourceSet : ResourceSet
    {
        /// <summary>
        /// The reader is handed to the base ResourceSet, which reads all the data at construction
        /// time.
        /// </summary>
        [SuppressMessage( "Reliability", "CA2000:Dispose objects before losing scope" )]
        public XmlResourceSet( CultureInfo cultureInfo ) :
            base( new XmlResourceReader( cultureInfo ) )
        {
        }

        // Returns the preferred resource reader class for this kind of ResourceSet
        public override Type GetDefaultReader()
        {
            // This tells ResourceManager which reader type belongs with this set.
            return typeof( XmlResourceReader );
        }
    }
}
