/*
 * Event data that carries an exception together with its runtime type and message, all taken from
 * the exception once in the constructor; every property has a private setter, so handlers see
 * values that cannot change after construction.
 */
using System;

namespace ZensaLor.CSEventArgs
{
	public class CSErrorArguments : EventArgs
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
		/// err must not be null, because its type and message are read here.
		/// </summary>
		public CSErrorArguments(System.Exception err)
		{
			Error = err;
			ExceptionType = err.GetType();
			ExceptionMessage = err.Message;
		}

		
		#endregion Constructores
		
	}
}
