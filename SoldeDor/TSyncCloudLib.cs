using System;
using System.IO;
using System.Xml.Serialization;
using System.Web.Services;
using ZensaLor.CSEventArgs;
using System.Threading;
using System.Collections.Generic;
using System.Security.Cryptography;
using ZensaLor.Classes;
using ZensaLor.Controls;
using SoldeDor.Internals;
using SoldeDor.CS_WS;
using System.Reflection;
using Newtonsoft.Json;
using System.ComponentModel;

namespace SoldeDor
{
    /// <summary>
    /// Clase para sincronizar ficheros locales con la web de DorraTro. Dispone de varios tipos de eventos.
    /// </summary>
    /// <remarks>
    /// Por defecto no se sincroniza la app local con el cloud (sincronización automática por procesos secundarios). 
    /// Para activar la sincronización automática hay que poner la propiedad AutoSync a true.
    /// </remarks>
    public partial class TSyncCloud : Component, ICloneable
    {
        #region metodos upload (ficheros)
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">nombre de fichero completo con la ruta (ruta+nombrefichero) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(string fichero, string AppID,string ModuleID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool IsBetaUpdate)
        {
            // Defaults: empty update info, changelog and description, then a null tag from the
            // next overload.
            return UploadAppModuleUpdate(fichero, AppID, ModuleID, version,  filetype, FileExtension, IsBetaUpdate , "", "", "");
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">nombre de fichero completo con la ruta (ruta+nombrefichero) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(string fichero, string AppID, string ModuleID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool IsBetaUpdate,string updateinfo, string changelog, string description)
        {
            return UploadAppModuleUpdate(fichero, AppID, ModuleID, version, filetype, FileExtension, IsBetaUpdate, updateinfo, changelog, description, null);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">nombre de fichero completo con la ruta (ruta+nombrefichero) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(string fichero, string AppID, string ModuleID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool IsBetaUpdate, string updateinfo, string changelog, string description, object tag)        
        {
            // The path is wrapped in a FileInfo without being checked here. The existence check
            // and the SHA check are done by the FileInfo overload.
            FileInfo f1 = new FileInfo(fichero);
            return UploadAppModuleUpdate(f1,AppID, ModuleID, version, filetype, FileExtension, IsBetaUpdate, updateinfo, changelog, description, tag);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">Fichero actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppUpdate(FileInfo fichero, string AppID, Version version)
        {
            // Chain of defaults for every upload overload: Normal file type, empty extension, not
            // beta, empty texts, null tag.
            return UploadAppUpdate(fichero, AppID, version, UpdatesFileTypesEnum.Normal);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">Fichero actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppUpdate(FileInfo fichero, string AppID, Version version, UpdatesFileTypesEnum filetype)
        {
            return UploadAppUpdate(fichero, AppID, version, filetype, "");
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">Fichero actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppUpdate(FileInfo fichero, string AppID, Version version, UpdatesFileTypesEnum filetype, string FileExtension)
        {
            return UploadAppUpdate(fichero, AppID, version, filetype, FileExtension, false);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">Fichero actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppUpdate(FileInfo fichero, string AppID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool isbetupdate)
        {
            return UploadAppUpdate(fichero, AppID, version, filetype, FileExtension, isbetupdate, "", "", "");
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">nombre de fichero completo con la ruta (ruta+nombrefichero) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppUpdate(FileInfo fichero, string AppID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool isbetupdate, string updateinfo, string changelog, string description)
        {
            return UploadAppUpdate(fichero, AppID, version, filetype, FileExtension, isbetupdate, updateinfo, changelog, description, null);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">nombre de fichero completo con la ruta (ruta+nombrefichero) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="Version">versión de la actualización</param>
        public UploadFile_Result UploadAppUpdate(FileInfo fichero, string AppID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool isbetupdate, string updateinfo, string changelog, string description, object tag)        
        {
            // An empty ModuleID marks the upload as belonging to the application itself and not to
            // a module. Every app-level overload ends here, so app and module uploads share one
            // code path.
            return UploadAppModuleUpdate(fichero, AppID, "", version, filetype, FileExtension, isbetupdate, updateinfo, changelog, description, tag);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">Fichero actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(FileInfo fichero, string AppID, string ModuleID, Version version)
        {
            // Module upload with the same defaults as the app chain above.
            return UploadAppModuleUpdate(fichero, AppID, ModuleID, version, UpdatesFileTypesEnum.Normal);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">Fichero actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(FileInfo fichero, string AppID, string ModuleID, Version version, UpdatesFileTypesEnum filetype)
        {
            return UploadAppModuleUpdate(fichero, AppID, ModuleID, version, filetype, "");
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">Fichero actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(FileInfo fichero, string AppID, string ModuleID, Version version, UpdatesFileTypesEnum filetype, string FileExtension)
        {
            return UploadAppModuleUpdate(fichero, AppID, ModuleID, version, filetype, FileExtension, false);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">Fichero actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(FileInfo fichero, string AppID, string ModuleID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool isbetupdate)
        {
            return UploadAppModuleUpdate(fichero, AppID, ModuleID, version, filetype, FileExtension, isbetupdate, "", "", "");
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">Fichero actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(FileInfo fichero, string AppID, string ModuleID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool isbetupdate, string updateinfo, string changelog, string description)
        {
            return UploadAppModuleUpdate(fichero, AppID, ModuleID, version, filetype, FileExtension, isbetupdate, updateinfo, changelog, description, null);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="fichero">nombre de fichero completo con la ruta (ruta+nombrefichero) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(FileInfo fichero,string AppID,  string ModuleID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool isbetupdate, string updateinfo, string changelog, string description, object tag)        
        {
            // Starts with a default result so that every path, including a missing file, returns
            // an object and never null.
            UploadFile_Result R = new UploadFile_Result();
            // Only a file that exists is sent. When it is missing, the message is set and an error
            // event is logged, but ErrorCode keeps the value given by the UploadFile_Result
            // constructor.
            if (fichero.Exists)
            {
                // The stream is opened for the upload only and closed before the hash is taken, so
                // the SHA read below opens the file again from its first byte rather than from
                // wherever the upload left the position.
                FileStream ms = new FileStream(fichero.FullName, FileMode.Open, FileAccess.Read);
                R = UploadAppModuleUpdate(ms, AppID, ModuleID, version, filetype, FileExtension, isbetupdate, updateinfo, changelog, description, tag);
                ms.Close();
                // The try covers only the local hash step. Errors raised by the upload call itself
                // are not caught here.
                try
                {
                    //Si el upload ha ido bien, comprovar SHA del fichero si lo devuelve
                    if (!string.IsNullOrEmpty(R.SHA))
                    {
                        using (FileStream stream = fichero.OpenRead())
                        {
                            using (SHA1Managed SHA = new SHA1Managed())
                            {
                                // BitConverter.ToString writes each byte as two upper-case hex
                                // digits joined by dashes, so the bytes 0xAB, 0x01 give "AB-01",
                                // then "AB01", then "ab01". A SHA-1 sum always gives 20 bytes, so
                                // the result is a 40-character lower-case hex string.
                                string stringshavalue = BitConverter.ToString(SHA.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
                                // Both sides are lower-cased, so the server may send the sum in
                                // either case. Any other difference, such as extra spaces or a
                                // different length, counts as a mismatch.
                                if (R.SHA.ToLower().CompareTo(stringshavalue) != 0)
                                {
                                    // A mismatch turns an upload the server accepted into a
                                    // failure with code -1. The file stays on the server; only the
                                    // result returned here changes.
                                    R.ErrorCode = -1;
                                    R.ErrorMessage = "La suma SHA del fichero no coincide con la que ha devuelto el servidor";
                                }
                            }
                            stream.Close();
                        }

                    }
                }
                catch (WSOperationException ex)
                {
                    R.ErrorCode = -1;
                    R.ErrorMessage = "Error: "+ex.Message;
                    _CheckAndLaunchGeneralException(ex);
                }
                catch (Exception ex)
                {
                    R.ErrorCode = -1;
                    R.ErrorMessage = "Error general: " + ex.Message;
                    _LaunchLogEvent("UploadAppModuleUpdate: Error General: " + ex.Message, CSLogLevel.CS_Error);
                    _LaunchRequestErrorEvent(ex); 
                }
            }
            else
            {
                // The message is in the result and the log. No exception reaches the caller.
                R.ErrorMessage = "El fichero especificado no existe";
                _LaunchLogEvent("UploadAppModuleUpdate: Error: El fichero especificado no existe.", CSLogLevel.CS_Error);
            }
            return R;
        
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="stFichero">Stream (en memoria) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppUpdate(Stream stFichero, string AppID, Version version)
        {
            return UploadAppUpdate(stFichero, AppID, version, UpdatesFileTypesEnum.Normal);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="stFichero">Stream (en memoria) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppUpdate(Stream stFichero, string AppID, Version version, UpdatesFileTypesEnum filetype)
        {
            return UploadAppUpdate(stFichero, AppID, version, filetype, "");
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="stFichero">Stream (en memoria) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppUpdate(Stream stFichero, string AppID, Version version,UpdatesFileTypesEnum filetype, string FileExtension)        
        {
            return UploadAppUpdate(stFichero, AppID, version, filetype, FileExtension,false);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="stFichero">Stream (en memoria) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppUpdate(Stream stFichero, string AppID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool IsBetaUpdate)
        {
            return UploadAppUpdate(stFichero, AppID, version, filetype, FileExtension, IsBetaUpdate,  "", "", "");
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="stFichero">Stream (en memoria) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppUpdate(Stream stFichero, string AppID, Version version, UpdatesFileTypesEnum filetype,  string FileExtension, bool IsBetaUpdate, string updateinfo, string changelog, string description)
        {
            return UploadAppUpdate(stFichero, AppID, version, filetype, FileExtension, IsBetaUpdate , updateinfo, changelog, description, null);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="stFichero">Stream (en memoria) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppUpdate(Stream stFichero, string AppID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool IsBetaUpdate, string updateinfo, string changelog, string description, object tag)        
        {
            // Same rule as the file overloads: an empty ModuleID means an app-level update.
            return UploadAppModuleUpdate(stFichero,AppID,"", version, filetype, FileExtension,IsBetaUpdate, updateinfo, changelog, description, tag);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="stFichero">Stream (en memoria) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(Stream stFichero, string AppID, string ModuleID, Version version)
        {
            return UploadAppModuleUpdate(stFichero, AppID, ModuleID, version, UpdatesFileTypesEnum.Normal);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="stFichero">Stream (en memoria) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(Stream stFichero, string AppID, string ModuleID, Version version, UpdatesFileTypesEnum filetype)
        {
            return UploadAppModuleUpdate(stFichero, AppID, ModuleID, version, filetype, "");
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="stFichero">Stream (en memoria) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(Stream stFichero, string AppID, string ModuleID, Version version, UpdatesFileTypesEnum filetype, string FileExtension)
        {
            return UploadAppModuleUpdate(stFichero, AppID, ModuleID, version, filetype, FileExtension, false);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="stFichero">Stream (en memoria) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(Stream stFichero, string AppID, string ModuleID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool IsBetaUpdate)
        {
            return UploadAppModuleUpdate(stFichero, AppID, ModuleID, version, filetype, FileExtension, IsBetaUpdate, "", "", "");
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="stFichero">Stream (en memoria) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(Stream stFichero, string AppID, string ModuleID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool IsBetaUpdate, string updateinfo, string changelog, string description)
        {
            return UploadAppModuleUpdate(stFichero, AppID, ModuleID, version, filetype, FileExtension, IsBetaUpdate, updateinfo, changelog, description, null);
        }
        /// <summary>
        /// Realiza el proceso de subir la nueva versión, para que se acutalice en cliente
        /// </summary>
        /// <param name="stFichero">Stream (en memoria) donde está la actualización a subir</param>
        /// <param name="AppID">Nombre de la app a archivar la actualización </param>
        /// <param name="version">versión de la actualización</param>
        public UploadFile_Result UploadAppModuleUpdate(Stream stFichero,string AppID,string ModuleID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool IsBetaUpdate, string updateinfo, string changelog, string description, object tag)        
        {
            // All stream overloads end here. This stream path does no SHA check; only the FileInfo
            // overload compares a returned sum with the local file. The stream is not closed here,
            // so the caller keeps ownership of it.
            return _UploadAppUpdate(stFichero, AppID, ModuleID, version, filetype, FileExtension,IsBetaUpdate, updateinfo, changelog, description, tag);
        }        
        #endregion

        #region metodos getinfo (consultar updates)

        /// <summary>
        /// Consulta las actualizaciones de modulos que hay. La lista siempre está ordenada por fecha descendente
        /// </summary>
        /// <param name="App">Nombre de la aplicación para consultar la versión</param>  
        /// <param name="version">Versión actual de la aplicación</param>        
        public GetAllAppModules_Updates_Result GetAllAppModules(string App, Version version, bool getbetas)
        {
            // The ordering by date stated in the summaries is whatever the service returns. This
            // method does not sort.
            return _GetAllAppModules(App, version, getbetas);            
        }
        /// <summary>
        /// Consulta las actualizaciones que hay de la app. La lista siempre está ordenada por fecha descendente
        /// </summary>
        /// <param name="App">Nombre de la aplicación para consultar la versión</param>          
        public GetAllVersions_Updates_Result GetAllAppVersions(string App, bool getbetas)
        {
            return _GetAllAppVersions(App, getbetas);
        }
        /// <summary>
        /// Consulta las actualizaciones que hay del modulo. La lista siempre está ordenada por fecha descendente
        /// </summary>
        /// <param name="App">Nombre de la aplicación para consultar la versión</param>  
        /// <param name="Module">Nombre del módulo a consultar </param>
        /// <param name="AppLocalVersion">Versión actual de la aplicación</param>  
        public GetAllVersions_Updates_Result GetAllAppModuleVersions(string App, string Module, Version AppLocalVersion, bool getbetas)
        {
            return _GetAllAppModuleVersions(App, Module, AppLocalVersion, getbetas);
        }
        /// <summary>
        /// Consulta información de la última versión disponible para App
        /// </summary>
        /// <param name="App">Nombre de la aplicación para consultar la versión</param>
        /// <param name="LocalVersion">Versión actual de la aplicación, si no está instalado poner uno en 0 o el campo en nulo</param>
        public GetLastVersionInfo_Updates_Result GetLastAppVersionInfo(string App, Version LocalVersion, bool getbetas)
        {
            // A null or zero LocalVersion stands for "not installed", as the parameter text says,
            // and is passed through unchanged.
            return _GetLastAppVersionInfo(App, LocalVersion, getbetas);
        }
        /// <summary>
        /// Consulta información de la última versión disponible para el Modulo
        /// </summary>
        /// <param name="App">Nombre de la aplicación para consultar la versión</param>
        /// <param name="LocalVersion">Versión actual de la aplicación, si no está instalado poner uno en 0 o el campo en nulo</param>
        public GetLastVersionInfo_Updates_Result GetLastAppModuleVersionInfo(string App, string Module, Version ModuleLocalVersion, Version AppLocalVersion, bool getbetas)
        {
            // The module's own version and the host app version are sent separately, so a module
            // can be limited to certain app versions.
            return _GetLastAppModuleVersionInfo(App, Module, ModuleLocalVersion, AppLocalVersion, getbetas);
        }
        #endregion

        #region Metodos download (ficheros)
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        public DownloadFile_Result DownloadLastAppUpdate(string ficheroDestino, string AppID, Version LocalVersion)        
        {
            // Download defaults: not beta and a null tag.
            return DownloadLastAppUpdate(ficheroDestino, AppID, LocalVersion, false);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        public DownloadFile_Result DownloadLastAppUpdate(string ficheroDestino, string AppID, Version LocalVersion, bool IsBetaUpdate)
        {
            return DownloadLastAppUpdate(ficheroDestino, AppID, LocalVersion, IsBetaUpdate, null);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        public DownloadFile_Result DownloadLastAppUpdate(string ficheroDestino, string AppID, Version LocalVersion,bool IsBetaUpdate, object tag)
        {
            // App-level download: empty module name and an empty Version (0.0) as the app version,
            // since no app version applies when the target is the app itself.
            return DownloadLastAppModuleUpdate(ficheroDestino, AppID,"", LocalVersion, new Version(), IsBetaUpdate,  tag);
        }                       
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="ModuleID">Nombre del módulo a descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        /// <param name="AppLocalVersion">Versión de la app instalada actualmente, útil si se trata de un módulo que es compatible solo con ciertas versiones</param>
        public DownloadFile_Result DownloadLastAppModuleUpdate(string ficheroDestino, string AppID, string ModuleID, Version LocalVersion, Version AppLocalVersion)
        {
            return DownloadLastAppModuleUpdate(ficheroDestino, AppID, ModuleID, LocalVersion, AppLocalVersion, false);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="ModuleID">Nombre del módulo a descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        /// <param name="AppLocalVersion">Versión de la app instalada actualmente, útil si se trata de un módulo que es compatible solo con ciertas versiones</param>
        public DownloadFile_Result DownloadLastAppModuleUpdate(string ficheroDestino, string AppID, string ModuleID, Version LocalVersion, Version AppLocalVersion, bool IsBetaUpdate)
        {
            return DownloadLastAppModuleUpdate(ficheroDestino, AppID, ModuleID, LocalVersion, AppLocalVersion, IsBetaUpdate,null);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="ModuleID">Nombre del módulo a descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        /// <param name="AppLocalVersion">Versión de la app instalada actualmente, útil si se trata de un módulo que es compatible solo con ciertas versiones</param>
        public DownloadFile_Result DownloadLastAppModuleUpdate(string ficheroDestino, string AppID, string ModuleID, Version LocalVersion, Version AppLocalVersion, bool IsBetaUpdate, object tag)        
        {
            // The destination path is wrapped in a FileInfo here, so the SHA check in the FileInfo
            // overload also applies to path-based downloads.
            return DownloadLastAppModuleUpdate(new FileInfo(ficheroDestino), AppID, ModuleID, LocalVersion, AppLocalVersion, IsBetaUpdate, tag);
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppUpdate(string ficheroDestino, string AppID, Version ExactVersion)        
        {
            // Exact-version downloads default to not beta and a null tag, and the module name is
            // left empty further down.
            return DownloadAppUpdate(ficheroDestino, AppID, ExactVersion, false);
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppUpdate(string ficheroDestino, string AppID, Version ExactVersion, bool IsBetaUpdate)        
        {
            return DownloadAppUpdate(ficheroDestino, AppID, ExactVersion,IsBetaUpdate, null);
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppUpdate(string ficheroDestino, string AppID, Version ExactVersion, bool IsBetaUpdate, object tag)        
        {
            // An empty ModuleID selects the application's own update.
            return DownloadAppModuleUpdate(ficheroDestino, AppID,"", ExactVersion, IsBetaUpdate, tag);
        }
        /// <summary>
        /// Descarga la version del módulo proporcionado. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación a la que está asociada la actualización</param>
        /// <param name="ModuleID">Nombre del módulo</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppModuleUpdate(string ficheroDestino, string AppID, string ModuleID, Version ExactVersion)        
        {
            return DownloadAppModuleUpdate(ficheroDestino, AppID, ModuleID, ExactVersion, false);
        }
        /// <summary>
        /// Descarga la version del módulo proporcionado. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación a la que está asociada la actualización</param>
        /// <param name="ModuleID">Nombre del módulo</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppModuleUpdate(string ficheroDestino, string AppID, string ModuleID, Version ExactVersion, bool IsBetaUpdate)        
        {
            return DownloadAppModuleUpdate(ficheroDestino, AppID, ModuleID, ExactVersion,IsBetaUpdate, null);
        }
        /// <summary>
        /// Descarga la version del módulo proporcionado. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación a la que está asociada la actualización</param>
        /// <param name="ModuleID">Nombre del módulo</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppModuleUpdate(string ficheroDestino, string AppID, string ModuleID, Version ExactVersion, bool IsBetaUpdate, object tag)        
        {
            // Path-based exact downloads reach the FileInfo overload and get its
            // truncate-then-check behaviour.
            return DownloadAppModuleUpdate(new FileInfo(ficheroDestino), AppID, ModuleID, ExactVersion, IsBetaUpdate, tag);
        }        
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        public DownloadFile_Result DownloadLastAppUpdate(FileInfo ficheroDestino, string AppID, Version LocalVersion)        
        {
            return DownloadLastAppUpdate(ficheroDestino, AppID, LocalVersion, false);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        public DownloadFile_Result DownloadLastAppUpdate(FileInfo ficheroDestino, string AppID, Version LocalVersion, bool IsBetaUpdate)        
        {
            return DownloadLastAppUpdate(ficheroDestino, AppID, LocalVersion, IsBetaUpdate,null);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        public DownloadFile_Result DownloadLastAppUpdate(FileInfo ficheroDestino, string AppID, Version LocalVersion, bool IsBetaUpdate, object tag)        
        {
            // Same app-level defaults as the path overloads: empty module name and version 0.0.
            return DownloadLastAppModuleUpdate(ficheroDestino, AppID,"", LocalVersion, new Version(), IsBetaUpdate, tag);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="ModuleID">Nombre del módulo a descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        /// <param name="AppLocalVersion">Versión de la app instalada actualmente, útil si se trata de un módulo que es compatible solo con ciertas versiones</param>
        public DownloadFile_Result DownloadLastAppModuleUpdate(FileInfo ficheroDestino, string AppID, string ModuleID, Version LocalVersion, Version AppLocalVersion)        
        {
            return DownloadLastAppModuleUpdate(ficheroDestino, AppID, ModuleID, LocalVersion, AppLocalVersion, false);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="ModuleID">Nombre del módulo a descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        /// <param name="AppLocalVersion">Versión de la app instalada actualmente, útil si se trata de un módulo que es compatible solo con ciertas versiones</param>
        public DownloadFile_Result DownloadLastAppModuleUpdate(FileInfo ficheroDestino, string AppID, string ModuleID, Version LocalVersion, Version AppLocalVersion, bool IsBetaUpdate)        
        {
            return DownloadLastAppModuleUpdate(ficheroDestino, AppID,ModuleID, LocalVersion, AppLocalVersion,IsBetaUpdate, null);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="ModuleID">Nombre del módulo a descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        /// <param name="AppLocalVersion">Versión de la app instalada actualmente, útil si se trata de un módulo que es compatible solo con ciertas versiones</param>
        public DownloadFile_Result DownloadLastAppModuleUpdate(FileInfo ficheroDestino, string AppID, string ModuleID, Version LocalVersion, Version AppLocalVersion, bool IsBetaUpdate, object tag)        
        {
            // Picks the newest version for the local versions and the beta flag first, then
            // downloads that exact version. Two service calls are made, so the version can change
            // between them only if the server changes.
            GetLastVersionInfo_Updates_Result R = _GetLastAppModuleVersionInfo(AppID,ModuleID, LocalVersion, AppLocalVersion, IsBetaUpdate);
            // Only code 0 counts as success. Any other code stops the download before anything is
            // written.
            if (R.ErrorCode == ConstantesCS.CS_ERR_OK)
            {
                // The beta flag is passed again so the exact download looks in the same set the
                // lookup used.
                return DownloadAppModuleUpdate(ficheroDestino, AppID, ModuleID, R.VersionInfo.GetVersion(), IsBetaUpdate, tag);
            }
            else
            {
                // On lookup failure the code, message and raw response are copied into a download
                // result, so callers see the service's own error. No file is opened on this path,
                // so an existing target file is left untouched.
                DownloadFile_Result R2 = new DownloadFile_Result();
                R2.ErrorCode = R.ErrorCode;
                R2.ErrorMessage = R.ErrorMessage;
                R2.ResponseRawMessage = R.ResponseRawMessage;
                return R2;
            }            
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppUpdate(FileInfo ficheroDestino, string AppID, Version ExactVersion)    
        {
            return DownloadAppUpdate(ficheroDestino, AppID, ExactVersion, false);
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppUpdate(FileInfo ficheroDestino, string AppID, Version ExactVersion, bool IsBetaUpdate)    
        {
            return DownloadAppUpdate(ficheroDestino, AppID, ExactVersion, IsBetaUpdate, null);
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppUpdate(FileInfo ficheroDestino, string AppID, Version ExactVersion, bool IsBetaUpdate, object tag)        
        {
            // An empty ModuleID selects the application's own update.
            return DownloadAppModuleUpdate(ficheroDestino, AppID,"", ExactVersion, IsBetaUpdate, tag);
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación a la que está asociada la actualización</param>
        /// <param name="ModuleID">Nombre del módulo</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppModuleUpdate(FileInfo ficheroDestino, string AppID, string ModuleID, Version ExactVersion)        
        {
            return DownloadAppModuleUpdate(ficheroDestino, AppID, ModuleID, ExactVersion, false);
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación a la que está asociada la actualización</param>
        /// <param name="ModuleID">Nombre del módulo</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppModuleUpdate(FileInfo ficheroDestino, string AppID, string ModuleID, Version ExactVersion, bool IsBetaUpdate)        
        {
            return DownloadAppModuleUpdate(ficheroDestino, AppID, ModuleID, ExactVersion, IsBetaUpdate, null);
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="ficheroDestino">Fichero de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación a la que está asociada la actualización</param>
        /// <param name="ModuleID">Nombre del módulo</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppModuleUpdate(FileInfo ficheroDestino, string AppID, string ModuleID, Version ExactVersion, bool IsBetaUpdate, object tag)        
        {
            // FileMode.Create makes or empties the target before anything is downloaded, so an
            // existing file is lost even when the download then fails. The partial or empty file
            // is not deleted on failure.
            FileStream fs = ficheroDestino.Open(FileMode.Create, FileAccess.Write);
            DownloadFile_Result R = DownloadAppModuleUpdate(fs, AppID, ModuleID, ExactVersion, IsBetaUpdate, tag);
            // Closing here flushes the written bytes to disk before the file is opened again to
            // hash it. Without this, the sum could be taken over data that is not yet complete.
            fs.Close();
            //Si s'ha descargat de forma correcta i tenim un shavalue, el comparem amb el del fitxer
            if (R.ErrorCode == ConstantesCS.CS_ERR_OK)
            {
                if (!string.IsNullOrEmpty(R.SHA))
                {
                    using (FileStream stream = ficheroDestino.OpenRead())
                    {
                        using (SHA1Managed SHA = new SHA1Managed())
                        {
                            string stringshavalue = BitConverter.ToString(SHA.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
                            // Case is ignored on both sides, as in the upload check.
                            if (R.SHA.ToLower().CompareTo(stringshavalue) != 0)
                            {
                                // On mismatch the downloaded file stays on disk. Only the result
                                // reports failure, so callers must check ErrorCode before using
                                // the file.
                                R.ErrorCode = -1;
                                R.ErrorMessage = "La suma SHA no coincide entre el fichero descargado y el del servidor";
                            }
                        }
                        stream.Close();
                    }
                }
            }
            return R;
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="stDestino">Stream a memoria de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        public DownloadFile_Result DownloadLastAppUpdate(Stream stDestino, string AppID, Version LocalVersion)        
        {
            return DownloadLastAppUpdate(stDestino, AppID, LocalVersion, false);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="stDestino">Stream a memoria de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        public DownloadFile_Result DownloadLastAppUpdate(Stream stDestino, string AppID, Version LocalVersion, bool IsBetaUpdate)        
        {
            return DownloadLastAppUpdate(stDestino, AppID, LocalVersion, IsBetaUpdate,null);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="stDestino">Stream a memoria de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        public DownloadFile_Result DownloadLastAppUpdate(Stream stDestino, string AppID, Version LocalVersion, bool IsBetaUpdate, object tag)        
        {
            // Same app-level defaults for the stream target.
            return DownloadLastAppModuleUpdate(stDestino, AppID,"", LocalVersion, new Version(), IsBetaUpdate, tag);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="stDestino">Stream a memoria de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="ModuleID">Nombre del módulo de la aplicación</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        /// <param name="AppLocalVersion">Versión de la app instalada actualmente, útil si se trata de un módulo que es compatible solo con ciertas versiones</param>
        public DownloadFile_Result DownloadLastAppModuleUpdate(Stream stDestino, string AppID, string ModuleID, Version LocalVersion, Version AppLocalVersion)        
        {
            return DownloadLastAppModuleUpdate(stDestino, AppID, ModuleID, LocalVersion, AppLocalVersion, false);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="stDestino">Stream a memoria de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="ModuleID">Nombre del módulo de la aplicación</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        /// <param name="AppLocalVersion">Versión de la app instalada actualmente, útil si se trata de un módulo que es compatible solo con ciertas versiones</param>
        public DownloadFile_Result DownloadLastAppModuleUpdate(Stream stDestino, string AppID, string ModuleID, Version LocalVersion, Version AppLocalVersion, bool IsBetaUpdate)        
        {
            return DownloadLastAppModuleUpdate(stDestino, AppID, ModuleID, LocalVersion, AppLocalVersion, IsBetaUpdate,null);
        }
        /// <summary>
        /// Descarga la última actualización de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="stDestino">Stream a memoria de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="ModuleID">Nombre del módulo de la aplicación</param>
        /// <param name="Version">Versión en la que está el cliente para comprovar si hay versiones mas nuevas y coger la mas adecuada</param>
        /// <param name="AppLocalVersion">Versión de la app instalada actualmente, útil si se trata de un módulo que es compatible solo con ciertas versiones</param>
        public DownloadFile_Result DownloadLastAppModuleUpdate(Stream stDestino, string AppID, string ModuleID, Version LocalVersion, Version AppLocalVersion, bool IsBetaUpdate, object tag)        
        {
            // Same lookup then download order as the FileInfo version, but writes to the caller's
            // stream. The stream is neither closed nor hashed here.
            GetLastVersionInfo_Updates_Result R = _GetLastAppModuleVersionInfo(AppID, ModuleID, LocalVersion, AppLocalVersion, IsBetaUpdate);
            if (R.ErrorCode == ConstantesCS.CS_ERR_OK)
            {
                return DownloadAppModuleUpdate(stDestino, AppID, ModuleID, R.VersionInfo.GetVersion(),IsBetaUpdate, tag);
            }
            else
            {
                // The lookup error is copied as is, and nothing is written to the stream.
                DownloadFile_Result R2 = new DownloadFile_Result();
                R2.ErrorCode = R.ErrorCode;
                R2.ErrorMessage = R.ErrorMessage;
                R2.ResponseRawMessage = R.ResponseRawMessage;
                return R2;
            }
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="stDestino">Stream a memoria de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppUpdate(Stream stDestino, string AppID, Version ExactVersion)        
        {
            return DownloadAppUpdate(stDestino, AppID, ExactVersion, false);
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="stDestino">Stream a memoria de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppUpdate(Stream stDestino, string AppID, Version ExactVersion, bool IsBetaUpdate)        
        {
            return DownloadAppUpdate(stDestino, AppID, ExactVersion, IsBetaUpdate, null);
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="stDestino">Stream a memoria de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppUpdate(Stream stDestino, string AppID, Version ExactVersion, bool IsBetaUpdate, object tag)        
        {
            // An empty ModuleID selects the application's own update.
            return DownloadAppModuleUpdate(stDestino, AppID, "", ExactVersion, IsBetaUpdate, tag);
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="stDestino">Stream a memoria de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="ModuleID">Nombre del módulo</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppModuleUpdate(Stream stDestino, string AppID, string ModuleID, Version ExactVersion)        
        {
            return DownloadAppModuleUpdate(stDestino, AppID, ModuleID, ExactVersion, false);
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="stDestino">Stream a memoria de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="ModuleID">Nombre del módulo</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppModuleUpdate(Stream stDestino, string AppID, string ModuleID, Version ExactVersion, bool IsBetaUpdate)        
        {
            return DownloadAppModuleUpdate(stDestino, AppID, ModuleID, ExactVersion, IsBetaUpdate, null);
        }
        /// <summary>
        /// Descarga la version de la aplicación proporcionada. Además deja un registro donde se ha descargado la actualización.
        /// </summary>
        /// <param name="stDestino">Stream a memoria de destino donde poner la actualización</param>
        /// <param name="AppID">ID de la aplicación para saber cuál es la actualización que se quiere descargar</param>
        /// <param name="ModuleID">Nombre del módulo</param>
        /// <param name="Version">Versión exacta a descargar</param>
        public DownloadFile_Result DownloadAppModuleUpdate(Stream stDestino, string AppID, string ModuleID, Version ExactVersion, bool IsBetaUpdate, object tag)        
        {
            // All download overloads end here. The stream version has no SHA check of its own.
            return _DownloadAppUpdate(stDestino, AppID, ModuleID, ExactVersion, IsBetaUpdate, tag);
        }
        #endregion

        #region metodos getinfocombo
        /// <summary>
        /// Obtiene los valores que se muestran en la lista desplegable. En caso de que campo.ComboFromOptionsTable == true entonces será
        /// cargado de la tabla correspondiente, y en caso contrario, carga los datos de los optiosn de la columna campo.Opciones
        /// </summary>
        /// <param name="campo">Campo de la tabla donde coger los values</param>
        public List<OptionValues> GetComboValuesOfField(TSyncCloudField campo)
        {
            // Forwards to the overload that takes the component, passing this instance so the
            // lookup uses this instance's connection.
            return GetComboValuesOfField(this,campo);
        }
        #endregion  
      
        #region metodos getinfo (Usuario)
        /// <summary>
        /// Obtiene los datos del usuario creado en dorratro para acceder
        /// </summary>
        /// <param name="username">usuario para acceder con que se ha dado de alta en dorratro</param>
        /// <returns>datos del usuario</returns>
        public GetUserData_Result GetUserData(string username)
        {
            return _GetUserData(username);            
        }
        #endregion

        #region Funciones adicionales de DorraTro
        /// <summary>
        /// Ejecuta una función adicional de DorraTro
        /// </summary>
        /// <param name="functionname">Nombre de la función a ejecutar</param>
        /// <param name="parametros">diccionario de nombre de parámetro, valor</param>
        /// <returns>Resultado</returns>
        public string DorraTroFunction(string functionname, Dictionary<string, string> parametros)
        {
            // Each string is boxed into an object dictionary so both overloads reach the same
            // service call. Keys cannot repeat, because they come from a dictionary. A null
            // dictionary throws on the foreach.
            Dictionary<string, object> dicout = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> p1 in parametros)
            {
                dicout.Add(p1.Key, p1.Value);
            }
            // Values are copied one by one, so later changes to the caller's dictionary do not
            // affect the call.
            return DorraTroFunction(functionname, dicout);
        }
        /// <summary>
        /// Ejecuta una función adicional de DorraTro
        /// </summary>
        /// <param name="functionname">Nombre de la función a ejecutar</param>
        /// <param name="parametros">diccionario de nombre de parámetro, valor</param>
        /// <returns>Resultado</returns>
        public string DorraTroFunction(string functionname, Dictionary<string, object> parametros)
        {
            return _DorraTroFunction(functionname, parametros);
        }
        #endregion
        #region Sincronizacion de datos
        /// <summary>
        /// Starts a sync subprocess that constantly will be upload or download changes from Dorratro or Local
        /// </summary>
        public void StartSyncSubProcess()
        {
            // Does nothing unless AutoSync is true, which the class remarks say is off by default.
            // Each call starts a new thread and overwrites the field, so calling it twice leaves
            // the first thread running with no reference kept to it.
            if (AutoSync)
            {
                _SubProcesoSincronizar = new Thread(_StartSyncSubProcess);
                // The thread is started without being made a background thread, so by the .NET
                // default it is a foreground thread and can keep the process alive until it ends.
                _SubProcesoSincronizar.Start();
            }
        }
        /// <summary>
        /// Starts a sync process t oforce a sync of local data with the data in the cloud, to upload or donwload new stuff 
        /// </summary>
        public void SyncBetweenLocalAndCloud()
        {
            // Runs on the caller's thread and blocks it until the sync finishes, whatever the
            // value of AutoSync.
            _SyncBetweenLocalAndCloud();
        }
        #endregion

        #region Métodos Json deserializacion
        /// <summary>
        /// Obtiene la clase deseada en base a la cadena JSON
        /// </summary>
        /// <typeparam name="T">Tipo de clase que representa la cadena JSON</typeparam>
        /// <param name="json">Cadena Json</param>
        /// <returns>Clase deseada</returns>
        public T ParseJSON<T>(string json)
        {
            // Conversion is delegated to the shared JSON helper. A type that does not match the
            // JSON is handled by that helper, not here.
            return ParseJSONString<T>(json);
        }
        /// <summary>
        /// Obtiene la representación del objeto en JSON
        /// </summary>
        /// <param name="objeto">objeto a convertir en JSON</param>
        /// <returns>string con el JSON</returns>
        public string GetJSON(Object objeto)
        {
            return GetJSONString(objeto);
        }
        /// <summary>
        /// Obtiene la ultima url que se ha configurado
        /// </summary>        
        public string GetCurrentURL()
        {
            // Returns the URL currently set on the service proxy, which can differ from the
            // default if it was changed after construction.
            return _WS.Url;
        }
        /// <summary>
        /// Obtiene la url por defecto del servicio web
        /// </summary>        
        public string GetDefaultURL()
        {
            // Gives the built-in address whatever URL is set now, so the two can be compared to
            // spot an override.
            return GetDefaultWSURL();
        }
        #endregion



        #region métodos helper encriptacion
        /// <summary>
        /// Encripta una cadena utilizando AES sobre el array de bytes de la cadena
        /// </summary>
        /// <param name="plainText">cadena a encriptar (plain)</param>
        /// <param name="key">Password que se utilizará para la generación de la encriptación</param>
        /// <param name="iv">Vector de inicializacion</param>
        /// <returns>Key en formato de cadena Base64</returns>
        public string EncriptarCadena(string plainText, string key, string iv)
        {
            // The key and IV strings are passed unchanged to the helper. The same pair must be
            // given to DesencriptarCadena to get the text back.
            return Utils.EncryptString(plainText, key, iv);
        }
        /// <summary>
        /// Desencripta la cadena encriptedtext
        /// </summary>
        /// <param name="encriptedtext">cadena encriptada con el método EncryptString</param>
        /// <param name="key">Password que se utilizará para la generación de la desencriptación</param>
        /// <param name="iv">Vector de inicializacion</param>
        /// <returns>Cadena original</returns>
        public string DesencriptarCadena(string encriptedtext, string key, string iv)
        {
            // Only text made by EncriptarCadena with the same key and IV decrypts correctly.
            return Utils.DecryptString(encriptedtext, key, iv);
        }
        #endregion

        #region Métodos helper cambio de formato Diccionario de objetos a Diccionario de cadenas para las funciones que no soportan Diccionario de objetos
        /// <summary>
        /// Retorna un diccionario de objeto en base a un diccionario de string
        /// </summary>
        /// <param name="original">diccionario de string</param>
        /// <returns></returns>
        public Dictionary<string, object> GetObjectDictionaryFromStringDictionary(Dictionary<string, string> original)
        {
            // Converts for calls that need object values.
            return GetObjectDicFromStringDictionary(original);
        }
        /// <summary>
        /// Retorna un diccionario de string en base a un diccionario de objetos
        /// </summary>
        /// <param name="original">diccionario de objetos</param>
        /// <returns></returns>
        public Dictionary<string, string> GetStringDictionaryFromObjectDictionary(Dictionary<string, object> original)
        {
            // Converts back for calls that accept only strings. How non-string values become text
            // is decided by the helper.
            return GetStringDicFromObjectDictionary(original);
        }
        #endregion

        #region Uso interno
        /// <summary>
        /// Keeps only the ValidLogin flag and drops the rest of the login result, so callers of
        /// this method cannot see why a login failed.
        /// </summary>
        private bool _LoginUserAndSetToken()
        {
            Login_Result R = _LoginUserAndSetTokenComplete();
            return R.ValidLogin;
        }
        #endregion
    }
}
