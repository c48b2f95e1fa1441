using Ralbevel.ApplicationUtils;
using Ralbevel.Exceptions;
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;

namespace Ralbevel.Localization
{
    /// <summary>
    /// XmlResourceReader for translation based on a XML file
    /// </summary>
    [SuppressMessage( "Reliability", "CA2000:Dispose objects before losing scope" )]
    [SuppressMessage( "Reliability", "CA1063:Implement IDisposable Correctly" )]
    public sealed class XmlResourceReader : IResourceReader, IDisposable
    {
        // Holds list of resources
        private Hashtable resources;

        // culture
        private CultureInfo culture;

        /// <summary>
        /// The file is read once, here. Every later lookup is served from the hashtable built now.
        /// </summary>
        public XmlResourceReader( CultureInfo cultureInfo )
        {
            // Create hashtable for name/value pairs
            resources = new Hashtable();

            // Remember current culture
            this.culture = cultureInfo;

            // Read resources
            ReadResources( cultureInfo );
        }

        /// <summary>
        /// The enumerator yields key/value pairs in hashtable order, which is not the order of the
        /// file.
        /// </summary>
        public IDictionaryEnumerator GetEnumerator()
        {
            // Return the enumerator
            return resources.GetEnumerator();
        }

        /// <summary>
        /// The non-generic GetEnumerator forwards here so that both interfaces return the same
        /// data.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Return the enumerator
            return GetEnumerator();
        }

        public void Close()
        {
            // Close and Dispose do the same thing, which IResourceReader callers expect.
            Dispose();
        }

        public void Dispose()
        {
            // Release data
            resources = null;
            // After this the reader holds no data, and GetEnumerator fails because resources is
            // null.
            culture = null;

            // The class has no finalizer. This call only keeps the standard dispose pattern.
            GC.SuppressFinalize( this );
        }

        // Returns the full path of the specified element.
        private string GetFullPath( XElement xElement )
        {
            // Verify that this is not the root
            if ( xElement.Parent != null )
            {
                // Not the root; recursive call
                return GetFullPath( xElement.Parent ) + "/" + xElement.Name.LocalName;
            }
            else
            {
                // Root
                return "/" + xElement.Name.LocalName;
            }
        }

        // Reads in the resources from the appropriate resource file into a hash table.
        [SuppressMessage( "Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands" )]
        private void ReadResources( CultureInfo cultureInfo )
        {
            // Extract language and region for current culture
            string region = cultureInfo.Name;

            // Build file name for resource (a designer host has no entry assembly)
            string fileName = Assembly.GetEntryAssembly()?.GetName().Name + "_" + region + ".xml";

            // Create path to XML file
            string filePath = Path.Combine( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "translation" ), fileName );

            // Verify that we are in design mode
            if ( TranslationManager.Instance.IsInDesignMode )
            {
                // Yes
                string translationFolderPath = Environment.GetEnvironmentVariable( "TRANSLATIONDIR" );
                // Check for environment variable
                if ( string.IsNullOrEmpty( translationFolderPath ) )
                {
                    // Not available, so use a hardcoded fallback
                    translationFolderPath = @"C:\Translation";
                }
                // Verify that the folder exists
                bool translationFolderExists = Directory.Exists( translationFolderPath );

                // Build path to file in design mode folder
                filePath = Path.Combine( translationFolderPath, fileName );

                // Verify that the file exists and return if not
                if ( !File.Exists( filePath ) )
                {
                    // In design mode a missing file is not an error: the resource set stays empty
                    // and the designer shows no translation.
                    return;
                }
            }

            // Create XDocument for resource file
            XDocument document = null;

            // Verify that the XML file exists
            if ( !File.Exists( filePath ) )
            {
                // At runtime a missing file for the requested culture is fatal. The file name is
                // the entry assembly name plus "_" plus the culture name, for example
                // App_en-US.xml.
                throw new MissingComponentException( filePath );
            }

            // Set XDocument for resource file
            document = XDocument.Load( filePath );

            // Check for success on loading the resource file
            if ( document == null )
            {
                // XDocument.Load throws on bad XML instead of returning null, so parse errors go
                // up to the caller.
                return;
            }

            // Loop for all elements in the XML file
            foreach ( XElement element in document.Root.Descendants() )
            {
                // Verify that this element has attributes
                if ( element.HasAttributes )
                {
                    // Yes
                    // Loop for all attributes in the element
                    foreach ( XAttribute attribute in element.Attributes() )
                    {
                        // Construct key
                        string key = element.Name.ToString();

                        // Add resource to table
                        if ( !this.resources.ContainsKey( key ) )
                        {
                            // The key is the element name, not the value from GetFullPath. When
                            // the same name appears twice, the first attribute value found is
                            // kept, and later attributes and elements are ignored.
                            this.resources.Add( key, attribute.Value );
                        }
                    }
                }
                else
                {
                    // No, this is the fallback for missing attributes
                    // Construct key
                    string key = element.Name.ToString();

                    // Add resource to table
                    if ( !this.resources.ContainsKey( key ) )
                    {
                        // An element with no attributes uses its text, which includes the text of
                        // all its descendants.
                        this.resources.Add( key, element.Value );
                    }
                }
            }
        }
    }
}
