// Stand-in for the HDX4MediaConverter2 COM type library: the converter that
// MovieSaver4.BatchEncoder fills with jobs and runs. It declares only the types and members
// BatchEncoder calls, as a type-library import declares them. The converter itself is not here:
// creating its classes fails as it does wherever the component is not installed.
namespace HDX4MediaConverter2
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("00AC4CBD-8FE7-4A21-873D-7D65888F1819"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface CHDX4MediaConverterJobImpl
    {
        void SetProfile(string profile);
        void CreateFileJob(string outputFile, string inputFile, double start, double stop);
        void AddVideoStream(int inputStream, int outputStream);
        void AddAudioStream(int inputStream, int outputStream);
    }

    [ComImport, Guid("A146621B-4083-46A5-A925-65DF40F14BE2"), ClassInterface(ClassInterfaceType.None)]
    public class CHDX4MediaConverterJobImplClass : CHDX4MediaConverterJobImpl
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SetProfile(string profile);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void CreateFileJob(string outputFile, string inputFile, double start, double stop);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void AddVideoStream(int inputStream, int outputStream);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void AddAudioStream(int inputStream, int outputStream);
    }

    [ComImport, Guid("0F6B3DA6-93C2-4D7C-A3FF-A183B2C855E1"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface CHDX4MediaConverterImpl
    {
        void AddJob(CHDX4MediaConverterJobImpl job);
        void EncRun();
        void EncStop();
    }

    [ComImport, Guid("DF14ACF8-D164-4CE3-B9E8-6CB40F49C114"), ClassInterface(ClassInterfaceType.None)]
    public class CHDX4MediaConverterImplClass
    {
    }
}
