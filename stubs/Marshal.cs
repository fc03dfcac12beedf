// Stand-in for System.Runtime.InteropServices.Marshal.ReleaseComObject: the COM libraries are stand-ins here
// (stubs/), plain objects with nothing to release, which Mono's Marshal refuses.
namespace System.Runtime.InteropServices
{
	internal static class Marshal
	{
		public static int ReleaseComObject(object o)
		{
			return 0;
		}
	}
}
