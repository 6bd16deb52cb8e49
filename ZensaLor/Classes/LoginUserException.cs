/*
 * Login failure exception that carries a numeric error code, set once by the constructor,
 * alongside its message.
 */
using System;
using ZensaLor.Controls;

namespace ZensaLor.Classes
{
	public class LoginUserException : Exception
	{
		private int _CSErrorCode = -1;

		public int CSErrorCode
		{
			get
			{
				return _CSErrorCode;
			}
			private set
			{
				_CSErrorCode = value;
			}
		}

		public LoginUserException(string msg, int cserror_code)
			: base(msg)
		{
			CSErrorCode = cserror_code;
		}
	}
}
