/*
 * Log event data holding a message, a CSLogLevel and a stack trace. The two-argument constructor
 * chains to the full one with an empty stack trace, and ToString yields only the message.
 */
using System;

namespace ZensaLor.CSEventArgs
{
	public class CSLogArguments : EventArgs
	{

		#region Propiedades Publicas

		public string Mensaje { get; set; } = "";
		public CSLogLevel NivelMensaje { get; set; }
		public string StackTraceError { get; set; } = "";


		#endregion Propiedades Publicas


		#region Constructores

		public CSLogArguments(string msg, CSLogLevel nivel) : this(msg, nivel, "")
		{
		}

		public CSLogArguments(string msg, CSLogLevel nivel, string stacktraceerror)
		{
			Mensaje = msg;
			NivelMensaje = nivel;
			StackTraceError = stacktraceerror;
		}


		#endregion Constructores


		#region Metodos Publicos

		public override String ToString()
		{
			return Mensaje;
		}

		#endregion Metodos Publicos

	}
}
