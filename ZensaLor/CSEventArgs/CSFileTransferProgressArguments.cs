/*
 * Immutable progress report for one packet of a file transfer. The constructor copies the file
 * name, configuration ID, part number, packet sizes, file total and running transferred count,
 * plus a caller-supplied Tag that is handed back untouched.
 */
using System;

namespace ZensaLor.CSEventArgs
{
	public class CSFileTransferProgressArguments : EventArgs
	{

		public int FilePart { get; private set; }
		public long MaxFilePacketSize { get; private set; }
		public long CurrentFilePacketSize { get; private set; }
		public object Tag { get; private set; }
		public string FileName { get; private set; } = "";
		public string FileConfigID { get; private set; } = "";
		/// <summary>
		/// The -1 defaults never survive construction, because the only constructor overwrites
		/// both.
		/// </summary>
		public long CurrentFileTotalSize { get; private set; } = -1;
		public long CurrentTotalTransferred { get; private set; } = -1;

		public CSFileTransferProgressArguments(string filename, string fileconfig, int filepart, long maxpacketsize
											, long currentpacketsize, long currentfiletotalsize
											, long currentfiletotaltransferred, object tag)
		{
			FileName = filename;
			FileConfigID = fileconfig;
			FilePart = filepart;
			MaxFilePacketSize = maxpacketsize;
			CurrentFilePacketSize = currentpacketsize;
			CurrentFileTotalSize = currentfiletotalsize;
			CurrentTotalTransferred = currentfiletotaltransferred;
			Tag = tag;
		}

	}
}
