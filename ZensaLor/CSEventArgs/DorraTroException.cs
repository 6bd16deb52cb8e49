/*
 * Exception that wraps another one. The base constructor receives the wrapped exception's message
 * and the exception itself as InnerException, and the body also copies the exception, its runtime
 * type and its message into properties with private setters.
 */
using System;

namespace ZensaLor.CSEventArgs
{
	public class DorraTroException : System.Exception
	{

		#region Definiciones Privadas

		private System.Exception _Error = new System.Exception();

		private Type _ExceptionType;

		private string _ExceptionMessage = "";


		#endregion Definiciones Privadas


		#region PropiedadesPublicas

		public System.Exception Error
		{
			get
			{
				return _Error;
			}
			private set
			{
				_Error = value;
			}
		}

		public Type ExceptionType
		{
			get
			{
				return _ExceptionType;
			}
			private set
			{
				_ExceptionType = value;
			}
		}

		public string ExceptionMessage
		{
			get
			{
				return _ExceptionMessage;
			}
			private set
			{
				_ExceptionMessage = value;
			}
		}


		#endregion PropiedadesPublicas


		#region Constructores

		/// <summary>
		/// err.Message is read in the base call, so a null err throws before the body runs.
		/// </summary>
		public DorraTroException(System.Exception err) : base(err.Message, err)
		{
			Error = err;
			ExceptionType = err.GetType();
			ExceptionMessage = err.Message;
		}


		#endregion Constructores

	}

}
