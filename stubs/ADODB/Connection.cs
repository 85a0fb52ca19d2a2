// Stand-in for the ADODB interop assembly (Microsoft ActiveX Data Objects): only the Connection
// members StepRunComDBLoad (009) calls. No database stands behind it here: Open marks the
// connection open, Close marks it closed.
namespace ADODB
{
	public enum ObjectStateEnum
	{
		adStateClosed = 0,
		adStateOpen = 1
	}

	public class Connection
	{
		private int state = (int)ObjectStateEnum.adStateClosed;

		/// <summary>An ObjectStateEnum value, as ADO gives it</summary>
		public int State
		{
			get { return state; }
		}

		public void Open(string ConnectionString, string UserID, string Password, int Options)
		{
			state = (int)ObjectStateEnum.adStateOpen;
		}

		public void Close()
		{
			state = (int)ObjectStateEnum.adStateClosed;
		}
	}
}
