/*
 * Status values ordered from pending through downloading and converting, each with canceled and
 * error outcomes, ending at finished.
 */
namespace DownloadData {
    public enum ResultStatus {
        PENDING = 0,
        DOWNLOADING = 1,
        DOWNLOADED = 2,
        DOWNLOADCANCELED = 3,
        DOWNLOADERROR = 4,
        CONVERTING = 5,
        CONVERSIONCANCELED = 6,
        CONVERSIONERROR = 7,
        FINISHED = 8
    }
}
