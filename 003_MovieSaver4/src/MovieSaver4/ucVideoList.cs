using System.Windows;
using System.Windows.Controls;
using DownloadData;

namespace MovieSaver4
{
    /// <summary>
    /// The list of videos with their status and progress, and the encoder that converts them.
    /// </summary>
    public partial class ucVideoList : UserControl
    {
        // Fields
        private FlashVideoData videoData;
        private BatchEncoder batchEncoder;

        // Methods
        public ucVideoList()
        {
            InitializeComponent();

            videoData = new FlashVideoData();
            batchEncoder = new BatchEncoder();

            DataContext = videoData;
        }

        /// <summary>
        /// Stops the encoder and marks each running download or conversion as cancelled.
        /// </summary>
        public void btnCancelDownload_Click(object sender, RoutedEventArgs e)
        {
            batchEncoder.Abort();

            foreach (FlashVideo video in videoData)
            {
                if (video.StatusEnum == ResultStatus.DOWNLOADING)
                {
                    video.StatusEnum = ResultStatus.DOWNLOADCANCELED;
                }
                else if (video.StatusEnum == ResultStatus.CONVERTING)
                {
                    video.StatusEnum = ResultStatus.CONVERSIONCANCELED;
                }
            }
        }
    }
}
