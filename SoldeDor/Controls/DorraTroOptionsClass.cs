/*
 * Holds the options for one table reached through a cloud client and forwards data loading, field
 * lookup, saving and form display to the base class, passing that client and table name each time.
 * Load and save outcomes are reported through events, not exceptions. The object can be serialized
 * by reflection over its public properties, or filled from a plain base options object. Setting
 * the client or the table name marks the cached field definitions as stale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Data;
using System.ComponentModel;
using System.Reflection;
using SoldeDor;
using ZensaLor.Options;
using ZensaLor.Classes;
using ZensaLor.Controls;

namespace SoldeDor.Controls
{
    [Serializable]
    public class DorraTroOptionsClass: DorraTroOptionsBase, ISerializable, ICloneable
    {
        private string _TableName = "";
        /// <summary>
        /// Not serialized with its value; restored as null after deserialization.
        /// </summary>
        private TSyncCloud _WSClient;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TSyncCloud WSClient {
            get {
                return this._WSClient;
            }
            // Field definitions depend on both the client and the table, so changing either one
            // forces a reload.
            set {
                this._WSClient = value;
                this.SetMustReloadFieldDefinitions();
            }
        }

        public string TableName {
            get {
                return this._TableName;
            }
            set {
                this._TableName = value;
                this.SetMustReloadFieldDefinitions();
            }
        }

        /// <summary>
        /// Each event starts with an empty handler, so Invoke works even when nobody has
        /// subscribed.
        /// </summary>
        public event System.EventHandler OnDataLoaded = delegate {};
        public event System.EventHandler OnDataLoading = delegate { };
        public event ZensaLor.Controls.OnCSGridErrorEventHandler OnCSLoadingDataError = delegate { };
        public event ZensaLor.Controls.OnCSGridErrorEventHandler OnCSInsertDataError = delegate { };
        public event ZensaLor.Controls.OnCSGridErrorEventHandler OnCSUpdateDataError = delegate { };
        public event ZensaLor.Controls.OnCSGridErrorEventHandler OnCSDeleteDataError = delegate { };

        public DorraTroOptionsClass() : base()
        {
        }

        /// <summary>
        /// Restores every public instance property by name through its setter, so setting WSClient
        /// and TableName here also marks field definitions for reload.
        /// </summary>
        protected DorraTroOptionsClass(SerializationInfo info, StreamingContext context)
            : this()
        {
            if (info == null) throw new ArgumentNullException("info");
            foreach (var pi in this.GetType().GetProperties(BindingFlags.Public|BindingFlags.Instance))
            {
                pi.SetValue(this, info.GetValue(pi.Name, pi.PropertyType),null);
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException("info");
            // The property set written here must match what the constructor reads, including
            // properties inherited from the base class. The client is a live connection and is
            // written empty.
            foreach (var pi in this.GetType().GetProperties(BindingFlags.Public|BindingFlags.Instance|BindingFlags.FlattenHierarchy))
            {
                info.AddValue(pi.Name, pi.Name == nameof(WSClient) ? null : pi.GetValue(this, null));
            }
        }

        /// <summary>
        /// Copies each public base-class property with a matching name from opts onto this object;
        /// any setter that throws is skipped silently.
        /// </summary>
        public void FromDorraTroOptionsBase(DorraTroOptionsBase opts)
        {
            var of_property_bases = typeof(DorraTroOptionsBase).GetProperties(BindingFlags.Public|BindingFlags.Instance);
            var this_type = this.GetType();
            foreach (var pb in of_property_bases)
            {
                var pfound = this_type.GetProperty(pb.Name);
                if (pfound != null)
                {
                    // Do NOT use CanWrite => It will never be able to modifay a "Record.RecordDef" property
                    try
                    {
                        pfound.SetValue(this, pb.GetValue(opts, null), null);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public GetRecords_Result GetData()
        {
            return GetData(this.OpcionesGetRecords);
        }

        public GetRecords_Result GetData(GetRecordsOptions opts)
        {
            // Uses the stored last synchronization time as the default lower bound.
            return this.GetData(opts, this.LastSyncronizationDatetime);
        }

        /// <summary>
        /// Raises loading, then an error event only when the result code is not OK, then loaded. If
        /// the call throws, loaded is not raised.
        /// </summary>
        public GetRecords_Result GetData(GetRecordsOptions opts, string LSD)
        {
            OnDataLoading.Invoke(this, new EventArgs());
            GetRecords_Result res = this.GetData(this.WSClient, this.TableName, opts, LSD);
            if (res.ErrorCode != ConstantesCS.CS_ERR_OK)
            {
                OnCSLoadingDataError.Invoke(this, new CSGridErrorEventArgs(res.ErrorCode, res.ErrorMessage));
            }
            OnDataLoaded.Invoke(this, new EventArgs());
            return res;
        }

        public Dictionary<string, GetAppTables_FieldClass> GetFieldDefinitions()
        {
            return base.GetFieldDefinitions(this.WSClient, this.TableName);
        }

        /// <summary>
        /// Sends the rows to the server and reports any failure through OnCSUpdateDataError; the
        /// result is returned either way.
        /// </summary>
        public SaveRecords_Result SendToUpdateData(List<Dictionary<string, string>> datos)
        {
            SaveRecords_Result res = this.SendToUpdateData(this.WSClient, this.TableName, datos);
            _CheckSaveResult(this, res, OnCSUpdateDataError);
            return res;
        }

        /// <summary>
        /// Reports through the event a send the server did not save, as a whole or in the status
        /// of its record.
        /// </summary>
        internal static bool _CheckSaveResult(object sender, SaveRecords_Result res, OnCSGridErrorEventHandler evento)
        {
            // Finds the first record whose status text differs from the OK status.
            var fallo = res.Valores.FirstOrDefault(v => v.Status != ConstantesCS.RES_ERR_OK.ToString());
            // Success needs an OK overall code, at least one returned record and no failing
            // record; an empty list counts as a failure.
            if (res.ErrorCode == ConstantesCS.CS_ERR_OK && res.Valores.Count > 0 && fallo == null)
            {
                return true;
            }
            int numero = res.ErrorCode;
            // With an overall code of 0, the failing record's status is used instead: a status of
            // "5" reports 5, and non-numeric text leaves 0.
            if (numero == 0 && fallo != null)
            {
                int.TryParse(fallo.Status, out numero);
            }
            evento.Invoke(sender, new CSGridErrorEventArgs(numero, res.ErrorMessage));
            return false;
        }

        public ZensaLor.Controls.ShowDataFormResponse ShowDataForm()
        {
            // Opens the form with no preset values and default options.
            return this.ShowDataForm(new Dictionary<string, Object>());
        }

        public ZensaLor.Controls.ShowDataFormResponse ShowDataForm(Dictionary<string, Object> current_values)
        {
            return this.ShowDataForm(current_values, new ShowDataFormOptions());
        }

        public ZensaLor.Controls.ShowDataFormResponse ShowDataForm(Dictionary<string, Object> current_values, ShowDataFormOptions opciones)
        {
            return this.ShowDataForm(this.WSClient, this.TableName, current_values, opciones);
        }
    }
}
