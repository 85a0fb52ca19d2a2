/*
 * Collects the names of network servers by walking the Windows network browse tree through the
 * mpr.dll enumeration calls. RefreshList opens an enumeration at the root, or at a container
 * popped from a stack, and reads batches of NETRESOURCE records into one unmanaged buffer. It adds
 * each server container's remote name to the inherited list and pushes every other container, so
 * later passes descend into it. The walk runs depth first until the stack is empty. If an
 * exception occurs, the partial list is cleared and the exception is rethrown.
 */
namespace BRABEVIO.ProcessCommon.MachineList
{
	using System;
	using System.Collections;
	using System.Runtime.InteropServices;


	/// <summary>
	/// Summary description for DomainMachineList.
	/// </summary>
	public class DomainMachineNameListWin32 : System.Collections.CollectionBase, IDomainMachineNameList 
	{
    #region Win32 API stuff
    /// <summary>
    /// Holds the flag values and P/Invoke declarations for the network enumeration;
    /// RESOURCEUSAGE_ALL combines the connectable, container and attached bits.
    /// </summary>
    private sealed class Win32API {
		  public const uint RESOURCE_CONNECTED		= 0x00000001;
		  public const uint RESOURCE_GLOBALNET		= 0x00000002;
		  public const uint RESOURCE_REMEMBERED		= 0x00000003;
		  public const uint RESOURCE_RECENT			= 0x00000004;
		  public const uint RESOURCE_CONTEXT		= 0x00000005;
		  public const uint RESOURCETYPE_ANY		= 0x00000000;
		  public const uint RESOURCETYPE_DISK		= 0x00000001;
		  public const uint RESOURCETYPE_PRINT		= 0x00000002;
		  public const uint RESOURCETYPE_RESERVED	= 0x00000008;
		  public const uint RESOURCETYPE_UNKNOWN	= 0xFFFFFFFF;
		  public const uint RESOURCEUSAGE_CONNECTABLE = 0x00000001;
		  public const uint RESOURCEUSAGE_CONTAINER = 0x00000002;
		  public const uint RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004;
		  public const uint RESOURCEUSAGE_SIBLING	= 0x00000008;
		  public const uint RESOURCEUSAGE_ATTACHED	= 0x00000010;
		  public const uint RESOURCEUSAGE_ALL		= (RESOURCEUSAGE_CONNECTABLE | RESOURCEUSAGE_CONTAINER | RESOURCEUSAGE_ATTACHED);
		  public const uint RESOURCEUSAGE_RESERVED	= 0x80000000;
		  public const uint RESOURCEDISPLAYTYPE_GENERIC	= 0x00000000;
		  public const uint RESOURCEDISPLAYTYPE_DOMAIN	= 0x00000001;
		  public const uint RESOURCEDISPLAYTYPE_SERVER	= 0x00000002;
		  public const uint RESOURCEDISPLAYTYPE_SHARE	= 0x00000003;
		  public const uint RESOURCEDISPLAYTYPE_FILE	= 0x00000004;
		  public const uint RESOURCEDISPLAYTYPE_GROUP	= 0x00000005;
		  public const uint RESOURCEDISPLAYTYPE_NETWORK	= 0x00000006;
		  public const uint RESOURCEDISPLAYTYPE_ROOT	= 0x00000007;
		  public const uint RESOURCEDISPLAYTYPE_SHAREADMIN = 0x00000008;
		  public const uint RESOURCEDISPLAYTYPE_DIRECTORY = 0x00000009;
		  public const uint RESOURCEDISPLAYTYPE_TREE	= 0x0000000a;
		  public const uint RESOURCEDISPLAYTYPE_NDSCONTAINER = 0x0000000b;


#pragma warning disable 219
		/// <summary>
		/// The sequential layout and field order must match the native record, because
		/// PtrToStructure reads each buffer entry with this layout; passing null for it to
		/// WNetOpenEnum starts at the network root.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public class NETRESOURCE 
		{
			public uint		dwScope		= 0;
			public uint		dwType		= 0;
			public uint		dwDisplayType	= 0;
			public uint		dwUsage		= 0;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string	LocalName	= null;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string	RemoteName	= null;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string	Comment		= null;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string	Provider	= null;
		}
		
		[DllImport("mpr.dll", CharSet=CharSet.Auto)]
		public static extern int WNetOpenEnum(uint scope, uint type, 
			uint usage, [In] NETRESOURCE resource, out IntPtr handle);

		/// <summary>
		/// count and size are in/out: count is set to -1 before each call to ask for as many
		/// records as fit, and on return it holds the number actually written to the buffer.
		/// </summary>
		[DllImport("mpr.dll", CharSet=CharSet.Auto)]
		public static extern int WNetEnumResource(IntPtr handle, ref int count,
			IntPtr buffer, ref int size);

		[DllImport("mpr.dll", CharSet=CharSet.Auto)]
		public static extern int WNetCloseEnum(IntPtr handle);
	   }
	   #pragma warning restore 219
	   #endregion
	   
	   
	   
		public void Add(string item) 
		{
 			List.Add(item); 
		}
 
 		public string Item(int index) 
		{
			return (string)List[index]; 
		}

		public void RefreshList()
		{
			this.RefreshList("DORLADOR");
		}

		public void RefreshList(string domainName)
		{
	    
      // clear temp list
			Clear();

			// Declared outside the try, so the finally releases them whatever happens.
			IntPtr handle = IntPtr.Zero;
			IntPtr pBuffer = IntPtr.Zero;
			try
			{
				int result;
				int count;
				Win32API.NETRESOURCE nr;
				Stack resourceStack = new Stack();
                                
				// A single 16384-byte buffer is allocated once and reused for every level and
				// batch.
				int bufferSize = 16384;
                                
				pBuffer = Marshal.AllocHGlobal(bufferSize);

				Type structType = typeof(Win32API.NETRESOURCE);
				// Strings in a record are stored as pointers, so each record has this fixed size,
				// and it is the step between consecutive records in the buffer.
				int sizeOfStruct = Marshal.SizeOf(structType);
                                
				// Each pass enumerates one level; the first pass sees an empty stack and opens the
				// root.
				do 
				{
					if(resourceStack.Count == 0) 
					{
						// open site 
						result = Win32API.WNetOpenEnum(Win32API.RESOURCE_GLOBALNET, Win32API.RESOURCETYPE_ANY, Win32API.RESOURCEUSAGE_ALL, null, out handle);
					} 
					else 
					{
						// pop the next level to enumerate
						nr = (Win32API.NETRESOURCE)resourceStack.Pop();

						// open that level
						result = Win32API.WNetOpenEnum(Win32API.RESOURCE_GLOBALNET, Win32API.RESOURCETYPE_ANY, Win32API.RESOURCEUSAGE_ALL, nr, out handle);
					}

					// Batches are read from the same handle until the end-of-level code comes
					// back.
					do 
					{
						// reset array value
						count = -1;
    
						// get next level
						result = Win32API.WNetEnumResource(handle, ref count, pBuffer, ref bufferSize);
    
						// end of level
						if(result == 259) break;
						else if((result != 0) || (count < 1))
						{
							// Any other failure ends only this level; the handle is still closed
							// and the remaining stacked containers are still visited.
							System.Console.WriteLine("Win32API.WNetEnumResource failed {0}", result);
							break;
						}
                                                
						// iterate over count (objects returned in each level)
						long pIter = (long)pBuffer;
						// Records are laid out back to back: with count 3 they start at pBuffer,
						// pBuffer+sizeOfStruct and pBuffer+2*sizeOfStruct.
						for(int i=0; i < count; i++) 
						{
							// get the next one
							nr = (Win32API.NETRESOURCE)Marshal.PtrToStructure((IntPtr)pIter, structType);

							// is this a remote access machine? save it
							if((nr.dwUsage & Win32API.RESOURCEUSAGE_CONTAINER) == Win32API.RESOURCEUSAGE_CONTAINER) 
							{
								// Server containers are recorded and not descended into, so the
								// walk stops at the server level.
								if(nr.dwDisplayType == Win32API.RESOURCEDISPLAYTYPE_SERVER) 
								{
									Add(nr.RemoteName);
								} 
								else 
								{
									// The record is a new managed object, so it keeps its values
									// after the next batch overwrites the buffer.
									resourceStack.Push(nr);
								}
							}

							// move to next element structure in the buffer
							pIter += sizeOfStruct;
						}
					} while(true);
					result = Win32API.WNetCloseEnum(handle);
					// Zeroing the handle stops the finally block from closing it a second time.
					handle = IntPtr.Zero;
				} while(resourceStack.Count > 0);
			}
			catch
			{
				// remove any names from the list because we are starting over
				Clear();

				// send error back to caller
				throw;
			}
			finally
			{
				// An exception can leave an enumeration open; the buffer is freed in every case.
				if(handle != IntPtr.Zero) Win32API.WNetCloseEnum(handle);
				Marshal.FreeHGlobal(pBuffer);
			}
		}
	}
}
