/*
 * Exposes the component's file and query API: upload, download, list, delete and existence checks
 * on files, plus access fields, connection details, user app config, table definitions, error
 * messages and app update uploads. Most methods are thin overloads. Those taking a string
 * dictionary convert it with GetObjectDictionaryFromStringDictionary and forward to the
 * object-dictionary version. Missing arguments are filled from the component's
 * DefaultFileConfigID, MaxFileTransferPacket and SetDownloadOkInDownloads until a call reaches an
 * underscore-prefixed member that does the work. The FileInfo-based upload and download also hash
 * the local file with SHA-1 and compare it with the SHA in the result, setting ErrorCode to -1 on
 * a mismatch.
 */
using System;
using System.Collections.Generic;
using SoldeDor;
using System.Web.Services.Protocols;
using System.IO;
using ZensaLor;
using ZensaLor.Classes;
using ZensaLor.Internals;
using CSEventArgs = ZensaLor.CSEventArgs;

namespace SoldeDor
{
    public partial class TSyncCloud : System.ComponentModel.Component, ICloneable
    {
        //Upload file, variation with STRINGS
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, string> datos,
            bool docmanager_compatible, string tabla, string campo_tabla,
            ConstantesCS.ModoNombreFichero modo, string mimeFieldName, ConstantesCS.ModoAccionFicheros accion, string actionsfieldname, string tableversion)
        {
            // Converts the string values to an object dictionary and forwards everything else
            // unchanged to the object-dictionary overload that takes no packet size.
            return UploadFile(stfichero, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), docmanager_compatible, tabla,
                campo_tabla, modo, mimeFieldName, accion, actionsfieldname, tableversion);
        }

        //Upload file, variation sending filesize, OBJECTS
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, Object> datos,
            bool docmanager_compatible, string tabla, string campo_tabla,
            ConstantesCS.ModoNombreFichero modo, string mimeFieldName, ConstantesCS.ModoAccionFicheros accion, string actionsfieldname, string tableversion, long maxfilepacketsize)
        {            
            // Passes a null tag so this call reaches the tagged overload, which builds an options
            // object and uploads with it.
            return UploadFile(stfichero, FileConfigID, filename, datos, docmanager_compatible, tabla,
                campo_tabla, modo, mimeFieldName, accion, actionsfieldname, tableversion, maxfilepacketsize, null);
            
        }

        /// <summary>
        /// String-dictionary twin of the overload above: converts datos and forwards with the same
        /// packet size.
        /// </summary>
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, String> datos,
            bool docmanager_compatible, string tabla, string campo_tabla,
            ConstantesCS.ModoNombreFichero modo, string mimeFieldName, ConstantesCS.ModoAccionFicheros accion, string actionsfieldname, string tableversion, long maxfilepacketsize)
        {
            return UploadFile(stfichero, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), docmanager_compatible, tabla,
                campo_tabla, modo, mimeFieldName, accion, actionsfieldname, tableversion, maxfilepacketsize);
        }

        //Upload file, variation with TAG, OBJECTS variation
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, Object> datos,
            bool docmanager_compatible, string tabla, string campo_tabla,
            ConstantesCS.ModoNombreFichero modo, string mimeFieldName, ConstantesCS.ModoAccionFicheros accion, string actionsfieldname, string tableversion, long maxfilepacketsize, object tag)
        {

            // Defaults are resolved here rather than in the callers. An empty FileConfigID and a
            // zero packet size are replaced by the component's defaults.
            UploadFileOptionsClass opciones = GetUploadParams(FileConfigID, filename, datos, docmanager_compatible, tabla, campo_tabla, modo, mimeFieldName,
                    accion, actionsfieldname, tableversion, maxfilepacketsize, tag);
            // Every stream-based upload overload in this file ends in this options-based call.
            return UploadFile(stfichero, opciones);            
        }

        /// <summary>
        /// Converts datos and forwards to the tagged object overload, so both dictionary kinds
        /// build options the same way.
        /// </summary>
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, String> datos,
            bool docmanager_compatible, string tabla, string campo_tabla,
            ConstantesCS.ModoNombreFichero modo, string mimeFieldName, ConstantesCS.ModoAccionFicheros accion, string actionsfieldname, string tableversion, long maxfilepacketsize, object tag)
        {
            return UploadFile(stfichero, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), docmanager_compatible, tabla,
                campo_tabla, modo, mimeFieldName, accion, actionsfieldname, tableversion, maxfilepacketsize, tag);

        }

        /// <summary>
        /// Single entry point to _UploadFile for a stream and an options object. The stream is
        /// passed through as given, and this method neither opens nor closes it.
        /// </summary>
        public UploadFile_Result UploadFile(Stream stfichero, UploadFileOptionsClass opciones)
        {
            return _UploadFile(stfichero, opciones);            
        }

        /// <summary>
        /// The path is only wrapped in a FileInfo here. Whether the file exists is checked by the
        /// FileInfo overload, which reports a missing file in the result instead of throwing.
        /// </summary>
        public UploadFile_Result UploadFile(string fichero, UploadFileOptionsClass opciones)
        {
            FileInfo finfo = new FileInfo(fichero);
            return UploadFile(finfo, opciones);
        }

        /// <summary>
        /// Uploads a local file, then verifies it when the server returns a SHA. Failures inside
        /// the verification step are turned into ErrorCode -1 with a message instead of
        /// propagating.
        /// </summary>
        public UploadFile_Result UploadFile(FileInfo fichero, UploadFileOptionsClass opciones)
        {
            // Starts from a fresh result so the missing-file branch still has an object to return.
            // That branch sets only the message, so ErrorCode keeps the constructor's value.
            UploadFile_Result resultado = new UploadFile_Result();

            if (fichero.Exists)
            {
                // Opened read-only with FileMode.Open, so the upload can read the existing file
                // but never create or modify it.
                FileStream stfichero = new FileStream(fichero.FullName, FileMode.Open, FileAccess.Read);

                // The upload runs before the try block. The catch clauses below therefore cover
                // only the SHA verification, not exceptions raised by the upload call itself.
                resultado = UploadFile(stfichero, opciones);
                try
                {
                    // Verification is skipped when the result has no SHA, null or empty. In that
                    // case the upload result is returned as it came back. It runs whatever
                    // ErrorCode the upload set.
                    if (!String.IsNullOrEmpty(resultado.SHA))
                    {
                        // A separate stream is opened for hashing, so the hash starts at byte zero
                        // regardless of where the upload left the first stream's position.
                        using (FileStream fs = fichero.OpenRead())
                        {
                            using (System.Security.Cryptography.SHA1Managed sha1 = new System.Security.Cryptography.SHA1Managed())
                            {
                                byte[] hash = sha1.ComputeHash(fs);
                                // Formats the 20-byte SHA-1 digest as 40 lowercase hex characters.
                                // For example, bytes 0xAB, 0x01 become "AB-01", then "AB01", then
                                // "ab01".
                                string mySHA = BitConverter.ToString(hash).Replace("-", String.Empty).ToLower();
                                // Both sides are lowercased, so a server hash sent in uppercase
                                // hex still matches.
                                if (resultado.SHA.ToLower().CompareTo(mySHA) != 0)
                                {
                                    // A mismatch overrides whatever code the upload returned,
                                    // including success, with -1.
                                    resultado.ErrorCode = -1;
                                    resultado.ErrorMessage = "La suma SHA del fichero no coincide con la que ha devuelto el servidor";
                                }
                            }
                            fs.Close();
                        }
                    }
                    
                }
                catch(WSOperationException ex)
                {
                    // Service operation errors are recorded in the result and then handed to
                    // _CheckAndLaunchGeneralException, so component-level handling still runs.
                    resultado.ErrorCode = -1;
                    resultado.ErrorMessage = "Error: " + ex.Message;
                    _CheckAndLaunchGeneralException(ex);

                }
                catch (Exception ex)
                {
                    // Any other exception is recorded as a general error, logged at error level
                    // and raised through the request-error event, rather than thrown to the
                    // caller.
                    resultado.ErrorCode = -1;
                    resultado.ErrorMessage = "Error general: " + ex.Message;
                    _LaunchLogEvent("UploadFile: Error General: " + ex.Message, CSEventArgs.CSLogLevel.error);
                    _LaunchRequestErrorEvent(ex);
                }

            }
            else
            {
                // Only the message and a log entry are produced here. No upload is attempted and
                // no stream is opened.
                resultado.ErrorMessage = "El fichero especificado no existe";
                _LaunchLogEvent("UploadFile: Error: El fichero especificado no existe.", CSEventArgs.CSLogLevel.error);
            }

            return resultado;
        }

        /// <summary>
        /// Builds the options object used by the stream upload.
        /// </summary>
        public UploadFileOptionsClass GetUploadParams(string FileConfigID, string filename, Dictionary<string, Object> datos,
            bool docmanager_compatible, string tabla, string campo_tabla,
            ConstantesCS.ModoNombreFichero modo, string mimeFieldName, ConstantesCS.ModoAccionFicheros accion, string actionsfieldname, string tableversion, long maxfilepacketsize, object tag)
        {
            UploadFileOptionsClass opciones = new UploadFileOptionsClass();
            // A null or empty FileConfigID falls back to DefaultFileConfigID. For example, ""
            // becomes DefaultFileConfigID, while "docs" stays "docs".
            opciones.FileConfigID = String.IsNullOrEmpty(FileConfigID) ? DefaultFileConfigID : FileConfigID;
            opciones.FileName = filename;
            // Stores a reference to the caller's dictionary, so changes the caller makes to it
            // afterwards are visible through the options object.
            opciones.Datos = datos;
            opciones.DocmanagerCompatible = docmanager_compatible;

            opciones.TableName = tabla;
            opciones.FieldName = campo_tabla;
            opciones.ModoNombre = modo;
        
            opciones.MimeFieldName = mimeFieldName;
            opciones.ModoAccion = accion;
            opciones.ActionsFieldName = actionsfieldname;
            opciones.TableVersion = tableversion;
            // Zero means "use the component default". For example, 0 becomes
            // MaxFileTransferPacket, while 65536 stays 65536. Any other value, negative included,
            // is passed through unchanged.
            opciones.MaxFilePacket =  maxfilepacketsize == 0 ? MaxFileTransferPacket : maxfilepacketsize;
            opciones.Tag = tag;
            return opciones;
        }

        /// <summary>
        /// String-dictionary variant: converts datos and builds the options through the object
        /// overload, so defaults are resolved in one place.
        /// </summary>
        public UploadFileOptionsClass GetUploadParams(string FileConfigID, string filename, Dictionary<string, String> datos,
            bool docmanager_compatible, string tabla, string campo_tabla,
            ConstantesCS.ModoNombreFichero modo, string mimeFieldName, ConstantesCS.ModoAccionFicheros accion, string actionsfieldname, string tableversion, long maxfilepacketsize, object tag)
        {
            return GetUploadParams(FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos),
            docmanager_compatible, tabla, campo_tabla, modo, mimeFieldName,
            accion,  actionsfieldname, tableversion, maxfilepacketsize, tag);
        }

        /// <summary>
        /// Download overloads form a chain: each fills one missing argument and forwards, until the
        /// stream overload with a tag calls _DownloadFile. This one supplies DefaultFileConfigID.
        /// </summary>
        public DownloadFile_Result DownloadFile(string ficheroDestino, Dictionary<string, Object> datos)
        {            
            return DownloadFile(ficheroDestino, DefaultFileConfigID, datos); 
        }

        /// <summary>
        /// Converts the string dictionary and continues down the object-dictionary chain. Every
        /// string overload below follows this pattern.
        /// </summary>
        public DownloadFile_Result DownloadFile(string ficheroDestino, Dictionary<string, String> datos)
        {            
            return DownloadFile(ficheroDestino, GetObjectDictionaryFromStringDictionary(datos));
        }

        /// <summary>
        /// Supplies DefaultFileConfigID but keeps the caller's SetDownloadOKAtFinish instead of the
        /// component default.
        /// </summary>
        public DownloadFile_Result DownloadFile(string ficheroDestino, Dictionary<string, Object> datos, bool SetDownloadOKAtFinish)
        {                    
            return DownloadFile(ficheroDestino, DefaultFileConfigID, datos, SetDownloadOKAtFinish);            
        }
        public DownloadFile_Result DownloadFile(string ficheroDestino, Dictionary<string, String> datos, bool SetDownloadOKAtFinish)
        {            
            return DownloadFile(ficheroDestino, GetObjectDictionaryFromStringDictionary(datos), SetDownloadOKAtFinish);
        }

        public DownloadFile_Result DownloadFile(string ficheroDestino, string FileConfigID, Dictionary<string, Object> datos)
        {            
            // When no flag is given, the component-wide SetDownloadOkInDownloads value decides
            // whether the download is marked OK at the end.
            return DownloadFile(ficheroDestino, FileConfigID, datos, SetDownloadOkInDownloads);            
        }
        public DownloadFile_Result DownloadFile(string ficheroDestino, string FileConfigID, Dictionary<string, String> datos)
        {            
            return DownloadFile(ficheroDestino, FileConfigID, GetObjectDictionaryFromStringDictionary(datos));
        }

        public DownloadFile_Result DownloadFile(string ficheroDestino, string FileConfigID, Dictionary<string, Object> datos, bool SetDownloadOKAtFinish)
        {            
            
            // The destination path doubles as the source of the remote file name. For example,
            // "/tmp/report.pdf" requests "report.pdf".
            FileInfo fichero = new FileInfo(ficheroDestino);            
            // Passes the FileInfo, not the path, so the SHA-checking FileInfo overload is reached.
            return DownloadFile(fichero, FileConfigID, fichero.Name, datos, SetDownloadOKAtFinish);            
        }
        public DownloadFile_Result DownloadFile(string ficheroDestino, string FileConfigID, Dictionary<string, String> datos, bool SetDownloadOKAtFinish)
        {            
            return DownloadFile(ficheroDestino, FileConfigID, GetObjectDictionaryFromStringDictionary(datos), SetDownloadOKAtFinish);
        }

        public DownloadFile_Result DownloadFile(string ficheroDestino, string FileConfigID, string filename, Dictionary<string, Object> datos)
        {            
            // Explicit remote file name, so the local and requested names may differ. Continues
            // through the FileInfo chain, which fills the flag and packet size.
            return DownloadFile(new FileInfo(ficheroDestino), FileConfigID, filename, datos);            
        }
        public DownloadFile_Result DownloadFile(string ficheroDestino, string FileConfigID, string filename, Dictionary<string, String> datos)
        {            
            return DownloadFile(ficheroDestino, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos));
        }

        public DownloadFile_Result DownloadFile(string ficheroDestino, string FileConfigID, string filename, Dictionary<string, Object> datos, bool SetDownloadOKAtFinish)
        {            
            // Same as above but with the caller's flag, forwarding to the FileInfo overload that
            // fills the packet size.
            return DownloadFile(new FileInfo(ficheroDestino), FileConfigID, filename, datos, SetDownloadOKAtFinish);            
        }
        public DownloadFile_Result DownloadFile(string ficheroDestino, string FileConfigID, string filename, Dictionary<string, String> datos, bool SetDownloadOKAtFinish)
        {            
            return DownloadFile(ficheroDestino, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), SetDownloadOKAtFinish);
        }

        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, Dictionary<string, Object> datos)
        {            
            // Supplies MaxFileTransferPacket as the packet size when the caller gives none.
            return DownloadFile(ficheroDestino, datos, MaxFileTransferPacket);            
        }
        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, Dictionary<string, String> datos)
        {            
            return DownloadFile(ficheroDestino, GetObjectDictionaryFromStringDictionary(datos));
        }

        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, Dictionary<string, Object> datos, long filepacketsize)
        {            
            // Supplies the component's SetDownloadOkInDownloads flag and keeps the caller's packet
            // size.
            return DownloadFile(ficheroDestino, datos, SetDownloadOkInDownloads, filepacketsize);            
        }
        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, Dictionary<string, String> datos, long filepacketsize)
        {            
            return DownloadFile(ficheroDestino, GetObjectDictionaryFromStringDictionary(datos), filepacketsize);
        }

        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, Dictionary<string, Object> datos, bool SetDownloadOKAtFinish)
        {            
            // Supplies MaxFileTransferPacket and keeps the caller's flag.
            return DownloadFile(ficheroDestino, datos, SetDownloadOKAtFinish, MaxFileTransferPacket);            
        }
        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, Dictionary<string, String> datos, bool SetDownloadOKAtFinish)
        {            
            return DownloadFile(ficheroDestino, GetObjectDictionaryFromStringDictionary(datos), SetDownloadOKAtFinish);
        }

        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, Dictionary<string, Object> datos, bool SetDownloadOKAtFinish, long filepacketsize)
        {            
            // Supplies DefaultFileConfigID, the last missing piece before the FileConfigID-based
            // chain takes over.
            return DownloadFile(ficheroDestino, DefaultFileConfigID, datos, SetDownloadOKAtFinish, filepacketsize);            
        }
        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, Dictionary<string, String> datos, bool SetDownloadOKAtFinish, long filepacketsize)
        {            
            return DownloadFile(ficheroDestino, GetObjectDictionaryFromStringDictionary(datos), SetDownloadOKAtFinish, filepacketsize);
        }

        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, Dictionary<string, Object> datos)
        {            
            // Supplies MaxFileTransferPacket for a FileInfo destination with an explicit
            // FileConfigID.
            return DownloadFile(ficheroDestino, FileConfigID, datos, MaxFileTransferPacket);            
        }
        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, Dictionary<string, String> datos)
        {            
            return DownloadFile(ficheroDestino, FileConfigID, GetObjectDictionaryFromStringDictionary(datos));
        }

        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, Dictionary<string, Object> datos, long filepacketsize)
        {            
            // Uses the destination file's Name as the remote file name.
            return DownloadFile(ficheroDestino, FileConfigID, ficheroDestino.Name, datos, filepacketsize);            
        }
        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, Dictionary<string, String> datos, long filepacketsize)
        {            
            return DownloadFile(ficheroDestino, FileConfigID, GetObjectDictionaryFromStringDictionary(datos), filepacketsize);
        }

        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, Dictionary<string, Object> datos, bool SetDownloadOKAtFinish)
        {            
            // Supplies MaxFileTransferPacket and keeps the caller's flag.
            return DownloadFile(ficheroDestino, FileConfigID, datos, SetDownloadOKAtFinish, MaxFileTransferPacket);
        }
        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, Dictionary<string, String> datos, bool SetDownloadOKAtFinish)
        {            
            return DownloadFile(ficheroDestino, FileConfigID, GetObjectDictionaryFromStringDictionary(datos), SetDownloadOKAtFinish);
        }

        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, Dictionary<string, Object> datos, bool SetDownloadOKAtFinish, long filepacketsize)
        {            
            // Uses the destination's Name as the remote name and forwards to the full FileInfo
            // overload that performs the SHA check.
            return DownloadFile(ficheroDestino, FileConfigID, ficheroDestino.Name, datos, SetDownloadOKAtFinish, filepacketsize);            
        }
        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, Dictionary<string, String> datos, bool SetDownloadOKAtFinish, long filepacketsize)
        {            
            return DownloadFile(ficheroDestino, FileConfigID, GetObjectDictionaryFromStringDictionary(datos), SetDownloadOKAtFinish, filepacketsize);
        }

        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, string filename, Dictionary<string, Object> datos)
        {            
            // Supplies SetDownloadOkInDownloads as the flag, then continues toward the packet-size
            // default.
            return DownloadFile(ficheroDestino, FileConfigID, filename, datos, SetDownloadOkInDownloads);
        }
        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, string filename, Dictionary<string, String> datos)
        {            
            return DownloadFile(ficheroDestino, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos));
        }

        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, string filename, Dictionary<string, Object> datos, long filepacketsize)
        {            
            // Supplies SetDownloadOkInDownloads and keeps the caller's packet size.
            return DownloadFile(ficheroDestino, FileConfigID, filename, datos, SetDownloadOkInDownloads, filepacketsize);            
        }
        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, string filename, Dictionary<string, String> datos, long filepacketsize)
        {            
            return DownloadFile(ficheroDestino, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), filepacketsize);
        }

        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, string filename, Dictionary<string, Object> datos, bool SetDownloadOKAtFinish)
        {            
            // Supplies MaxFileTransferPacket, reaching the full FileInfo overload below.
            return DownloadFile(ficheroDestino, FileConfigID, filename, datos, SetDownloadOKAtFinish, MaxFileTransferPacket);
        }
        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, string filename, Dictionary<string, String> datos, bool SetDownloadOKAtFinish)
        {            
            return DownloadFile(ficheroDestino, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), SetDownloadOKAtFinish);
        }

        /// <summary>
        /// Writes the download to a local file, then verifies it against the server's SHA. Every
        /// FileInfo and path download overload ends here.
        /// </summary>
        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, string filename, Dictionary<string, Object> datos, bool SetDownloadOKAtFinish, long filepacketsize)
        {            
            // FileMode.Create empties an existing file, so no old trailing bytes are left behind.
            FileStream stfichero = ficheroDestino.Open(FileMode.Create, FileAccess.Write);
            // Runs the stream download into the open file, so any tag is null on this path.
            DownloadFile_Result resultado = DownloadFile(stfichero, FileConfigID, filename, datos, SetDownloadOKAtFinish, filepacketsize);            
            // Closed before hashing, so the written bytes reach the file and it can be reopened
            // for reading below.
            stfichero.Close();
            //Comprobamos la suma SHA, si procede
            if (resultado.ErrorCode == ConstantesCS.CS_ERR_OK && !String.IsNullOrEmpty(resultado.SHA))
            {
                // The hash is computed from the file as re-read from disk, not from the bytes
                // received. Verification runs only when the download reported CS_ERR_OK and the
                // server sent a SHA.
                using (FileStream fs = ficheroDestino.OpenRead())
                {
                    using (System.Security.Cryptography.SHA1Managed sha1 = new System.Security.Cryptography.SHA1Managed())
                    {
                        byte[] hash = sha1.ComputeHash(fs);                       
                        // Same formatting as the upload check: 40 lowercase hex characters with no
                        // separators.
                        string mySHA = BitConverter.ToString(hash).Replace("-", String.Empty).ToLower();
                        if (resultado.SHA.ToLower().CompareTo(mySHA) != 0)
                        {
                            // A mismatch turns a successful result into -1. The downloaded file is
                            // left in place on disk.
                            resultado.ErrorCode = -1;
                            resultado.ErrorMessage = "La suma SHA no coincide entre el fichero descargado y el del servidor";
                        }
                    }
                    fs.Close();
                }
            }
            // The result carries either the download's own outcome or the SHA mismatch error set
            // above.
            return resultado;
        }
        public DownloadFile_Result DownloadFile(FileInfo ficheroDestino, string FileConfigID, string filename, Dictionary<string, String> datos, bool SetDownloadOKAtFinish, long filepacketsize)
        {            
            return DownloadFile(ficheroDestino, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), SetDownloadOKAtFinish, filepacketsize);
        }

        /// <summary>
        /// Stream destinations skip the SHA check entirely. The caller owns stDestino and decides
        /// when to close it. This overload supplies the default flag.
        /// </summary>
        public DownloadFile_Result DownloadFile(Stream stDestino, string FileConfigID, string filename, Dictionary<string, Object> datos)
        {            
            return DownloadFile(stDestino, FileConfigID, filename, datos, SetDownloadOkInDownloads);
        }
        public DownloadFile_Result DownloadFile(Stream stDestino, string FileConfigID, string filename, Dictionary<string, String> datos)
        {            
            return DownloadFile(stDestino, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos));
        }

        public DownloadFile_Result DownloadFile(Stream stDestino, string FileConfigID, string filename, Dictionary<string, Object> datos, long filepacketsize)
        {            
            // Supplies SetDownloadOkInDownloads and keeps the caller's packet size.
            return DownloadFile(stDestino, FileConfigID, filename, datos, SetDownloadOkInDownloads, filepacketsize);            
        }
        public DownloadFile_Result DownloadFile(Stream stDestino, string FileConfigID, string filename, Dictionary<string, String> datos, long filepacketsize)
        {            
            return DownloadFile(stDestino, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), filepacketsize);
        }

        public DownloadFile_Result DownloadFile(Stream stDestino, string FileConfigID, string filename, Dictionary<string, Object> datos, bool SetDownloadOKAtFinish)
        {            
            // Supplies MaxFileTransferPacket and keeps the caller's flag.
            return DownloadFile(stDestino, FileConfigID, filename, datos, SetDownloadOKAtFinish, MaxFileTransferPacket);
        }
        public DownloadFile_Result DownloadFile(Stream stDestino, string FileConfigID, string filename, Dictionary<string, String> datos, bool SetDownloadOKAtFinish)
        {            
            return DownloadFile(stDestino, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), SetDownloadOKAtFinish);
        }

        public DownloadFile_Result DownloadFile(Stream stDestino, string FileConfigID, string filename, Dictionary<string, Object> datos, bool SetDownloadOKAtFinish, long filepacketsize)
        {            
            // Adds a null tag, reaching the tagged overload that calls _DownloadFile.
            return DownloadFile(stDestino, FileConfigID, filename, datos, SetDownloadOKAtFinish, filepacketsize, null);
        }
        public DownloadFile_Result DownloadFile(Stream stDestino, string FileConfigID, string filename, Dictionary<string, String> datos, bool SetDownloadOKAtFinish, long filepacketsize)
        {            
            return DownloadFile(stDestino, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), SetDownloadOKAtFinish, filepacketsize);
        }

        //Con Tag
        public DownloadFile_Result DownloadFile(Stream stDestino, string FileConfigID, string filename, Dictionary<string, Object> datos, bool SetDownloadOKAtFinish, long filepacketsize, object tag)
        {            
            // The only download method here that calls _DownloadFile; all other download overloads
            // reach it through this one.
            return _DownloadFile(stDestino, FileConfigID, filename, datos, SetDownloadOKAtFinish, filepacketsize, tag);            
        }
        public DownloadFile_Result DownloadFile(Stream stDestino, string FileConfigID, string filename, Dictionary<string, String> datos, bool SetDownloadOKAtFinish, long filepacketsize, object tag)
        {            
            // Tagged string variant: converts datos and forwards with the same tag.
            return DownloadFile(stDestino, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), SetDownloadOKAtFinish, filepacketsize, tag);
        }

        public GetListOfFiles_Result GetListOfFiles(Dictionary<string, Object> datos)
        {            
            // Lists files under DefaultFileConfigID.
            return GetListOfFiles(DefaultFileConfigID, datos);
        }

        public GetListOfFiles_Result GetListOfFiles(string FileConfigID, Dictionary<string, Object> datos)
        {
            // Passes the configuration id as given. Unlike GetUploadParams, no fallback is applied
            // here when it is empty.
            return _GetListOfFiles(FileConfigID, datos);
        }

        public DeleteFile_Result DeleteFile(string filename, Dictionary<string, Object> datos)
        {
            // Deletes under DefaultFileConfigID.
            return DeleteFile(DefaultFileConfigID, filename, datos);
        }

        public DeleteFile_Result DeleteFile(string FileConfigID, string filename, Dictionary<string, Object> datos)
        {
            // The configuration id and file name are passed straight to _DeleteFile.
            return _DeleteFile(FileConfigID, filename, datos);
        }

        public FileExists_Result FileExists(string filename, Dictionary<string, Object> datos)
        {
            // Checks existence under DefaultFileConfigID.
            return FileExists(DefaultFileConfigID, filename, datos);
        }

        public FileExists_Result FileExists(string FileConfigID, string filename, Dictionary<string, Object> datos)
        {
            // The configuration id and file name are passed straight to _FileExists.
            return _FileExists(FileConfigID, filename, datos);
        }

        public string GetAccessField(string fieldname)
        {
            // Reads a field for the current access, with no user or app given.
            return _GetAccessField(fieldname);
        }

        public string GetAccessFieldOfUser(string fieldname, string username)
        {
            // Same lookup for a named user.
            return _GetAccessFieldOfUser(fieldname, username);
        }

        public string GetAccessFieldOfUserAndApp(string fieldname, string username, string userappname)
        {
            // Same lookup for a named user and application.
            return _GetAccessFieldOfUserAndApp(fieldname, username, userappname);
        }


        public Dictionary<string, string> GetConnectionDetails(string FieldName, string FieldValue)
        {
            // Generic lookup by a field name and value. The two wrappers below fix the field name.
            return _GetConnectionDetails(FieldName, FieldValue);
        }

        public Dictionary<string, string> GetDatabase2ConnectionDetails(string Database2ID)
        {
            // Looks up connection details with the field name "Database2ID".
            return _GetConnectionDetails("Database2ID", Database2ID);
        }

        public Dictionary<string, string> GetETLConnectionDetails(string ETLConnectionID)
        {
            // Looks up connection details with the field name "ETLConnectionID".
            return _GetConnectionDetails("ETLConnectionID", ETLConnectionID);
        }

        public GetUserAppConfig_Result GetUserAppConfig()
        {
            // Uses the component's AppName and UserName properties.
            return _GetUserAppConfig(AppName, UserName);
        }
        public GetUserAppConfig_Result GetUserAppConfig(string user)
        {
            // Keeps AppName but queries the given user.
            return _GetUserAppConfig(AppName, user);
        }
        public GetUserAppConfig_Result GetUserAppConfig(string user, string app)
        {
            // The underlying call takes the app first and the user second, the reverse of this
            // method's parameter order.
            return _GetUserAppConfig(app, user);
        }


        public GetAppTables_Result GetAppTables()
        {
            // Returns the full table list.
            return _GetAppTables();
        }
        public GetAppTableDef_Result GetAppTableDef(string tablename)
        {
            // Returns the definition of one named table.
            return _GetAppTableDef(tablename);
        }

        public GetAppTablesListOnly_Result GetAppTablesOnly()
        {
            // Returns only the table list, with no definitions.
            return _GetAppTablesOnly();
        }


        public String GetErrorMessage(int ErrorNumber)
        {
            // An empty Language string is passed when no language is given.
            return _GetErrorMessage(ErrorNumber, "");
        }

        public String GetErrorMessage(int ErrorNumber, string Language)
        {
            // The error number and language are passed through unchanged.
            return _GetErrorMessage(ErrorNumber, Language);
        }

        public Dictionary<int, string> GetErrorMessageList(string Language)
        {
            // Returns messages keyed by error number for the given language.
            return _GetErrorMessageList(Language);
        }

        public UploadFile_Result UploadAppUpdate(string fichero, string AppID, Version version)
        {
            // App update overloads chain toward UploadAppModuleUpdate with defaults: Normal file
            // type, empty extension, not beta, empty texts and a null tag.
            return UploadAppUpdate(fichero, AppID, version, UpdatesFileTypesEnum.Normal);
        }

        public UploadFile_Result UploadAppUpdate(string fichero, string AppID, Version version, UpdatesFileTypesEnum filetype)
        {
            // Supplies an empty file extension.
            return UploadAppUpdate(fichero, AppID, version, filetype, "");
        }

        public UploadFile_Result UploadAppUpdate(string fichero, string AppID, Version version, UpdatesFileTypesEnum filetype, string FileExtension)
        {
            // Supplies IsBetaUpdate = false.
            return UploadAppUpdate(fichero, AppID, version, filetype, FileExtension, false);
        }

        public UploadFile_Result UploadAppUpdate(string fichero, string AppID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool IsBetaUpdate)
        {
            // Supplies empty update info, changelog and description.
            return UploadAppUpdate(fichero, AppID, version, filetype, FileExtension, IsBetaUpdate, "", "", "");
        }

        public UploadFile_Result UploadAppUpdate(string fichero, string AppID, Version version, 
            UpdatesFileTypesEnum filetype, string FileExtension, bool IsBetaUpdate, 
            string updateinfo, string changelog, string description)
        {
            // Supplies a null tag.
            return UploadAppUpdate(fichero, AppID, version, filetype, FileExtension, IsBetaUpdate, updateinfo, changelog, description, null);
        }
        public UploadFile_Result UploadAppUpdate(string fichero, string AppID, Version version,
            UpdatesFileTypesEnum filetype, string FileExtension, bool IsBetaUpdate,
            string updateinfo, string changelog, string description, object tag)
        {
            // An app update is sent as a module update with an empty ModuleID.
            return UploadAppModuleUpdate(fichero, AppID, "", version, filetype, FileExtension, IsBetaUpdate, updateinfo, changelog, description, tag);
        }
        

        public UploadFile_Result UploadAppModuleUpdate(string fichero, string AppID, string ModuleID, Version version)
        {
            // Module update chain: supplies the Normal file type.
            return UploadAppModuleUpdate(fichero, AppID, ModuleID, version, UpdatesFileTypesEnum.Normal);
        }

        public UploadFile_Result UploadAppModuleUpdate(string fichero, string AppID, string ModuleID, Version version, UpdatesFileTypesEnum filetype)
        {
            // Supplies an empty file extension.
            return UploadAppModuleUpdate(fichero, AppID, ModuleID, version, filetype, "");
        }

        public UploadFile_Result UploadAppModuleUpdate(string fichero, string AppID, string ModuleID, Version version, UpdatesFileTypesEnum filetype, string FileExtension)
        {
            // Supplies IsBetaUpdate = false and continues the module update chain.
            return UploadAppModuleUpdate(fichero, AppID, ModuleID, version, filetype, FileExtension, false);
        }
    }
}
