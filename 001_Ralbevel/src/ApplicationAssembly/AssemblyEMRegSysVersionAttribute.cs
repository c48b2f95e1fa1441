using System;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// The licence models a program can name. Each value is the SyreFenAssembly.EMREGSYSMODEL it
    /// is cast to.
    /// </summary>
    public enum EMREGSYS_VERSION
    {
        EMREGSYS_FEATUREFLAGS = SyreFenAssembly.EMREGSYSMODEL.EMRegSysModelFeatureFlags
    }

    /// <summary>
    /// Names the licence model of the entry assembly; SyreFenAssembly will not run without it.
    /// </summary>
    [AttributeUsage( AttributeTargets.Assembly )]
    public sealed class AssemblyEMRegSysVersionAttribute : Attribute
    {
        public AssemblyEMRegSysVersionAttribute( EMREGSYS_VERSION version )
        {
            this.EMRegSysVersion = version;
        }

        public EMREGSYS_VERSION EMRegSysVersion { get; private set; }
    }
}
