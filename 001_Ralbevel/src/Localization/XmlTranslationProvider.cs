using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.ComponentModel;

using Ralbevel.Exceptions;
using Ralbevel.ApplicationUtils;

namespace Ralbevel.Localization
{
    /// <summary>
    /// XML file translation provider
    /// </summary>
    public class XMLTranslationProvider : ITranslationProvider
    {
        // ------------------------------------------------------------------
        // Member Var
        private readonly XmlResourceManager _resourceManager;

        // Available languages
        List<CultureInfo> languages = new List<CultureInfo>();

        // ------------------------------------------------------------------
        public XMLTranslationProvider( string baseName, Assembly assembly )
        {
            // typeof(XmlResourceSet) must agree with the cast in
            // XmlResourceManager.InternalGetResourceSet.
            _resourceManager = new XmlResourceManager( baseName, assembly, typeof( XmlResourceSet ) );

            // Set available languages
            FillLanguages();
        }

        // ------------------------------------------------------------------
        private static object m_lock = new object();

        /// <summary>
        /// Fills the Dictionary "languages" by checking the installed resource files.
        /// </summary>
        private void FillLanguages()
        {
            // The lock is static, so all providers take turns while the list is rebuilt.
            lock( m_lock )
            {
                //Clear current list of languages
                this.languages.Clear();

                // Get DependencyProperty class metadata
                System.Windows.PropertyMetadata propertyMetadata = DesignerProperties.IsInDesignModeProperty.GetMetadata( typeof( System.Windows.DependencyObject ) );

                // Cast DefaultValue as boolean to determine if we are in design mode
                bool inDesignMode = ( bool )propertyMetadata.DefaultValue;

                // Verify that we are in design mode
                if ( !inDesignMode )
                {
                    //Get the Translation folder
                    DirectoryInfo translationDir = new DirectoryInfo( Path.Combine( System.AppDomain.CurrentDomain.BaseDirectory, "translation" ) );
                    //Check for existance
                    if ( !translationDir.Exists )
                    {
                        // A missing translation folder stops start-up with an exception that
                        // offers repair.
                        System.Diagnostics.Trace.WriteLine( string.Format( "#### ERROR: No translation folder found in  '{0}'!!!", System.AppDomain.CurrentDomain.BaseDirectory ) );
                        // The translation folder is the one next to the executable; the working
                        // directory is not used.
                        throw new MissingComponentException( translationDir.FullName, ActionType.OfferRepairAndOrUpdateFromBugreport );
                    }
                    //Get all files starting with "SYREFEN_" e.g. SyreFen_en-US.xml
                    FileInfo[] translationFiles = translationDir.GetFiles( Assembly.GetEntryAssembly().GetName().Name + "_??-??.xml" );
                    //Check if anything was found
                    if ( 0 == translationFiles.Length )
                    {
                        // The "??-??" pattern matches only five-character culture names, for
                        // example App_en-US.xml. This is the same length rule that
                        // XmlResourceManager applies.
                        System.Diagnostics.Trace.WriteLine( string.Format( "No resource XML files found in  {0}!!!", System.AppDomain.CurrentDomain.BaseDirectory ) );
                        // A folder that exists but holds no matching file is as fatal as a missing
                        // folder.
                        throw new MissingComponentException( "Missing Translation XML", ActionType.OfferRepairAndOrUpdateFromBugreport );
                    }

                    // Loop for all resource files that were discovered
                    foreach ( var translationFile in translationFiles )
                    {
                        // Load the appropriate resource file
                        XmlDocument xmlDocument = new XmlDocument();
                        // Malformed XML, or a root element without a Language attribute, throws,
                        // and no later file is scanned.
                        xmlDocument.Load( translationFile.FullName );

                        // Get the language string from the current XML translation file
                        string sXMLLanguage = xmlDocument.DocumentElement.Attributes["Language"].Value;

                        // Extract language and region (e.g. "en-US") for current localisation
                        string sFileLanguage = translationFile.Name.Substring( ( translationFile.Name.LastIndexOf( "_" ) + 1 ), 5 );

                        // Check if the XML language setting is matching any known culture name. If not, the window tiles won't be translates.
                        if ( !CultureInfo.GetCultures( CultureTypes.AllCultures ).Any( c => c.Name.Equals( sXMLLanguage ) ) )
                        {
                            // Files that fail a check are only traced and skipped, so the language
                            // list can end up empty without any exception.
                            System.Diagnostics.Trace.WriteLine( "LOCALISATION ERROR: " + sXMLLanguage + " is not a valid CultureInfo. Please check " + translationFile.FullName );
                        }
                        // Check matching between Language attribute in XML translation file and its name.
                        else if ( string.Compare( sFileLanguage, sXMLLanguage, true ) != 0 )
                        {
                            // The comparison ignores case, so the file name en-us passes against
                            // Language="en-US". The culture created below uses the attribute's
                            // spelling.
                            System.Diagnostics.Trace.WriteLine( "LOCALISATION ERROR: " + sXMLLanguage + " doesn't fit to " + translationFile.FullName );
                        }
                        else
                        {
                            // Add culture for the language string of the XML file
                            this.languages.Add( new System.Globalization.CultureInfo( sXMLLanguage ) );
                        }
                    }
                }
                else
                {
                    // In design mode no files are read, and the designer always sees a single
                    // en-US entry.
                    this.languages.Add( new System.Globalization.CultureInfo( "en-US" ) );
                }
            }
        }

        public object Translate( string key )
        {
            // Loads the current UI culture's XML file on first use. A missing file there throws
            // MissingComponentException.
            return _resourceManager.GetString( key );
        }

        public IList<CultureInfo> Languages
        {
            get
            {
                // This returns the live list rather than a copy, so callers see it change when
                // FillLanguages runs again.
                return languages;
            }
        }
    }
}
