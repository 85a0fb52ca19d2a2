/*
 * Creates an isolated application domain with shadow-copied files from the current base directory,
 * then unloads it before returning; Dispose and the finalizer unload any domain still held.
 */
using System;
using System.Security.Principal;
using System.Diagnostics;



using BRABEVIO.Process.Interfaces;

namespace BRABEVIO.Process.JobRunner
{
	public class AssemblyLoader : IDisposable
	{
		AppDomain m_appDomain = null;

		public AssemblyLoader()
		{
		}

		private void Dispose( bool disposing )
		{
			if (m_appDomain != null) 
			{
				AppDomain.Unload(m_appDomain);
				m_appDomain = null;
			}
		}

		~AssemblyLoader()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		public void CreateInstance( string filename  )
		{
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = System.AppDomain.CurrentDomain.BaseDirectory;
			// Probing the same folder as ApplicationBase lets the new domain resolve the caller's
			// assemblies.
			setup.PrivateBinPath = System.AppDomain.CurrentDomain.BaseDirectory;
			setup.ApplicationName = "Loader";
			setup.ShadowCopyFiles = "true";

			try
			{
				m_appDomain = AppDomain.CreateDomain("BRABEVIORunStep", null, setup);
			}
			finally
			{
				// The finally also runs on success, so the new domain is unloaded at once and the
				// field is null after each normal return.
				if (m_appDomain != null) 
				{
					AppDomain.Unload(m_appDomain);
					m_appDomain = null;
				}
			}


		}

	}
}
