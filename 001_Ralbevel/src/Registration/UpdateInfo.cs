using System;

using Ralbevel.ApplicationUtils;

namespace Ralbevel.Registration
{
    /// <summary>
    /// Holds the update offer returned by the registration service, next to the version of this
    /// installation.
    /// </summary>
    public sealed class UpdateInfo
    {
        public string Version { get; private set; }

        public string Url { get; private set; }

        public string ChangeLogUrl { get; private set; }

        public string UpgradeCode { get; private set; }

        /// <summary>
        /// The installed version always comes from AppHelper and never from the service data.
        /// </summary>
        public string InstalledVersion { get; protected set; }

        /// <summary>
        /// Empty Version and Url make IsUpdateAvailable return false.
        /// </summary>
        public UpdateInfo()
        {
            this.Version = string.Empty;
            this.Url = string.Empty;
            this.ChangeLogUrl = string.Empty;
            // With no service data, the upgrade code of the local setup is used.
            this.UpgradeCode = AppHelper.Instance.SetupUpgradeCode;
            this.InstalledVersion = AppHelper.Instance.SetupVersion;
        }

        /// <summary>
        /// Missing XML elements arrive here as empty strings, never as null.
        /// </summary>
        public UpdateInfo( string sVersion, string sUrl, string sChangeLogUrl, string sUpgradeCode )
        {
            this.Version = sVersion;
            this.Url = sUrl;
            this.ChangeLogUrl = sChangeLogUrl;
            this.UpgradeCode = sUpgradeCode;
            this.InstalledVersion = AppHelper.Instance.SetupVersion;
        }

        /// <summary>
        /// Checks if a valid version of the application is available for installation
        /// </summary>
        public bool IsUpdateAvailable
        {
            get
            {
                // Verify whether we have a valid installed version and other version
                if ( !string.IsNullOrEmpty( this.InstalledVersion ) && !string.IsNullOrEmpty( Version ) )
                {
                    // We have a valid version, check for widely known format
                    Version installedVersion = new Version( this.InstalledVersion );
                    Version newVersion = new Version( Version );

                    // Compare versions and check if URL is valid
                    if ( ( installedVersion < newVersion ) && !string.IsNullOrEmpty( Url ) && Url.IsValidUrl() )
                    {
                        //Upgrade available
                        return true;
                    }
                }

                //No version to install
                return false;
            }
        }
    }
}
