// Stand-in for the EMRegSysLib COM type library: the licence component that
// Ralbevel.Registration.RegSys.RegSys drives. It declares only the types and members RegSys
// calls, as a type-library import declares them. The component itself is not here, so nothing is
// ever activated from it and the licence check stays in force.
namespace EMRegSysLib
{
    using System.Runtime.InteropServices;

    public enum ERequestType
    {
        SERVICE,
        UPGRADE,
        PLUGIN
    }

    [ComImport, Guid("495E460C-838B-4115-B43C-B1979ABED356"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IEMRegSys7
    {
        double GetProductStateEx(ref string productId, int maxFreeDemoDays, int maxRegisteredDemoDays);
        double GetRemainingUpdateDays(ref string productId);
        int GetMaxDemoDays(ref string productId, int maxFreeDemoDays);
        int GetProductRemainigDemoDays(ref string productId, int maxFreeDemoDays, int maxRegisteredDemoDays);
        double RegisterProduct(ref string serial, ref string productId);
        string GetUpdateURL(ref string productId);
        string RequestService(ref string productId, ERequestType requestType);
        double GetFeatureFlags(ref string productId);
        string GetUpdateInfoXML(ref string xcode, ref string setupId);
        string GetNewsXML(ref string productId, ref string locale, int maxTextCount);
    }

    [ComImport, Guid("3EDBB6C3-CAD3-40B2-9898-281B6A328770"), ClassInterface(ClassInterfaceType.None)]
    public class CoEMRegSysClass
    {
    }
}
