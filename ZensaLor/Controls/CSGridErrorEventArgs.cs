/*
 * Read-only event data pairing a numeric grid error code with its message; the -1 and empty
 * defaults are replaced by the only constructor.
 */
using System;

namespace ZensaLor.Controls
{
	public class CSGridErrorEventArgs : EventArgs
	{
		private string _ErrorMessage = "";
		private int _ErrorNumber = -1;

		public string ErrorMessage
		{
			get
			{
				return _ErrorMessage;
			}
			private set
			{
				_ErrorMessage = value;
			}
		}

		public int ErrorNumber
		{
			get
			{
				return _ErrorNumber;
			}
			private set
			{
				_ErrorNumber = value;
			}
		}

		public CSGridErrorEventArgs(int errnumber, string errmsg)
		{
			ErrorNumber = errnumber;
			ErrorMessage = errmsg;
		}

	}
}
