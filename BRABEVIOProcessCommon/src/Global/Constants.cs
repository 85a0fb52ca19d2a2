namespace BRABEVIO.ProcessCommon.Global
{
	/// <summary>
	/// Constants.  Sealed so it can't be derived from.
	/// </summary>
	public sealed class Constants
	{
		/// <summary>
		/// Exit code indicating a successful run of a process.
		/// </summary>
        public static readonly int EXITCODE_SUCCESS = 0;

		/// <summary>
		/// Exit code indicating a run of a process that completed with warnings.
		/// </summary>
        public static readonly int EXITCODE_WARNING = 8;

		/// <summary>
		/// Exit code indicating a run of a process that failed.
		/// </summary>
        public static readonly int EXITCODE_FAILURE = 16;
        

		/// <summary>
		/// Default constructor.  Private since this is a sealed class.
		/// </summary>
		private Constants()
		{
			//	Empty
		}
	}
}
