/*
 * Shows the records of a remote table in a DataGridView, lets the user edit them, and writes each
 * change back through the client held in DorraTroOptions. LoadData hands the load to the UI
 * thread. There the grid is cleared and the records fetched. Columns are built from the declared
 * fields, the server's field definitions and three hidden flag columns, then rows are added, and
 * only after that are the editing handlers hooked. Adding, editing or deleting a row sets its new,
 * modified or deleted flag. Leaving the row, a form edit or a delete then sends it as an insert,
 * update or delete, either at once when SyncronizeRealTime is on or later through UpdateData. An
 * optional timer asks for records newer than the last sync and reloads the grid when any arrive.
 */
using ZensaLor.Options;
using ZensaLor.Controls;
using ZensaLor.Classes;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms.VisualStyles;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Reflection;
using System.Drawing.Text;
using System.ComponentModel.Design;

namespace SoldeDor.Controls
{
    /// <summary>
    /// Serialization writes and reads back, by name, only the public properties this class
    /// declares, through GetObjectData and the protected constructor.
    /// </summary>
    [Serializable]
    public class TSyncCloudGrid : DataGridView, ISerializable
    {

        #region DESIGN 


        /// <summary>
        /// The options object that every fetch, save, field-definition lookup and data form goes
        /// through; it is hidden from designer code serialization and shown as an expandable node
        /// in the property grid. Replacing it does not reload the grid.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public DorraTroOptionsClass DorraTroOptions
        {
            get
            {

                return _DorraTroOptions;

            }

            set
            {
                _DorraTroOptions = value;
            }
        }

        /// <summary>
        /// Each grid starts with its own options object, so DorraTroOptions is not null from
        /// construction on.
        /// </summary>
        private DorraTroOptionsClass _DorraTroOptions = new DorraTroOptionsClass();

        /// <summary>
        /// The options of the last load, which the reload timer reuses both to ask for newer
        /// records and to reload; null until a load has run.
        /// </summary>
        private ZensaLor.Options.GetRecordsOptions _LastGetRecordsOptions = null;

        #region events

        /// <summary>
        /// Every event starts with an empty handler, so the Invoke calls in this class run even
        /// when nobody has subscribed.
        /// </summary>
        public event OnCSGridRowEventHandler OnCSGridButtonCellClicked = delegate { };

        public event EventHandler OnDataLoaded = delegate { };

        public event EventHandler OnDataLoading = delegate { };

        public event OnCSGridErrorEventHandler OnCSLoadingDataError = delegate { };

        public event OnCSGridErrorEventHandler OnCSInsertDataError = delegate { };

        public event OnCSGridErrorEventHandler OnCSUpdateDataError = delegate { };

        public event OnCSGridErrorEventHandler OnCSDeleteDataError = delegate { };

        #endregion events

        private bool _IsLoadingData = false;

        /// <summary>
        /// True from the LoadData call until the load on the UI thread finishes; LoadData ignores
        /// new requests while it is set.
        /// </summary>
        public bool IsLoadingData
        {
            get
            {
                return _IsLoadingData;
            }

            private set
            {
                _IsLoadingData = value;
            }

        }

        /// <summary>
        /// Setting it restarts the reload timer at once: a value above zero starts a timer with
        /// that many seconds, while zero or less (the default is -1) leaves no timer running.
        /// </summary>
        [Description("Si este valor es mayor que cero, indica la cantidad de segundos a los que se recargarán los datos automáticamente en el grid cuando se detecten datos nuevos")]
        public int AutoReloadGridDataSeconds
        {
            get
            {
                return _AutoReloadGridDataSeconds;
            }

            set
            {
                _AutoReloadGridDataSeconds = value;
                _CheckAndInitTimer();
            }
        }

        private int _AutoReloadGridDataSeconds = -1;

        /// <summary>
        /// When true, leaving a row, editing it through the form or deleting it sends it to the
        /// server straight away; when false the row keeps its flags until UpdateData sends it.
        /// </summary>
        public bool SyncronizeRealTime
        {
            get
            {
                return _SyncronizeRealTime;
            }

            set
            {
                _SyncronizeRealTime = value;
            }
        }

        private bool _SyncronizeRealTime = true;

        /// <summary>
        /// Inline edits in the cells, Form edits through DorraTroOptions.ShowDataForm on a
        /// double-click, and None is read-only.
        /// </summary>
        public enum EditModeEnum
        {
            Inline,
            Form,
            None
        }

        /// <summary>
        /// Form is the default, and the constructor applies it.
        /// </summary>
        private EditModeEnum _ModoEdicion = EditModeEnum.Form;

        public EditModeEnum ModoEdicion
        {
            get
            {
                return _ModoEdicion;

            }
            set
            {
                _ModoEdicion = value;
                // The mode takes effect as soon as it is set, not at the next load.
                _SetEditMode(_ModoEdicion);

            } }

        /// <summary>
        /// Through a TSyncCloudGrid reference, assigning DataSource or DataMember only stores the
        /// value and does not bind the grid; rows come only from LoadData, AddRow and user input.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new object DataSource { get; set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new string DataMember { get; set; }
        

        #endregion

        /// <summary>
        /// Field names in column order: the name at position i belongs to column i, which is how
        /// _AddRow fills cells and how the flag columns are found with IndexOf.
        /// </summary>
        private List<string> _ColsIndex = new List<string>();
        /// <summary>
        /// Field definition by name for every column; rebuilt on each load.
        /// </summary>
        private Dictionary<string, TSyncCloudField> _CamposDefinitivos = new Dictionary<string, TSyncCloudField>();
        /// <summary>
        /// Undeclared fields with these names start hidden; a primary key that is not generated is
        /// still shown, even if its name is in this list.
        /// </summary>
        private List<string> _DefaultHiddenHeaders = new List<string>() { "Deleted", "ModificationDateTime", "CreationUserName", "CS_SYS_AreaID" };
        /// <summary>
        /// The three flag fields, built once by the constructor and added as the last columns on
        /// every load.
        /// </summary>
        private List<TSyncCloudField> _CSGridSystemFields = new List<TSyncCloudField>();
        /// <summary>
        /// A WinForms timer, so its Tick runs on the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer _tmr_reload = null;

        public TSyncCloudGrid()
        {
            // Handling DataError replaces the grid's default error dialog for values that don't
            // fit a column.
            this.DataError += TSyncCloudGrid_DataError;
            // Hooks the double-click handler that the default Form mode needs.
            _SetEditMode(ModoEdicion);
            _SetSystemFields();
        }

        /// <summary>
        /// Each public property that the grid declares and lets be set is restored by name from
        /// the stream, matching what GetObjectData writes.
        /// </summary>
        protected TSyncCloudGrid(SerializationInfo info, StreamingContext context) : this()
        {

            if (info == null)
                throw new System.ArgumentNullException("info");

            // DeclaredOnly limits the loop to the properties of this class, the same set that
            // GetObjectData writes.
            foreach (PropertyInfo p in typeof(TSyncCloudGrid).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                // GetSetMethod() without arguments finds only public setters, so IsLoadingData is
                // written but not read back. The setters that do run keep their side effects:
                // AutoReloadGridDataSeconds starts its timer and ModoEdicion applies its mode.
                if (p.GetSetMethod() != null)
                    p.SetValue(this, info.GetValue(p.Name, p.PropertyType), null);
            }

        }

        #region API
        /// <summary>
        /// The row is flagged new and its index kept in _NewRowIndex, so the next RowLeave, or
        /// UpdateData, sends it; nothing is sent here.
        /// </summary>
        public void AddRow(Dictionary<string, object> valores)
        {
            _AddRow(valores, true);
        }

        /// <summary>
        /// Keys that match no column are ignored; whether the row is sent now depends on
        /// SyncronizeRealTime.
        /// </summary>
        public void EditRow(Dictionary<string, object> valores, int rowindex)
        {
            _EditRow(valores, rowindex);
        }

        /// <summary>
        /// Goes through the same handler as a delete by the user, so the row is hidden, not
        /// removed.
        /// </summary>
        public void DeleteRow(int rowindex)
        {
            _DeleteRow(rowindex);
        }

        public void LoadData()
        {
            LoadData(DorraTroOptions.OpcionesGetRecords);
        }

        
        /// <summary>
        /// The new thread only posts the load back to the UI thread with Invoke, so this call
        /// returns at once while the load itself runs on the UI thread.
        /// </summary>
        public void LoadData(ZensaLor.Options.GetRecordsOptions opts)
        {
            if (!IsLoadingData)
            {
                // Set before the thread starts, so a second call that comes before the load begins
                // is already refused.
                IsLoadingData = true;
                System.Threading.Thread thr = new System.Threading.Thread(_LoadData);
                thr.Start(opts);
            }

        }


        /// <summary>
        /// Returns field name to value, with values turned into the strings that are sent to the
        /// server.
        /// </summary>
        public Dictionary<string, object> GetDataOfRow(int rowindex)
        {
            return _GetDataOfRow(rowindex);
        }

        /// <summary>
        /// Reloads with the default options, not the ones from the last load.
        /// </summary>
        public void RefreshData()
        {
            LoadData();
        }

        public void ClearGrid()
        {
            _ClearGrid();
        }

        /// <summary>
        /// Sends every flagged row, whatever SyncronizeRealTime is set to.
        /// </summary>
        public void UpdateData()
        {
            _UpdateAllData();
        }
        #endregion API

        #region PrivateFunctions
        /// <summary>
        /// Tick is unhooked before the timer is stopped and disposed. _tmr_reload is left null, so
        /// calling this again does nothing.
        /// </summary>
        private void _StopTimer()
        {
            if (this._tmr_reload != null)
            {
                if (this._tmr_reload.Enabled)
                {
                    this._tmr_reload.Tick -= this._tmr_reload_Tick;
                    this._tmr_reload.Stop();
                    this._tmr_reload.Enabled = false;
                }

                this._tmr_reload.Dispose();
                this._tmr_reload = null;
            }
        }

        /// <summary>
        /// The timer is always replaced rather than changed; for example, 30 seconds gives an
        /// Interval of 30000 ms.
        /// </summary>
        private void _CheckAndInitTimer()
        {
            _StopTimer();
            if (AutoReloadGridDataSeconds > 0)
            {
                this._tmr_reload = new System.Windows.Forms.Timer();
                _tmr_reload.Interval = AutoReloadGridDataSeconds * 1000; //milliseconds
                _tmr_reload.Tick += this._tmr_reload_Tick;
                _tmr_reload.Start();
            }
        }

        /// <summary>
        /// The reload timer goes with the grid, so a closed form stops asking the server.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _StopTimer();
            }
            base.Dispose(disposing);
        }

        private string _LastSyncDateTime = "";

        private void _tmr_reload_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first, so a slow server call can't overlap the next tick; the
            // query passes _LastSyncDateTime so that only newer records are counted.
            _StopTimer();
            bool SetNextLoad = true;

            GetRecords_Result dataresult = this.DorraTroOptions.GetData(_LastGetRecordsOptions, this._LastSyncDateTime);
            Application.DoEvents();
            if (dataresult.ErrorCode == ConstantesCS.CS_ERR_OK)
            {
                // Any returned record starts a full reload, which restarts the timer itself when
                // it ends, so the timer is not restarted here.
                if (dataresult.CantidadDeRegistrosRetornados > 0)
                {
                    SetNextLoad = false;
                    this.LoadData(this._LastGetRecordsOptions);
                }
            }
            // With no new records, or with an error, polling resumes on a fresh timer.
            if (SetNextLoad)
            {
                _CheckAndInitTimer();
            }

        }

        /// <summary>
        /// Reads the cells of a row into strings keyed by field name. An index past the last row
        /// gives an empty dictionary.
        /// </summary>
        private Dictionary<string, object> _GetDataOfRow(int rowindex)
        {

            Dictionary<string, object> r = new Dictionary<string, object>();
            if (Rows.Count > rowindex)
            {
                foreach (DataGridViewColumn col in Columns)
                {
                    // Each column carries its field in Tag, set by _AddCol.
                    TSyncCloudField cpo = col.Tag as TSyncCloudField;
                    // Null cells become empty strings before any conversion.
                    var x_cell_value = Rows[rowindex].Cells[col.Index].Value ?? "";
                    var x = x_cell_value;
                    switch (cpo.TipoCampo)
                    {
                        case TSyncCloudField.SyncCloudFieldType.bit:
                            // A checked cell holds true, which becomes "true" and so "1"; a null
                            // cell becomes "" and so "0".
                            var sx = x_cell_value.ToString().ToLower();
                            if (sx == "true" || sx == "1" || sx == "-1" || sx == "v" || sx == "t")
                            {
                                x = "1";
                            }
                            else
                            {
                                x = "0";
                            }
                            break;
                        case TSyncCloudField.SyncCloudFieldType.Combo:
                            // A combo cell holds the OptionValues item chosen in _AddRow or by the
                            // user; its Valor is sent, not its shown Texto.
                            if (x_cell_value is OptionValues)
                            {
                                x = (x_cell_value as OptionValues).Valor;
                            }
                            break;
                        case TSyncCloudField.SyncCloudFieldType.DateTime:
                        case TSyncCloudField.SyncCloudFieldType.Date:
                        case TSyncCloudField.SyncCloudFieldType.Time:
                            // Only DateTime values are reformatted, as day/month/year with a
                            // 24-hour time, the date alone or the time alone; a string read from a
                            // load is passed on as it is.
                            if (x_cell_value is DateTime)
                            {
                                string dateformat = "dd/MM/yyyy HH:mm:ss";
                                switch (cpo.TipoCampo)
                                {
                                    case TSyncCloudField.SyncCloudFieldType.Date:
                                        dateformat = "dd/MM/yyyy";
                                        break;
                                    case TSyncCloudField.SyncCloudFieldType.Time:
                                        dateformat = "HH:mm:ss";
                                        break;
                                }
                                x = ((DateTime)x_cell_value).ToString(dateformat);
                            }
                            break;
                    }
                    // Field names are unique here because the columns were built from the keys of
                    // _CamposDefinitivos.
                    r.Add(cpo.NombreCampo, x);
                }
            }
            return r;
        }

        /// <summary>
        /// Only Form mode keeps the double-click handler; _CellDoubleClickSet stops it from being
        /// added twice when the mode is set again.
        /// </summary>
        private void _SetEditMode(EditModeEnum modo)
        {
            switch (modo)
            {
                case EditModeEnum.Inline:
                    // Inline turns on the grid's new-row line and deletion by the user, whose
                    // handlers set the new and deleted flags.
                    this.ReadOnly = false;
                    this.AllowUserToAddRows = true;
                    this.AllowUserToDeleteRows = true;
                    if(_CellDoubleClickSet)
                    {
                        CellDoubleClick -= TSyncCloudGrid_CellDoubleClick;
                        _CellDoubleClickSet = false;
                    }

                    break;
                case EditModeEnum.None:
                    this.ReadOnly = true;
                    this.AllowUserToAddRows = false;
                    this.AllowUserToDeleteRows = false;
                    if (_CellDoubleClickSet)
                    {
                        CellDoubleClick -= TSyncCloudGrid_CellDoubleClick;
                        _CellDoubleClickSet = false;
                    }
                    break;
                default:
                    this.ReadOnly = true;
                    this.AllowUserToAddRows = false;
                    this.AllowUserToDeleteRows = false;
                    if (!_CellDoubleClickSet)
                    {
                        CellDoubleClick += TSyncCloudGrid_CellDoubleClick;
                        _CellDoubleClickSet = true;
                    }
                    break;
            }
        }


        /// <summary>
        /// The form receives the raw cell values, not the converted ones from _GetDataOfRow; on OK
        /// the row it returns is written back and sent.
        /// </summary>
        private void TSyncCloudGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header double-clicks have row index -1 and are ignored.
            if (this.ModoEdicion == EditModeEnum.Form && e.RowIndex >= 0)
            {
                Dictionary<string, object> row = new Dictionary<string, object>();
                foreach (DataGridViewColumn col in this.Columns)
                {
                    row.Add((col.Tag as TSyncCloudField).NombreCampo, this.Rows[e.RowIndex].Cells[col.Index].Value);
                }

                var x = this.DorraTroOptions.ShowDataForm(row);
                if (x.IsOK)
                {
                    _EditRow(x.Row, e.RowIndex);
                }
            }
        }

        private void _EditRow(Dictionary<string, object> valores, int rowindex)
        {
            foreach (DataGridViewColumn col in this.Columns)
            {
                var cpo = col.Tag as TSyncCloudField;

                // Keys missing from valores leave their cells unchanged.
                if (valores.ContainsKey(cpo.NombreCampo))
                {
                    this.Rows[rowindex].Cells[col.Index].Value = valores[cpo.NombreCampo];
                }

            }
            // The change is flagged through the hidden system column, and the whole row, key
            // included, is sent as a left row is.
            var i = _ColsIndex.IndexOf(_NAME_FIELD_SYSTEM_MODIFICATED);
            if (i >= 0)
            {
                Rows[rowindex].Cells[i].Value = true;
            }
            _UpdateDataOfRow(rowindex, SyncronizeRealTime);
        }

        private void _DeleteRow(int rowindex)
        {
            // rowindex must be a valid row, or Rows[rowindex] throws.
            TSyncCloudGrid_UserDeletingRow(this, new DataGridViewRowCancelEventArgs(Rows[rowindex]));
        }

        /// <summary>
        /// Hooked only after a load. Header clicks (row -1) are ignored, and only ButtonCell
        /// columns raise OnCSGridButtonCellClicked, which receives the column, the row and the
        /// cell.
        /// </summary>
        private void TSyncCloudGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if(e.RowIndex >= 0)
            {
                var ctype = (Columns[e.ColumnIndex].Tag as TSyncCloudField).TipoCampo;
                if (ctype == TSyncCloudField.SyncCloudFieldType.ButtonCell)
                {
                    this.OnCSGridButtonCellClicked.Invoke(this, 
                        new CSGridButtonCellClickedEventArgs(Columns[e.ColumnIndex], Rows[e.RowIndex], Rows[e.RowIndex].Cells[e.ColumnIndex]));
                }
            }

        }

        private void TSyncCloudGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // The value that failed to fit is rejected without stopping the user.
            e.Cancel = true;
        }

        /// <summary>
        /// Names of the three hidden flag columns. As custom fields they are never sent to the
        /// server, and _RowFlag reads them as set when they give "1".
        /// </summary>
        private const string _NAME_FIELD_SYSTEM_NEW_ROW = "CSGRID_SYS_FIELD_New";
        private const string _NAME_FIELD_SYSTEM_MODIFICATED = "CSGRID_SYS_FIELD_Mod";
        private const string _NAME_FIELD_SYSTEM_DELETED = "CSGRID_SYS_FIELD_Del";
        /// <summary>
        /// The flag fields are bit-typed, so their columns are check boxes holding bool, and
        /// _GetDataOfRow reads them as "1" or "0".
        /// </summary>
        private void _SetSystemFields()
        {
            _CSGridSystemFields = new List<TSyncCloudField>();
            TSyncCloudField f_new = new TSyncCloudField();
            f_new.NombreCampo = _NAME_FIELD_SYSTEM_NEW_ROW;
            f_new.TituloCampo = "Nuevo registro";
            f_new.IsCustomField = true;
            f_new.Hidden = true;
            f_new.TipoCampo = TSyncCloudField.SyncCloudFieldType.bit;
            _CSGridSystemFields.Add(f_new);

            TSyncCloudField f_mod = new TSyncCloudField();
            f_mod.NombreCampo = _NAME_FIELD_SYSTEM_MODIFICATED;
            f_mod.TituloCampo = "Registro modificado";
            f_mod.IsCustomField = true;
            f_mod.Hidden = true;
            f_mod.TipoCampo = TSyncCloudField.SyncCloudFieldType.bit;
            _CSGridSystemFields.Add(f_mod);

            TSyncCloudField f_del = new TSyncCloudField();
            f_del.NombreCampo = _NAME_FIELD_SYSTEM_DELETED;
            f_del.TituloCampo = "Registro borrado";
            f_del.IsCustomField = true;
            f_del.Hidden = true;
            f_del.TipoCampo = TSyncCloudField.SyncCloudFieldType.bit;
            _CSGridSystemFields.Add(f_del);

        }


        private void _ClearGrid()
        {
            // The editing handlers are unhooked first, so none of them runs while rows and columns
            // are being removed.
            _DeleteEvents();
            Application.DoEvents();
            Rows.Clear();
            Columns.Clear();
            // The bookkeeping is reset along with the columns, since both refer to the same
            // positions; _CreateHeader rebuilds it on the next load.
            _ColsIndex = new List<string>();
            _CamposDefinitivos = new Dictionary<string, TSyncCloudField>();
            _NewRowIndex = -1;
            _EditRowIndex = -1;
            _OldEditValue = null;
            this.DorraTroOptions.SetMustReloadFieldDefinitions();

        }

        private void _LoadData(object opts_obj)
        {
            
            this.Invoke((MethodInvoker)delegate
            {



                IsLoadingData = true;
                OnDataLoading.Invoke(this, new EventArgs());

                // The calls to Application.DoEvents between steps let the form repaint and respond
                // while the load runs on the UI thread.
                Application.DoEvents();

                try
                {
                    _ClearGrid();
                    Application.DoEvents();

                    ZensaLor.Options.GetRecordsOptions opts = this.DorraTroOptions.OpcionesGetRecords;

                    // A null argument, or one of another type, falls back to the default options.
                    if((opts_obj != null) && (opts_obj is ZensaLor.Options.GetRecordsOptions))
                    {
                        opts = opts_obj as ZensaLor.Options.GetRecordsOptions;
                    }
                    

                    // Kept for the reload timer.
                    _LastGetRecordsOptions = opts;

                    var res = this.DorraTroOptions.GetData(opts);
                    Application.DoEvents();
                    if (res.ErrorCode == ConstantesCS.CS_ERR_OK)
                    {
                        // The server's last-sync value becomes the point from which the timer asks
                        // for newer records.
                        this._LastSyncDateTime = res.LSD;
                        Dictionary<string, string> firstrow = new Dictionary<string, string>();
                        // Column names come from the keys of the first record; with no records
                        // they come from the field definitions, each with an empty value.
                        if (res.CantidadDeRegistrosRetornados != 0)
                        {
                            firstrow = res.Valores[0];
                        }
                        else
                        {
                            // if there aren't any rows, we have to get the headers in other way
                            var dic_fields = this.DorraTroOptions.GetFieldDefinitions();
                            foreach (var kvp in dic_fields)
                            {
                                firstrow.Add(kvp.Key, "");
                            }
                        }

                        
                        Application.DoEvents();
                        _CreateHeader(firstrow);

                        Application.DoEvents();
                        foreach (var row in res.Valores)
                        {
                            // Values are copied into an object dictionary for _AddRow; with is_new
                            // false, loaded rows are not flagged.
                            var newrow = new Dictionary<string, object>();
                            foreach (var cell in row)
                            {
                                newrow.Add(cell.Key, cell.Value);
                            }
                            // A row that fails to add is skipped, and the remaining rows still
                            // load.
                            try
                            {
                                _AddRow(newrow, false);
                            }
                            catch
                            {

                            }
                            Application.DoEvents();
                        }

                        // The handlers are hooked only now, so building the grid sets no flags and
                        // sends nothing.
                        _AddEvents();
                    }
                    else
                    {
                        // With an error code the grid stays empty, without columns, and the error
                        // goes out through OnCSLoadingDataError.
                        this.OnCSLoadingDataError.Invoke(this, new CSGridErrorEventArgs(res.ErrorCode, res.ErrorMessage));
                    }
                    Application.DoEvents();
                }
                catch (Exception ex)
                {
                    // A thrown exception is reported with code -1 and its message.
                    this.OnCSLoadingDataError.Invoke(this, new CSGridErrorEventArgs(-1, ex.Message));
                }

                // The timer restarts and OnDataLoaded is raised after success and failure alike.
                _CheckAndInitTimer();

                IsLoadingData = false;
                OnDataLoaded.Invoke(this, new EventArgs());

                Application.DoEvents();

            });
        }

        private void _AddEvents()
        {
            // _EventsAdded keeps each handler subscribed at most once.
            if (!_EventsAdded)
            {
                this.CellBeginEdit += TSyncCloudGrid_CellBeginEdit;
                this.CellEndEdit += TSyncCloudGrid_CellEndEdit;
                this.UserAddedRow += TSyncCloudGrid_UserAddedRow;
                this.UserDeletingRow += TSyncCloudGrid_UserDeletingRow;
                this.RowLeave += TSyncCloudGrid_RowLeave;
                this.CellContentClick += TSyncCloudGrid_CellContentClick;
                _EventsAdded = true;
            }
        }

        private void _DeleteEvents()
        {
            if (_EventsAdded)
            {
                this.CellBeginEdit -= TSyncCloudGrid_CellBeginEdit;
                this.CellEndEdit -= TSyncCloudGrid_CellEndEdit;
                this.UserAddedRow -= TSyncCloudGrid_UserAddedRow;
                this.UserDeletingRow -= TSyncCloudGrid_UserDeletingRow;
                this.RowLeave -= TSyncCloudGrid_RowLeave;
                this.CellContentClick -= TSyncCloudGrid_CellContentClick;
                _EventsAdded = false;
            }
        }

        
        private bool _CellDoubleClickSet = false;
        private bool _EventsAdded = false;

        /// <summary>
        /// When the user starts typing in the placeholder row, e.Row is the new placeholder that
        /// follows, so the real row is one above it. For example, with data rows 0–2 the new
        /// placeholder is 4 and _NewRowIndex becomes 3. A row added by _AddRow is not a placeholder
        /// and keeps its own index.
        /// </summary>
        private void TSyncCloudGrid_UserAddedRow(object sender, DataGridViewRowEventArgs e)
        {
            if (e.Row.IsNewRow)
            {
                _NewRowIndex = e.Row.Index - 1;
            }
            else
            {
                _NewRowIndex = e.Row.Index;
            }
            var i = _ColsIndex.IndexOf(_NAME_FIELD_SYSTEM_NEW_ROW);
            if (i >= 0)
            {
                // Marks the row as new, so _UpdateDataOfRow inserts it.
                Rows[_NewRowIndex].Cells[i].Value = true;
            }

        }

        private void TSyncCloudGrid_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            // Hiding the row instead of removing it keeps the indices of later rows unchanged, so
            // the stored indices and the row being sent still match.
            e.Row.Visible = false;
            var i = _ColsIndex.IndexOf(_NAME_FIELD_SYSTEM_DELETED);
            if (i >= 0)
            {
                e.Row.Cells[i].Value = true;
            }
            // Sent at once only when SyncronizeRealTime is on; otherwise the hidden row keeps its
            // flag until UpdateData.
            _UpdateDataOfRow(e.Row.Index, SyncronizeRealTime);
            // Cancel stops DataGridView from removing the row itself.
            e.Cancel = true;
        }

        /// <summary>
        /// The cell value captured by CellBeginEdit, compared when the edit ends.
        /// </summary>
        private object _OldEditValue = null;


        private void TSyncCloudGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            var newval = Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            // Any value that is not the same object as the one captured at CellBeginEdit counts as
            // a change and flags the row as modified.
            if(newval != _OldEditValue)
            {
                _EditRowIndex = e.RowIndex;
                var i = _ColsIndex.IndexOf(_NAME_FIELD_SYSTEM_MODIFICATED);
                if (i >= 0)
                {
                    Rows[e.RowIndex].Cells[i].Value = true;
                }
            }
        }

        private void TSyncCloudGrid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            _OldEditValue = Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            // The row counts as being edited from the start of the edit, so RowLeave checks it
            // even if nothing changed; it is only sent if a flag is set.
            _EditRowIndex = e.RowIndex;
        }

        /// <summary>
        /// -1 means no row. The add and edit handlers set these, and RowLeave reads and resets
        /// them.
        /// </summary>
        private int _NewRowIndex = -1;
        private int _EditRowIndex = -1;

        private void TSyncCloudGrid_RowLeave(object sender, DataGridViewCellEventArgs e)
        {
            
            // A pending new row comes first; an edited row pending at the same moment is not sent
            // by this call.
            if (_NewRowIndex != -1)
            {
                if(this._CanLeaveRow(_NewRowIndex))
                {
                    _UpdateDataOfRow(_NewRowIndex, SyncronizeRealTime);
                }
                else
                {
                    _SetRowToEdit(_NewRowIndex);
                }
                
            }
            else if (_EditRowIndex != -1)
            {
                if (_CanLeaveRow(_EditRowIndex))
                {
                    _UpdateDataOfRow(_EditRowIndex, SyncronizeRealTime);
                }
                else
                {
                    _SetRowToEdit(_EditRowIndex);
                }
            }


            // Both are cleared whether or not the row passed the check.
            _NewRowIndex = -1;
            _EditRowIndex = -1;
        }

        /// <summary>
        /// A row passes only if every required cell is non-null and not empty text; for example, a
        /// required column holding "" fails.
        /// </summary>
        private bool _CanLeaveRow(int rowindex)
        {
            var check_passed = true;

            foreach (DataGridViewCell cell in Rows[rowindex].Cells)
            {
                // Hidden columns can't fail here, because _CreateHeader clears NotNullField on
                // every hidden field.
                if ((Columns[cell.ColumnIndex].Tag as TSyncCloudField).NotNullField)
                {
                    if (cell.Value == null || string.IsNullOrEmpty(cell.Value.ToString()))
                    {
                        check_passed = false;
                    }
                }
            }

            return check_passed;
        }

        private void _SetRowToEdit(int rowindex)
        {
            MessageBox.Show("La fila no se puede abandonar porque hay campos que hay que rellenar obligatoriamente");
            // Focus goes back to the first visible cell of the row that failed the check, once the
            // row change under way has ended: the current cell can't change inside RowLeave.
            this.BeginInvoke((MethodInvoker)delegate
            {
                // First throws if the row has no visible cell.
                this.CurrentCell = this.Rows[rowindex].Cells.Cast<DataGridViewCell>().First(c => c.Visible);
            });
        }

        private void _CreateHeader(Dictionary<string, string> row)
        {

            foreach (var kp in this.DorraTroOptions.Campos)
            {

                if(kp.Hidden) // si es exclusivamente oculto, no puede ser obligatorio
                {
                    kp.NotNullField = false;
                }

                // Declared custom fields become columns whatever the record holds, and other
                // declared fields only when the record has their name. Declared fields keep their
                // own type and NotNullField, since the server definitions below apply only to
                // undeclared keys.
                if (kp.IsCustomField)
                {
                    _ColsIndex.Add(kp.NombreCampo);
                    _CamposDefinitivos.Add(kp.NombreCampo, kp);
                }
                else
                {
                    // Two declared fields with the same name make Add throw, which _LoadData
                    // reports as a loading error.
                    if (row.ContainsKey(kp.NombreCampo))
                    {
                        _ColsIndex.Add(kp.NombreCampo);
                        _CamposDefinitivos.Add(kp.NombreCampo, kp);
                    }
                }
            }

            var dic_fields = this.DorraTroOptions.GetFieldDefinitions();

            foreach (var kvp in row)
            {
                // Each undeclared record key gets a generated text field titled with its own name,
                // which the server definition then adjusts when one exists.
                if (!_CamposDefinitivos.ContainsKey(kvp.Key))
                {
                    _ColsIndex.Add(kvp.Key);
                    TSyncCloudField cpo = new TSyncCloudField();
                    cpo.NombreCampo = kvp.Key;
                    cpo.TituloCampo = kvp.Key;
                    cpo.IsCustomField = false;
                    cpo.TipoCampo = TSyncCloudField.SyncCloudFieldType.nvarchar;
                    // Hidden when the name is in the default hidden list, or for every undeclared
                    // field when OnlyShowFieldsDeclared is set.
                    if (_DefaultHiddenHeaders.Contains(kvp.Key))
                        cpo.Hidden = true;
                    else
                        cpo.Hidden = this.DorraTroOptions.OnlyShowFieldsDeclared;

                    // Applies the rule that a hidden field is never required.
                    cpo.NotNullField = (!cpo.Hidden) && (cpo.NotNullField);


                    if (dic_fields.ContainsKey(kvp.Key))
                    {
                        // A primary key that the server generates is hidden and optional; any
                        // other key is shown and required, even if the rules above hid it.
                        if (dic_fields[kvp.Key].PK)
                        {

                            if (dic_fields[kvp.Key].AutoGenPK)
                            {
                                cpo.Hidden = true;
                                cpo.NotNullField = false;
                            }
                            else
                            {
                                cpo.NotNullField = true;
                                cpo.Hidden = false;
                            }
                        }
                        else
                        {
                            // A hidden column can't be filled in by the user, so it is never required.
                            cpo.NotNullField = (!cpo.Hidden) && dic_fields[kvp.Key].NotNull;
                        }

                        // The type text is lower-cased and trimmed before mapping. A tinyint with
                        // Length 1 becomes a check box, a tinyint of any other length becomes a
                        // number, and unknown types stay text.
                        switch (dic_fields[kvp.Key].Type.ToLower().Trim())
                        {
                            case "bigint":
                                cpo.TipoCampo = TSyncCloudField.SyncCloudFieldType.bigint;
                                break;
                            case "datetime":
                                cpo.TipoCampo = TSyncCloudField.SyncCloudFieldType.DateTime;
                                break;
                            case "tinyint":
                                if (dic_fields[kvp.Key].Length == 1)
                                {
                                    cpo.TipoCampo = TSyncCloudField.SyncCloudFieldType.bit;
                                }
                                else
                                {
                                    cpo.TipoCampo = TSyncCloudField.SyncCloudFieldType.bigint;
                                }
                                break;
                            default:
                                cpo.TipoCampo = TSyncCloudField.SyncCloudFieldType.nvarchar;
                                break;

                        }
                    }

                    _CamposDefinitivos.Add(kvp.Key, cpo);
                }

            }

            // The flag fields come last, so they take the final column positions.
            foreach (var kvp in _CSGridSystemFields)
            {
                _ColsIndex.Add(kvp.NombreCampo);
                kvp.NotNullField = (!kvp.Hidden) && (kvp.NotNullField);
                _CamposDefinitivos.Add(kvp.NombreCampo, kvp);
            }


            // ToList copies the names, because _AddCol removes the name of a failed column from
            // _ColsIndex, which would otherwise break this enumeration.
            foreach (var cno in _ColsIndex.ToList())
            {
                _AddCol(_CamposDefinitivos[cno]);
            }
        }


        private void _AddCol(TSyncCloudField campo)
        {
            // A column that fails to build is skipped and taken out of _ColsIndex, so later columns
            // keep their positions.
            try
            {
                // A plain text column, the fallback for nvarchar and for any type not listed
                // below.
                DataGridViewColumn cNueva = new DataGridViewColumn(new DataGridViewTextBoxCell());// //create a instance DataGridViewColumn
                switch (campo.TipoCampo)
                {
                    case TSyncCloudField.SyncCloudFieldType.bit:
                        // A check box column holding bool, which _AddRow fills with true or false.
                        cNueva = new DataGridViewCheckBoxColumn(false);
                        cNueva.ValueType = typeof(bool);
                        break;
                    case TSyncCloudField.SyncCloudFieldType.ButtonCell:
                        cNueva = new DataGridViewButtonColumn();
                        break;
                    case TSyncCloudField.SyncCloudFieldType.DateTime:
                        // DateTime columns display only the date; the nullable value type allows
                        // empty cells.
                        cNueva = new DataGridViewTextBoxColumn();
                        (cNueva as DataGridViewTextBoxColumn).DefaultCellStyle.Format = "dd/MM/yyyy";
                        cNueva.ValueType = typeof(DateTime?);
                        break;
                    case TSyncCloudField.SyncCloudFieldType.bigint:
                        cNueva = new DataGridViewTextBoxColumn();
                        // bigint fields use double? as their value type.
                        cNueva.ValueType = typeof(double?);
                        break;
                    case TSyncCloudField.SyncCloudFieldType.Combo:
                        cNueva = new DataGridViewComboBoxColumn();
                        // Combo items are fetched from the server for each column on every load;
                        // each item shows its Texto.
                        var lst_valores_opciones = this.DorraTroOptions.WSClient.GetComboValuesOfField(campo);

                        (cNueva as DataGridViewComboBoxColumn).DataPropertyName = "Valor";
                        (cNueva as DataGridViewComboBoxColumn).DisplayMember = "Texto";
                        foreach (var itm in lst_valores_opciones)
                        {
                            (cNueva as DataGridViewComboBoxColumn).Items.Add(itm);
                        }
                        break;
                    default:
                        break;
                }

                cNueva.Name = campo.NombreCampo;
                cNueva.HeaderText = campo.TituloCampo;

                // Required columns are marked in the header; for example, a field titled "Nombre"
                // shows "Nombre(*)".
                if (campo.NotNullField)
                {
                    cNueva.HeaderText = cNueva.HeaderText + "(*)";
                }
                if (campo.Hidden)
                {
                    cNueva.Visible = false;
                }

                // Every handler and _GetDataOfRow read the field back from Tag.
                cNueva.Tag = campo;
                this.Columns.Add(cNueva);
            }
            catch
            {
                _ColsIndex.Remove(campo.NombreCampo);
            }
        }

        /// <summary>
        /// Builds one value per _ColsIndex name, then copies them into a row created for the
        /// current columns, so position i holds the value of column i.
        /// </summary>
        private void _AddRow(Dictionary<string, object> row, bool is_new)
        {
            List<object> valores = new List<object>();


            foreach (var cabecera in _ColsIndex)
            {
                object valor = null;
                string tval = "";
                try
                {
                    // Plain fields take the record's value by name; a missing or null value
                    // becomes empty text.
                    if (!_CamposDefinitivos[cabecera].IsCustomField)
                    {

                        if (row.ContainsKey(cabecera))
                        {
                            tval = row[cabecera] == null ? "" : row[cabecera].ToString();

                        }
                        else
                        {
                            tval = "";
                        }
                    }
                    else
                    {
                        // Custom fields fill their expression from the record. For example,
                        // "$F(Codigo)F$ - $F(Zona)F$" with Codigo "7" and Zona "Norte" gives "7 -
                        // Norte".
                        var cexp = _CamposDefinitivos[cabecera].CustomExpressionValue;

                        foreach (var framekvp in row)
                        {
                            string scpo = "$F(" + framekvp.Key + ")F$";
                            cexp = cexp.Replace(scpo, framekvp.Value == null ? "" : framekvp.Value.ToString());
                        }

                        tval = cexp;
                    }

                    // Bit values: "0" gives false, "1" gives true, "True" or "false" are parsed,
                    // and anything else, including "", gives false.
                    if (_CamposDefinitivos[cabecera].TipoCampo == TSyncCloudField.SyncCloudFieldType.bit)
                    {
                        if ("0".CompareTo(tval) == 0)
                        {
                            valor = false;
                        }
                        else if ("1".CompareTo(tval) == 0)
                        {
                            valor = true;
                        }
                        else
                        {
                            try
                            {
                                valor = Convert.ToBoolean(tval);
                            }
                            catch
                            {
                                valor = false;
                            }

                        }

                    }
                    else
                    {
                        valor = tval;
                    }
                }
                catch (Exception)
                {

                }


                // If building the value failed it stays null, and it is still added, so valores
                // stays aligned with _ColsIndex.
                valores.Add(valor);
            }

            var nRow = new DataGridViewRow();
            // CreateCells makes one cell for each current column, in the same order as _ColsIndex.
            nRow.CreateCells(this);
            var i = 0;
            foreach (var cabecera in _ColsIndex)
            {
                object val = null;
                if (_ColsIndex.Count > i)
                {
                    val = valores[i];
                    // For combo columns the plain value is replaced by the item whose Valor
                    // compares equal, so the cell shows its Texto; with no match the plain value
                    // stays.
                    if (_CamposDefinitivos[cabecera].TipoCampo == TSyncCloudField.SyncCloudFieldType.Combo)
                    {
                        foreach (var itm in (Columns[cabecera] as DataGridViewComboBoxColumn).Items)
                        {
                            if (itm is OptionValues)
                            {
                                if ((itm as OptionValues).Valor.CompareTo(val) == 0)
                                {
                                    val = itm;
                                    break;
                                }
                            }
                        }
                    }
                }

                nRow.Cells[i].Value = val;
                i++;
            }
            var indexofnewrow = Rows.Add(nRow);

            // New rows get the new flag and _NewRowIndex through the same handler as a row the
            // user typed.
            if (is_new)
            {
                TSyncCloudGrid_UserAddedRow(this, new DataGridViewRowEventArgs(Rows[indexofnewrow]));
            }
        }

        /// <summary>
        /// Sends a flagged row through the grid's client: a deleted row is deleted (a new one that
        /// never reached the server is only dropped), a new row inserted and a modified row
        /// updated. The flags are cleared once the server has saved it.
        /// </summary>
        private void _UpdateDataOfRow(int rowindex, bool must_update)
        {
            // With must_update false nothing is sent, and the flags stay for UpdateData.
            if(must_update)
            {
                var fila = _GetDataOfRow(rowindex);
                var datos = new List<Dictionary<string, string>>() { new Dictionary<string, string>() };
                foreach (DataGridViewColumn col in Columns)
                {
                    // The flag columns and the other custom columns are not fields of the table.
                    var cpo = col.Tag as TSyncCloudField;
                    if (!cpo.IsCustomField)
                    {
                        // Values are already strings from _GetDataOfRow; the invariant culture
                        // keeps the user's locale out of the conversion.
                        datos[0].Add(cpo.NombreCampo, Convert.ToString(fila[cpo.NombreCampo], System.Globalization.CultureInfo.InvariantCulture));
                    }
                }

                // Starts as true, so a row with no flag, or a new row that is only dropped, still
                // has its flags cleared.
                bool enviado = true;
                // The checks run in this order, so delete wins over new and new over modified. For
                // example, a new row deleted before it was saved has both flags and is only
                // hidden.
                if (_RowFlag(fila, _NAME_FIELD_SYSTEM_DELETED))
                {
                    if (!_RowFlag(fila, _NAME_FIELD_SYSTEM_NEW_ROW))
                    {
                        enviado = DorraTroOptionsClass._CheckSaveResult(this, this.DorraTroOptions.WSClient.DeleteData(this.DorraTroOptions.TableName, datos), OnCSDeleteDataError);
                    }
                }
                else if (_RowFlag(fila, _NAME_FIELD_SYSTEM_NEW_ROW))
                {
                    var res = this.DorraTroOptions.WSClient.InsertData(this.DorraTroOptions.TableName, datos);
                    enviado = DorraTroOptionsClass._CheckSaveResult(this, res, OnCSInsertDataError);
                    // The key the server gave the new record goes into its column, so later edits
                    // find it.
                    var pk = this.DorraTroOptions.GetFieldDefinitions().Where(f => f.Value.PK).Select(f => f.Key).FirstOrDefault();
                    if (enviado && pk != null && Columns.Contains(pk))
                    {
                        // datos holds a single record, so the key is read from the first result.
                        Rows[rowindex].Cells[pk].Value = res.Valores[0].ID_Value;
                    }
                }
                else if (_RowFlag(fila, _NAME_FIELD_SYSTEM_MODIFICATED))
                {
                    enviado = _SendToUpdateData(datos);
                }

                // After a failure the flags stay, so UpdateData can send the row again; the
                // matching error event is handed to _CheckSaveResult.
                if (enviado)
                {
                    foreach (var f in _CSGridSystemFields)
                    {
                        // Cells are addressed by column name, which _AddCol set to the field name.
                        Rows[rowindex].Cells[f.NombreCampo].Value = false;
                    }
                }
            }
        }

        private static bool _RowFlag(Dictionary<string, object> fila, string flag)
        {
            // Set flags read as "1" because _GetDataOfRow turns bit cells into "1" or "0"; a
            // missing key counts as not set.
            return fila.ContainsKey(flag) && "1".Equals(fila[flag]);
        }

        private void _UpdateAllData()
        {
            // Hidden, deleted rows are included and the placeholder row is skipped; rows with no
            // flag send nothing.
            for (int i = 0; i < Rows.Count; i++)
            {
                if (!Rows[i].IsNewRow)
                {
                    _UpdateDataOfRow(i, true);
                }
            }
        }

        private bool _SendToUpdateData(List<Dictionary<string, string>> datos)
        {

            // Updates go through DorraTroOptions.SendToUpdateData rather than straight to
            // WSClient.
            var res = this.DorraTroOptions.SendToUpdateData(datos);
            return DorraTroOptionsClass._CheckSaveResult(this, res, OnCSUpdateDataError);
        }

        #endregion

        #region ISerializable
        /// <summary>
        /// IsLoadingData is written too, although the constructor does not read it back, along with
        /// the hiding DataSource and DataMember.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            // The public properties that the grid declares are written by name; those of
            // DataGridView are the control's own state and are left out.
            foreach (PropertyInfo p in typeof(TSyncCloudGrid).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                info.AddValue(p.Name, p.GetValue(this, null));
            }
        }
        #endregion

    }
}
