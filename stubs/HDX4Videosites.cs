// Stand-in for the HDX4Videosites COM type library: the portal parser whose search results
// DownloadData.FlashVideo holds. Only the result type is declared; no member of it is used.
namespace HDX4Videosites
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("CA892D46-CA26-4465-9BFF-05268728A886"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVideositesSearchResult
    {
    }
}
