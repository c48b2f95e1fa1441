using System;
using HDX4MediaConverter2;

namespace MovieSaver4
{
	public partial class BatchEncoder
	{
		private enum ClassContext
		{
			InprocServer = 1
		}

		/// <summary>
		/// Creates the converter through its class factory with the runtime licence key the
		/// factory gives. Without the converter, m_batchEncoder stays null and the calls on it
		/// fail quietly, like the class's other calls.
		/// </summary>
		private void InitializeEncoder()
		{
			try
			{
				IClassFactory2 factory = (IClassFactory2)CoGetClassObject(typeof(CHDX4MediaConverterImplClass).GUID, ClassContext.InprocServer, IntPtr.Zero, typeof(IClassFactory2).GUID);
				m_batchEncoder = (CHDX4MediaConverterImpl)factory.CreateInstanceLic(null, null, typeof(CHDX4MediaConverterImpl).GUID, factory.RequestLicKey(0));
			}
			catch
			{
			}
		}
	}
}
