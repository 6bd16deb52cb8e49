/*
 * Plain settings bag for a file upload: IDs, table and field names, a data dictionary, a packet
 * size, naming and action modes, and a caller Tag. Strings default to empty and the dictionary to
 * a new empty one.
 */
using System.Collections.Generic;
using ZensaLor.Classes;

namespace ZensaLor.Internals
{
	public class UploadFileOptionsClass
	{
		public string FileConfigID { get; set; } = "";
		public string FileName { get; set; } = "";
		public Dictionary<string, object> Datos { get; set; } = new Dictionary<string, object>();
		public string TableName { get; set; } = "";
		public string FieldName { get; set; } = "";
		public string MimeFieldName { get; set; } = "";
		public string ActionsFieldName { get; set; } = "";
		public string TableVersion { get; set; } = "";
		/// <summary>
		/// Defaults to the KB_512 member of ConstantesCS.DefaultMaxPacketSizes, cast to long.
		/// </summary>
		public long MaxFilePacket { get; set; } = (long)ConstantesCS.DefaultMaxPacketSizes.KB_512;
		public bool DocmanagerCompatible { get; set; }
		public ConstantesCS.ModoNombreFichero ModoNombre { get; set; }
		public ConstantesCS.ModoAccionFicheros ModoAccion { get; set; }
		public object Tag { get; set; }
	}
}
