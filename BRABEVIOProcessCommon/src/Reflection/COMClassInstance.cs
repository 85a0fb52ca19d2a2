using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;


namespace BRABEVIO.ProcessCommon.Reflection
{
	public class COMClassInstance : IDisposable
	{
		private Type comType = null;
		private object comInstance = null;
		private bool disposed = false;
		private FileVersionInfo fileVersionInfo = null;	

		public COMClassInstance()
		{
		}
		public COMClassInstance(string className)
		{
			Create(className);
		}
		~COMClassInstance()
		{
			Dispose(false);
		}

		public Type COMType
		{
			get
			{
				return comType;
			}
		}

		public object COMInstance
		{
			get
			{
				return comInstance;
			}
		}

		/// <summary>
		/// Get an instance of a COM by it Class name
		/// </summary>
		/// <param name="className">Must be the COM Class name</param>
		public void Create(string className)
		{
			// Releasing any earlier instance marks this object disposed and stops its finalizer,
			// so both are undone before the new instance is created.
			Dispose();
			disposed = false;
			GC.ReRegisterForFinalize(this);

			try
			{
				comType = Type.GetTypeFromProgID(className);
			}
			catch (NotImplementedException)
			{
				// The runtime has no COM activation (Mono): the class is a managed one.
				comType = GetManagedTypeFromProgID(className);
			}
			// GetTypeFromProgID returns null when the name is not registered (as the managed look-up
			// does when no class has it), so this is the only sign of a missing component.
			if (comType == null)
			{
				comType = null;
				comInstance = null;
				throw new Exception("Unable to get COM class '" + className + "' type information. It may not be registered.");
			}

			comInstance = Activator.CreateInstance(comType);
			if (comInstance == null)
			{
				comType = null;
				comInstance = null;
				throw new Exception("Unable to instantiate COM class '" + className + "'");
			}

			//Lookup the full registry path of the COM
			//This will tell us where it was loaded from
			RegistryKey regKey = null;
			try
			{
				// The default value of InprocServer32 is the path of the loaded file. Any failure
				// here is ignored and leaves FileVersion null.
				regKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + comType.GUID.ToString() + @"}\InprocServer32");
				if (regKey != null)
				{
					string filePath = (string)regKey.GetValue("");
					if (filePath != null)
					{
						fileVersionInfo = FileVersionInfo.GetVersionInfo(filePath);
					}
				}
			}
			catch {}
			finally
			{
				if (regKey != null)
				{
					regKey.Close();
				}
			}
		}

		/// <summary>
		/// The managed class whose [ProgId], or else full name, is the ProgID, looked for in the
		/// assemblies already loaded, then in the JobLibrary folder; null when none is.
		/// </summary>
		private static Type GetManagedTypeFromProgID(string progID)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = FindProgID(assembly, progID);
				if (type != null)
					return type;
			}
			foreach (string file in Directory.GetFiles(Path.Combine(BRABEVIOInfo.Admin.InstallLocation, "Process Engine/JobLibrary"), "*.dll"))
			{
				try
				{
					Type type = FindProgID(Assembly.LoadFrom(file), progID);
					if (type != null)
						return type;
				}
				catch {}
			}
			return null;
		}

		private static Type FindProgID(Assembly assembly, string progID)
		{
			try
			{
				foreach (Type type in assembly.GetTypes())
				{
					ProgIdAttribute progId = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute));
					if (String.Compare(progId != null ? progId.Value : type.FullName, progID, true) == 0)
						return type;
				}
			}
			catch {}
			return null;
		}

		public FileVersionInfo FileVersion
		{
			get
			{
				return fileVersionInfo;
			}
		}

		public string GetProperty(string propertyName)
		{
			if (comType == null || comInstance == null)
				return null;

			try
			{
				// A value that is not a string fails the cast and returns null, the same as a
				// missing member or a failed call.
				return (string)comType.InvokeMember(propertyName, BindingFlags.GetProperty, null, comInstance, null);
			}
			catch {}

			return null;
		}

		public string GetProperty(string propertyName, string defaultValue)
		{
			string returnValue = GetProperty(propertyName);
			// A property that returns null also gets the default.
			if (returnValue == null)
				return defaultValue;

			return returnValue;
		}

		public object InvokeMember(string methodName, object[] parameters)
		{
			if (comType == null || comInstance == null)
				throw new Exception("InvokeMember has called a COM Class that has not been created.");

			// Errors from the call reach the caller, unlike GetProperty and SetProperty.
			return comType.InvokeMember(methodName, BindingFlags.InvokeMethod, null, comInstance, parameters);
		}

		public object InvokeMember(string methodName, object[] parameters, bool[] outFlags)
		{
			if (comType == null || comInstance == null)
				throw new Exception("InvokeMember has been called a COM Class that has not been created.");

			// outFlags must be at least as long as parameters. A true entry passes that argument
			// by reference, so its new value is written back into parameters. A method without
			// arguments gets no modifier, since a modifier needs at least one.
			ParameterModifier[] pm = parameters.Length > 0 ? new ParameterModifier[] {new ParameterModifier(parameters.Length)} : null;
			for (int i=0; i<parameters.Length; i++)
			{
				pm[0][i] = outFlags[i];
			}

			return comType.InvokeMember(
				methodName,
				BindingFlags.InvokeMethod,
				null,
				comInstance,
				parameters,
				pm,
				null,
				null);
		}

		public bool SetProperty(string propertyName, string propertyValue)
		{
			if (comType == null || comInstance == null)
				return false;

			try
			{
				comType.InvokeMember(propertyName, BindingFlags.SetProperty, null, comInstance, new object[] {propertyValue});
			}
			catch 
			{
				return false;
			}

			return true;
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (comInstance != null)
					{
						ReflectionSupport.ReleaseCOMObject(comInstance);
						comInstance = null;
					}
					comType = null;
						
					fileVersionInfo = null;
				}
			}

			disposed = true;
		}

	}
}
