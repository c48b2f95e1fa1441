// Stand-in for the EMRegSys4Lib COM type library: the licence component that
// Ralbevel.Registration.RegSys4.RegSys4 drives. It declares only the types and members RegSys4
// calls, as a type-library import declares them. The component itself is not here, so nothing is
// ever activated from it and the licence check stays in force.
namespace EMRegSys4Lib
{
    using System.Runtime.InteropServices;

    public enum ERequestType
    {
        SERVICE,
        UPGRADE,
        PLUGIN
    }

    [ComImport, Guid("E2FF4C6D-682B-4B6A-BB76-7FEB76FBB649"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IEMRegSys
    {
        string GetUpdateInfoXML();
        string GetNewsXML(ref string locale, int maxTextCount);
        string RequestService(ERequestType requestType);
        string GetLicenseInfoXML();
        string GetBuildVersion();
        double GetFeatureInfo(ref string feature, ref string info);
        double GetApplicationState();
        void RegisterSerial(ref string serial, out string result);
        double RegisterFeatureUID(ref string featureName, ref string featureUID);
        double GetNamedFeaturesAvailable(ref string featureName);
        double GetNamedFeaturesTotal(ref string featureName);
        double DecrementFeatureCount(ref string feature, int count);
        double DecrementFeatureRuns(ref string feature, int count);
        double GetLicenseStartDate();
        double GetLicenseEndDate();
        double GetRemainingRuntimeDays();
    }

    [ComImport, Guid("63DE25C3-25C8-4EE5-85C4-049C29F9E835"), ClassInterface(ClassInterfaceType.None)]
    public class EMRegSysClass
    {
    }
}
