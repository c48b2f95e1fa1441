using System.Text;
using System.ComponentModel;
using Ralbevel.Localization;

namespace DownloadData
{
    /// <summary>
    /// Class for storing all flash video informations.
    /// </summary>
    public class FlashVideo : INotifyPropertyChanged
    {
        #region Variables

        private HDX4Videosites.IVideositesSearchResult result;
        private string fileName;
        private string inputUrl;
        private string portalLogo;
        private string filePathAndName;
        private ResultStatus resultStatus;
        private double progressValue;

        #endregion

        #region Properties

        /// <summary>
        /// Result object instance contains the video search result instance
        /// </summary>
        public HDX4Videosites.IVideositesSearchResult Result
        {
            get { return result; }
            // Each setter raises its change event even when the new value equals the old one.
            set
            {
                result = value;
                OnPropertyChanged("Result");
            }
        }

        /// <summary>
        /// FileName is the name of the video file for referencing.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set 
            { 
                fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// InputUrl is the link website, like the MyVideo or YouTube website page.
        /// </summary>
        public string InputUrl
        {
            get { return inputUrl; }
            set 
            { 
                inputUrl = value;
                OnPropertyChanged("InputUrl");
            }
        }

        /// <summary>
        /// PortalLogo contains the local file path where the portal logo is locate for the FlasVideo.
        /// </summary>
        public string PortalLogo
        {
            get { return portalLogo; }
            set 
            { 
                portalLogo = value;
                OnPropertyChanged("PortalLogo");
            }
        }

        /// <summary>
        /// FilePathAndName is the path and name of the downloaded video file.
        /// </summary>
        public string FilePathAndName
        {
            get { return filePathAndName; }
            set 
            { 
                filePathAndName = value;
                OnPropertyChanged("FilePathAndName");
            }
        }

        /// <summary>
        /// Status is the representing string for status of processing.
        /// </summary>
        public string Status
        {
            get
            {
                string status;

                // Recomputed on every read instead of stored, so raising "Status" after a language
                // switch is enough to show the new translation.
                switch (this.StatusEnum)
                {
                    case ResultStatus.DOWNLOADING:
                        status = TranslationManager.Instance.GetString("DownloadData.Status.Downloading");
                        break;
                    case ResultStatus.CONVERTING:
                        status = TranslationManager.Instance.GetString("DownloadData.Status.Converting");
                        break;
                    case ResultStatus.DOWNLOADED:
                    case ResultStatus.FINISHED:
                        status = TranslationManager.Instance.GetString("DownloadData.Status.Finished");
                        break;
                    case ResultStatus.DOWNLOADERROR:
                    // Both error states share one translated text, so the view cannot tell a
                    // download error from a conversion error.
                    case ResultStatus.CONVERSIONERROR:
                        status = TranslationManager.Instance.GetString("DownloadData.Status.DownloadOrConvertError");
                        break;
                    case ResultStatus.DOWNLOADCANCELED:
                    case ResultStatus.CONVERSIONCANCELED:
                    // Values not listed above also fall through to the canceled text.
                    default:
                        status = TranslationManager.Instance.GetString("DownloadData.Status.DownloadOrConvertCanceled");
                        break;
                }

                return status;
            }
        }

        /// <summary>
        /// StatusEnum is the representing enum value for the Status property.
        /// </summary>
        public ResultStatus StatusEnum
        {
            get { return resultStatus; }
            set 
            { 
                resultStatus = value;
                // Raises "Status" rather than "StatusEnum", so views bound to the translated text
                // refresh when the state changes.
                OnPropertyChanged("Status"); 
            }
        }

        /// <summary>
        /// ProgressValue is the representing numerical value for the processing progress.
        /// </summary>
        public double ProgressValue
        {
            get { return progressValue; }
            set 
            { 
                progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        #endregion

        #region Eventhandling and Constructors

        /// <summary>
        /// Event handler for changin properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Standard constructor subscribes for language changes.
        /// </summary>
        public FlashVideo()
        {
            // The shared translation manager now holds a reference to this instance through its
            // event, which keeps the instance reachable as long as that manager is.
            TranslationManager.Instance.LanguageChanged += new System.EventHandler(LanguageChanged);            
        }

        /// <summary>
        /// Sets the given name and url.
        /// </summary>
        /// <param name="name">Video name</param>
        /// <param name="url">Video url</param>
        public FlashVideo(string name, string url) : this()
        {
            // Fields are set directly because no listener can be attached yet, so no change event
            // is needed.
            this.fileName = name;
            this.inputUrl = url;
        }

        /// <summary>
        /// Event listener for language changes.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">eventlisterner parameter</param>
        private void LanguageChanged(object sender, System.EventArgs e)
        {
            // Only "Status" depends on the language, so it is the only property announced.
            OnPropertyChanged("Status");
        }

        /// <summary>
        /// Helper method for property changed events. Notifies all objects that are registered to this changed event.
        /// </summary>
        /// <param name="info">name of the property has changed.</param>
        protected void OnPropertyChanged(string info)
        {
            // The handler is copied first so that a subscriber removed between the null check and
            // the call cannot cause a null reference.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region Class related methods

        /// <summary>
        /// Customized string method for debugging. Shows the name of the flash video element.
        /// </summary>
        /// <returns>String representation of the current instance.</returns>
        public override string ToString()
        {
            // The parameterless constructor leaves FileName null, which shows as an empty string.
            return this.fileName ?? string.Empty;
        }

        #endregion
    }
}
