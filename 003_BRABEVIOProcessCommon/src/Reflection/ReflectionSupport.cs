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
			// every reference the runtime wrapper holds, not just one. A managed object (a class
			// found without COM activation) has no wrapper to release.
			if (!Marshal.IsComObject(comInstance))
				return;
			while( 0 < Marshal.ReleaseComObject(comInstance) )
			{
				/* Do nothing, 0 means the object was released */
			}
		}
	}
}
