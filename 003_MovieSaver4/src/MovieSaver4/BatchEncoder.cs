/*
 * Queues video or audio conversion jobs on a COM media converter and then runs or stops the whole
 * batch. Each Add method builds an output path, applies a cut range only when it is valid, adds
 * streams and reports with a bool whether the converter accepted the job. Run clears both public
 * status flags before encoding, so callers read results from the latest run only.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Ralbevel.ApplicationUtils;
using HDX4MediaConverter2;

namespace MovieSaver4
{
	public partial class BatchEncoder
	{
		private ucVideoList m_parent;

		private CHDX4MediaConverterImpl m_batchEncoder;

		public bool bAbortConvert;

		public bool bErrorConvert;

		public string sCurrentInputFile;

		public int iCurrentConvertIndex;

		/// <summary>
		/// With PreserveSig false, a failing HRESULT from this call is raised as an exception
		/// instead of being returned.
		/// </summary>
		[DllImport("ole32.dll", EntryPoint = "CoGetClassObject", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		private static extern object CoGetClassObject([In] [MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, BatchEncoder.ClassContext dwClsContext, IntPtr pServerInfo, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid riid);

		public BatchEncoder()
		{
			InitializeEncoder();
		}

		public bool AddVideoFile(ucVideoList ctrl, string inputfile, string filename, string outputpath, string fileextension, string profilestring, double cutstart, double cutstop)
		{
			m_parent = ctrl;
			// The path is joined by plain concatenation, so outputpath must end with a separator.
			// For example, "C:\out\", "a" and ".mp4" give "C:\out\a.clip.mp4". If that file
			// exists, the loop tries "C:\out\a.clip1.clip.mp4", then "a.clip2.clip.mp4", and so on
			// until a name is free.
			string outputfile = outputpath + filename + ".clip" + fileextension;
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(outputfile);
			int counter = 0;
			while (fileInfo.Exists)
			{
				counter++;
				outputfile = outputpath + filename + ".clip" + counter + ".clip" + fileextension;
				fileInfo = new System.IO.FileInfo(outputfile);
			}
			CHDX4MediaConverterJobImpl job = new CHDX4MediaConverterJobImplClass();
			job.SetProfile(profilestring);
			double iStart = 0.0;
			double iStop = -1.0;
			// The cut is used only if the stop time is positive and after the start. A cut of 5 to
			// 3 falls back to 0 and -1 instead.
			if (cutstop > 0.0 && cutstop - cutstart > 0.0)
			{
				iStart = cutstart;
				iStop = cutstop;
			}
			job.CreateFileJob(outputfile, inputfile, iStart, iStop);
			job.AddVideoStream(0, 0);
			job.AddAudioStream(0, 0);
			// If the converter rejects the job, the exception is swallowed and false is returned.
			try
			{
				m_batchEncoder.AddJob(job);
			}
			catch
			{
				return false;
			}
			return true;
		}

		public bool AddAudioFile(ucVideoList ctrl, string inputfile, string filename, string outputpath, string fileextension, string profilestring, double cutstart, double cutstop)
		{
			m_parent = ctrl;
			string outputname = filename + ".clip" + fileextension;
			// Path.Combine supplies the separator here, so outputpath needs no trailing one.
			string outputfile = EMPath.GetUniqueFilePath(Path.Combine(outputpath, outputname));
			CHDX4MediaConverterJobImpl job = new CHDX4MediaConverterJobImplClass();
			job.SetProfile(profilestring);
			double iStart = 0.0;
			double iStop = -1.0;
			if (cutstop > 0.0 && cutstop - cutstart > 0.0)
			{
				iStart = cutstart;
				iStop = cutstop;
			}
			job.CreateFileJob(outputfile, inputfile, iStart, iStop);
			// Only an audio stream is added, unlike AddVideoFile.
			job.AddAudioStream(0, 0);
			try
			{
				m_batchEncoder.AddJob(job);
			}
			catch
			{
				return false;
			}
			return true;
		}

		public void Run()
		{
			bAbortConvert = false;
			bErrorConvert = false;
			try
			{
				// A failure inside EncRun sets bErrorConvert instead of reaching the caller.
				m_batchEncoder.EncRun();
			}
			catch
			{
				bErrorConvert = true;
			}
		}

		public void Abort()
		{
			// The flag is set before EncStop, so it stays true even if stopping throws.
			bAbortConvert = true;
			try
			{
				m_batchEncoder.EncStop();
			}
			catch
			{
			}
		}

		public void OnBatchEncoderError(int hrCode, string strDescription)
		{
		}

		public void OnBatchEncoderStart()
		{
		}

		/// <summary>
		/// A COM class factory interface that adds methods for license info and licensed instance
		/// creation.
		/// </summary>
		[ComImport]
		[Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IClassFactory2
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			object CreateInstance([In] [MarshalAs(UnmanagedType.Interface)] object unused, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid iid);

			void LockServer(int fLock);

			IntPtr GetLicInfo();

			[return: MarshalAs(UnmanagedType.BStr)]
			string RequestLicKey([In] [MarshalAs(UnmanagedType.U4)] int reserved);

			[return: MarshalAs(UnmanagedType.Interface)]
			object CreateInstanceLic([In] [MarshalAs(UnmanagedType.Interface)] object pUnkOuter, [In] [MarshalAs(UnmanagedType.Interface)] object pUnkReserved, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid iid, [In] [MarshalAs(UnmanagedType.BStr)] string bstrKey);
		}
	}
}
