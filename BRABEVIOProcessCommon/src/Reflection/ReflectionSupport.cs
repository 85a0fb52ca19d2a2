using System.Runtime.InteropServices;

namespace BRABEVIO.ProcessCommon.Reflection
{
	public class ReflectionSupport
	{
		/// <summary>Default constructor</summary>
		private ReflectionSupport()
		{
		}

		public static void ReleaseCOMObject(object comInstance)
		{
			// ReleaseComObject returns the remaining reference count, so looping until zero drops
			// every reference the runtime wrapper holds, not just one. Only real COM objects have
			// a wrapper: a managed object (a stand-in here) is left to the garbage collector.
			while( Marshal.IsComObject(comInstance) && 0 < Marshal.ReleaseComObject(comInstance) )
			{
				/* Do nothing, 0 means the object was released */
			}
		}
	}
}
