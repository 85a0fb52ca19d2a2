// Stand-in for CConfigSettings of the product's admin component (interop assembly
// InteropBRABEVIOAdminLib). StepRunComDBLoad (009) only creates and releases it.
namespace InteropBRABEVIOAdminLib
{
	public class CConfigSettings
	{
	}
}
