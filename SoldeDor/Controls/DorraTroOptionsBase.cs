using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using ZensaLor.Classes;
using ZensaLor.Options;
using ZensaLor.Controls;

namespace SoldeDor.Controls
{
    /// <summary>
    /// Options base that builds a data-entry dialog from table fields and wraps record reads and
    /// updates through a TSyncCloud client.
    /// </summary>
    public class DorraTroOptionsBase : ZensaLor.Controls.BasicClassesCSOptionsBase
    {

        /// <summary>
        /// Main constructor
        /// </summary>
        public DorraTroOptionsBase() : base()
        {
        }

        /// <summary>
        /// Protected constructor used to deserialize object
        /// </summary>
        /// <param name="info">info object</param>
        /// <param name="context">context object</param>
        protected DorraTroOptionsBase(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : this()
        {
            // info not null?
            if (info == null)
            {
                throw new System.ArgumentNullException("info");
            }
            // get all properties
            foreach (PropertyInfo prop_actual in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                //set each property
                prop_actual.SetValue(this, info.GetValue(prop_actual.Name, prop_actual.PropertyType));
            }
        }

        /// <summary>
        /// Show form for enter values for InsertData / UpdateData
        /// </summary>
        /// <param name="WSClient">Web Services client interface (must be initialized and logged in)</param>
        /// <param name="tablename">Table name</param>
        /// <returns>Response object</returns>
        public virtual ShowDataFormResponse ShowDataForm(TSyncCloud WSClient, string tablename)
        {
            return this.ShowDataForm(WSClient, tablename, new System.Collections.Generic.Dictionary<string, object>());
        }

        /// <summary>
        /// Show form for enter values for InsertData / UpdateData
        /// </summary>
        /// <param name="WSClient">Web Services client interface (must be initialized and logged in)</param>
        /// <param name="tablename">Table name</param>
        /// <param name="current_values">Current values</param>
        /// <returns></returns>
        public virtual ShowDataFormResponse ShowDataForm(TSyncCloud WSClient, string tablename, System.Collections.Generic.Dictionary<string, object> current_values)
        {
            return this.ShowDataForm(WSClient, tablename, current_values, new ShowDataFormOptions());
        }

        /// <summary>
        /// Show form for enter values for InsertData / UpdateData
        /// </summary>
        /// <param name="WSClient">Web Services client interface (must be initialized and logged in)</param>
        /// <param name="tablename">Table name</param>
        /// <param name="current_values">Current values</param>
        /// <param name="opciones">Options for Show Data Form</param>
        /// <returns></returns>
        public virtual ShowDataFormResponse ShowDataForm(TSyncCloud WSClient, string tablename, System.Collections.Generic.Dictionary<string, object> current_values, ShowDataFormOptions opciones)
        {
            return this._ShowDataForm(WSClient, tablename, current_values, opciones);
        }

        /// <summary>
        /// return table rows from server
        /// </summary>
        /// <param name="WSClient">Web Services client interface (must be initialized and logged in)</param>
        /// <param name="TableName">Table name</param>
        /// <returns></returns>
        public ZensaLor.Classes.GetRecords_Result GetData(TSyncCloud WSClient, string TableName)
        {
            return this.GetData(WSClient, TableName, this.OpcionesGetRecords);
        }

        /// <summary>
        /// return table rows from server
        /// </summary>
        /// <param name="WSClient">Web Services client interface (must be initialized and logged in)</param>
        /// <param name="TableName">Table name</param>
        /// <param name="opts">Options for get data</param>
        /// <returns></returns>
        public ZensaLor.Classes.GetRecords_Result GetData(TSyncCloud WSClient, string TableName, GetRecordsOptions opts)
        {
            return this.GetData(WSClient, TableName, opts, this.LastSyncronizationDatetime);
        }

        /// <summary>
        /// return table rows from server
        /// </summary>
        /// <param name="WSClient">Web Services client interface (must be initialized and logged in)</param>
        /// <param name="TableName">Table name</param>
        /// <param name="opts">Options for get data</param>
        /// <param name="LSD">Date of server syncronization</param>
        /// <returns></returns>
        public ZensaLor.Classes.GetRecords_Result GetData(TSyncCloud WSClient, string TableName, GetRecordsOptions opts, string LSD)
        {
            return this._GetData(WSClient, TableName, opts, LSD);
        }

        /// <summary>
        /// Get control's fields and server's fields
        /// </summary>
        /// <param name="WSClient">Web Services client interface (must be initialized and logged in)</param>
        /// <param name="tablename">Table name</param>
        /// <param name="exclude_fields">Fields to exclude</param>
        /// <returns></returns>
        public System.Collections.Generic.Dictionary<string, TSyncCloudField> GetAllFields(TSyncCloud WSClient, string tablename, System.Collections.Generic.List<string> exclude_fields)
        {
            System.Collections.Generic.Dictionary<string, TSyncCloudField> retorno = new Dictionary<string, TSyncCloudField>();
            foreach (TSyncCloudField campo_actual in this.Campos)
            {
                if (!retorno.ContainsKey(campo_actual.NombreCampo))
                {
                    retorno.Add(campo_actual.NombreCampo, campo_actual);
                }
            }
            if (!this.OnlyShowFieldsDeclared)
            {
                foreach (System.Collections.Generic.KeyValuePair<string, ZensaLor.Classes.GetAppTables_FieldClass> campo_actual in this.GetFieldDefinitions(WSClient, tablename))
                {
                    if (!retorno.ContainsKey(campo_actual.Key))
                    {
                        TSyncCloudField campo_nuevo = new TSyncCloudField();
                        campo_nuevo.NombreCampo = campo_actual.Key;
                        campo_nuevo.TituloCampo = campo_actual.Key;
                        campo_nuevo.IsCustomField = false;
                        // Inside this branch OnlyShowFieldsDeclared is false, so the field starts
                        // visible.
                        campo_nuevo.Hidden = this.OnlyShowFieldsDeclared;
                        campo_nuevo.TipoCampo = TSyncCloudField.SyncCloudFieldType.string_with_mask;
                        campo_nuevo.NotNullField = campo_nuevo.Hidden ? false : campo_actual.Value.NotNull;
                        if (campo_actual.Value.PK)
                        {
                            if (campo_actual.Value.AutoGenPK)
                            {
                                campo_nuevo.Hidden = true;
                                campo_nuevo.NotNullField = false;
                            }
                            else
                            {
                                campo_nuevo.Hidden = false;
                                campo_nuevo.NotNullField = true;
                            }
                        }
                        // CamposNoVisibles overrides the primary-key rule and hides the field.
                        if (this.CamposNoVisibles.Contains(campo_actual.Key))
                        {
                            campo_nuevo.Hidden = true;
                        }
                        // The server type name is matched after lowercasing and trimming. For
                        // example, " BIGINT" maps to numeric.
                        switch (campo_actual.Value.Type.ToLower().Trim())
                        {
                            case "bigint":
                            case "decimal":
                                campo_nuevo.TipoCampo = TSyncCloudField.SyncCloudFieldType.numeric_any;
                                break;
                            case "datetime":
                                campo_nuevo.TipoCampo = TSyncCloudField.SyncCloudFieldType.date;
                                break;
                            case "tinyint":
                                // tinyint with length 1 is treated as a boolean flag. Any other
                                // length is numeric.
                                if (campo_actual.Value.Length == 1)
                                {
                                    campo_nuevo.TipoCampo = TSyncCloudField.SyncCloudFieldType.checkbox;
                                }
                                else
                                {
                                    campo_nuevo.TipoCampo = TSyncCloudField.SyncCloudFieldType.numeric_any;
                                }
                                break;
                            default:
                                campo_nuevo.TipoCampo = TSyncCloudField.SyncCloudFieldType.string_with_mask;
                                break;
                        }
                        retorno.Add(campo_actual.Key, campo_nuevo);
                    }
                }
            }
            // Names in exclude_fields that are not in the map are ignored.
            foreach (string clave_actual in exclude_fields)
            {
            if (retorno.ContainsKey(clave_actual))
                {
                    retorno.Remove(clave_actual);
                }
            }
            return retorno;
        }

        /// <summary>
        /// Return fields of indicated table. Fields are loaded from server definition by default.
        /// </summary>
        /// <param name="WSClient">Web Services client interface (must be initialized and logged in)</param>
        /// <param name="tablename">Table name</param>
        /// <returns></returns>
        public virtual System.Collections.Generic.Dictionary<string, ZensaLor.Classes.GetAppTables_FieldClass> GetFieldDefinitions(TSyncCloud WSClient, string tablename)
        {
            if (!this.FieldDefsLoaded)
            {
                this.CamposDefinidosEnTabla = this._GetFieldDefinitions(WSClient, tablename);
            }
            return this.CamposDefinidosEnTabla;
        }

        /// <summary>
        /// Send update records
        /// </summary>
        /// <param name="WSClient">Web Services client interface (must be initialized and logged in)</param>
        /// <param name="tablename">Table name</param>
        /// <param name="datos">Data to send for update records</param>
        /// <returns></returns>
        public virtual SaveRecords_Result SendToUpdateData(TSyncCloud WSClient, string tablename, System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> datos)
        {
            ZensaLor.Classes.SaveRecords_Result retorno = new ZensaLor.Classes.SaveRecords_Result();
            try
            {
                retorno = WSClient.UpdateData(tablename, datos);
            }
            catch
            {
            }
            return retorno;
        }

        /// <summary>
        /// Show form for enter values for InsertData / UpdateData
        /// </summary>
        /// <param name="WSClient">Web Services client interface (must be initialized and logged in)</param>
        /// <param name="tablename">Table name</param>
        /// <param name="current_values">Current values</param>
        /// <param name="opciones">Options for Show Data Form</param>
        /// <returns></returns>
        private ShowDataFormResponse _ShowDataForm(TSyncCloud WSClient, string tablename, System.Collections.Generic.Dictionary<string, object> current_values, ShowDataFormOptions opciones)
        {
            ShowDataFormResponse retorno = new ShowDataFormResponse();
            retorno.Row = current_values;
            retorno.IsOK = false;
            Dictionary<string, ZensaLor.Controls.TSyncCloudField> AllFields = this.GetAllFields(WSClient, tablename, new List<string>());
            List<string> visible_fields = new List<string>();
            foreach (KeyValuePair<string, ZensaLor.Controls.TSyncCloudField> field_actual in AllFields)
            {
                // Hidden fields, custom fields and fields hidden by the options are left out of
                // the dialog and of the returned row.
                if ((!field_actual.Value.Hidden) && (!field_actual.Value.IsCustomField) && (!opciones.ContainHiddenField(field_actual.Key)))
                {
                    visible_fields.Add(field_actual.Key);
                }
            }
            Form frm = new Form();
            frm.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            frm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            frm.MinimizeBox = false;
            frm.Width = 400;
            frm.Height = 400;
            frm.ShowIcon = false;
            frm.ShowInTaskbar = true;
            frm.Text = "Editar registro";
            frm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;

            TableLayoutPanel pnl = new TableLayoutPanel();
            pnl.ColumnCount = 2;
            pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            pnl.RowCount = visible_fields.Count + 1;
            pnl.Dock = DockStyle.Fill;
            pnl.AutoScroll = true;
            int rowcount = 0;
            foreach (string ctrl_field in visible_fields)
            {
                pnl.RowStyles.Add(new RowStyle());
                Label lbl = new Label();
                lbl.AutoSize = false;
                lbl.Dock = DockStyle.Fill;
                lbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
                lbl.Text = AllFields[ctrl_field].TituloCampo;
                // The asterisk follows the same required rule that the Aceptar handler enforces.
                if ((AllFields[ctrl_field].NotNullField) || opciones.NotNullFields.Contains(ctrl_field))
                {
                    lbl.Text += " *";
                }
                lbl.Name = "lbl_" + AllFields[ctrl_field].NombreCampo;
                pnl.Controls.Add(lbl, 0, rowcount);

                Control ctrl = new Control();
                // A missing key or null value becomes an empty string, which each parser below
                // turns into its own default.
                string value_default = ((current_values.ContainsKey(ctrl_field)) && (current_values[ctrl_field] != null) ? current_values[ctrl_field].ToString() : "");
                switch (AllFields[ctrl_field].TipoCampo)
                {
                    case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.checkbox:
                        ctrl = new CheckBox();
                        ((System.Windows.Forms.CheckBox)ctrl).Text = "";
                        bool boolval = false;
                        try
                        {
                            // Convert.ToBoolean accepts "True" or "False" but throws on "" and
                            // "1". The fallback maps only "1" to true.
                            boolval = Convert.ToBoolean(value_default);
                        }
                        catch
                        {
                            if (value_default.CompareTo("1") == 0)
                            {
                                boolval = true;
                            }
                            else
                            {
                                boolval = false;
                            }
                        }
                        ((System.Windows.Forms.CheckBox)ctrl).Checked = boolval;
                        break;
                    case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.date:
                        //Esto acepta un valor del tipo DateTime
                        ctrl = new DateTimePicker();
                        // An empty or unparsable value leaves the picker at the current time, so a
                        // required date field is never empty.
                        DateTime dateval = DateTime.Now;
                        try
                        {
                            dateval = Convert.ToDateTime(value_default);
                        }
                        catch
                        {
                        }
                        ((System.Windows.Forms.DateTimePicker)ctrl).Value = dateval;
                        break;
                    case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.numeric_any:
                        ctrl = new NumericUpDown();
                        decimal numval = 0;
                        try
                        {
                            // The service writes numbers with a dot, whatever the culture; a
                            // number written by an earlier edit is taken as it is. Failures leave 0.
                            numval = Convert.ToDecimal(current_values.ContainsKey(ctrl_field) ? current_values[ctrl_field] : null, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                        }
                        ((System.Windows.Forms.NumericUpDown)ctrl).Minimum = decimal.MinValue;
                        ((System.Windows.Forms.NumericUpDown)ctrl).Maximum = decimal.MaxValue;
                        ((System.Windows.Forms.NumericUpDown)ctrl).Value = numval;
                        break;
                    case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.combo:
                        // The option whose value is the field's current value starts selected; the
                        // value is a grid cell's option or the stored value itself. Without one, a
                        // required combo fails until the user picks one.
                        List<ZensaLor.Controls.OptionValues> comboitems = WSClient.GetComboValuesOfField(AllFields[ctrl_field]);
                        ctrl = new ComboBox();
                        foreach (ZensaLor.Controls.OptionValues item in comboitems)
                        {
                            ((System.Windows.Forms.ComboBox)ctrl).Items.Add(item);
                        }
                        string combo_value = current_values.ContainsKey(ctrl_field) && current_values[ctrl_field] is OptionValues ? ((OptionValues)current_values[ctrl_field]).Valor : value_default;
                        ((System.Windows.Forms.ComboBox)ctrl).SelectedItem = comboitems.Find(item => item.Equals(combo_value));
                        break;
                    case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.email:
                    case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.html:
                        // Email and html fields keep a plain Control with no editor. As required
                        // fields they always fail validation, because no value is read for them.
                        break;
                    case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.string_with_mask:
                    default:
                        ctrl = new TextBox();
                        ((System.Windows.Forms.TextBox)ctrl).Text = value_default;
                        break;
                }
                ctrl.Name = "ctrl_" + ctrl_field;
                // The Tag carries the field name. Both the validation pass and the result pass
                // rely on it to map a control back to its field.
                ctrl.Tag = ctrl_field;
                ctrl.Dock = DockStyle.Fill;
                if (opciones.NoEditableFields.Contains(ctrl_field))
                {
                    ctrl.Enabled = false;
                }
                pnl.Controls.Add(ctrl, 1, rowcount);
                rowcount++;
            }

            SplitContainer split_col = new SplitContainer();
            split_col.Orientation = Orientation.Horizontal;
            split_col.SplitterWidth = 1;
            split_col.Panel2MinSize = 30;
            // Panel2 is fixed at 30 pixels or more, and the splitter is pushed down so the fields
            // panel takes the rest.
            split_col.SplitterDistance = frm.Height;
            split_col.Dock = DockStyle.Fill;
            split_col.FixedPanel = FixedPanel.Panel2;
            split_col.IsSplitterFixed = true;
            pnl.RowStyles.Add(new RowStyle());
            Button btn_aceptar = new Button();
            btn_aceptar.Dock = DockStyle.Fill;
            btn_aceptar.Text = "Aceptar";
            btn_aceptar.Click += delegate (object sender, EventArgs e)
            {
                bool all_required_ok = true;
                foreach (Control ctrl_actual in pnl.Controls)
                {
                    // Only column 1 holds editors. Column 0 holds labels.
                    if (pnl.GetColumn(ctrl_actual) == 1)
                    {
                        string fieldname = ctrl_actual.Tag.ToString();
                        if ((AllFields[fieldname].NotNullField) || opciones.NotNullFields.Contains(fieldname))
                        {
                            object ctrl_value = null;
                            switch (AllFields[fieldname].TipoCampo)
                            {
                                case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.checkbox:
                                    ctrl_value = ((CheckBox)ctrl_actual).Checked;
                                    break;
                                case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.date:
                                    ctrl_value = ((DateTimePicker)ctrl_actual).Value;
                                    break;
                                case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.numeric_any:
                                    ctrl_value = ((NumericUpDown)ctrl_actual).Value;
                                    break;
                                case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.combo:
                                    ctrl_value = ((ComboBox)ctrl_actual).SelectedItem != null ? ((OptionValues)(((ComboBox)ctrl_actual).SelectedItem)).Valor : null;
                                    break;
                                case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.email:
                                case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.html:
                                    break;
                                case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.string_with_mask:
                                default:
                                    ctrl_value = ((TextBox)ctrl_actual).Text;
                                    break;
                            }
                            // For combos only null counts as empty. For other types the text of
                            // the value must be non-empty, and checkbox, date and numeric values
                            // always have text.
                            if ((ctrl_value == null) || ((AllFields[fieldname].TipoCampo != ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.combo) && (string.IsNullOrEmpty(ctrl_value.ToString()))))
                            {
                                all_required_ok = false;
                            }
                        }
                    }
                }
                if (all_required_ok)
                {
                    frm.DialogResult = System.Windows.Forms.DialogResult.OK;
                    frm.Close();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Debe rellenar correctamente todos los campos", "Atención", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
            };

            TableLayoutPanel pnl_botones = new TableLayoutPanel();
            pnl_botones.ColumnCount = 2;
            pnl_botones.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            pnl_botones.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            pnl_botones.RowCount = 1;
            pnl_botones.Controls.Add(btn_aceptar, 0, pnl.RowCount);
            Button btn_cancelar = new Button();
            btn_cancelar.Dock = DockStyle.Fill;
            btn_cancelar.Text = "Cancelar";
            btn_cancelar.Click += delegate (object sender, EventArgs e)
            {
                frm.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                frm.Close();
            };
            pnl_botones.Controls.Add(btn_cancelar, 1, pnl.RowCount);

            split_col.Panel1.Controls.Add(pnl);
            pnl_botones.Dock = DockStyle.Fill;
            split_col.Panel2.Controls.Add(pnl_botones);
            frm.Controls.Add(split_col);
            if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                retorno = new ShowDataFormResponse();
                retorno.IsOK = true;
                // Values are read back after ShowDialog returns, which relies on the controls
                // still existing after Close.
                foreach (Control ctrl_actual in pnl.Controls)
                {
                    if (pnl.GetColumn(ctrl_actual) == 1)
                    {
                        object ctrl_value = "";
                        string fieldname = ctrl_actual.Tag.ToString();
                        switch (AllFields[fieldname].TipoCampo)
                        {
                            case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.checkbox:
                                // Checkbox values go back as "1" or "0", the same strings the
                                // loader accepts.
                                ctrl_value = ((CheckBox)ctrl_actual).Checked ? "1" : "0";
                                break;
                            case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.date:
                                ctrl_value = ((DateTimePicker)ctrl_actual).Value;
                                break;
                            case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.numeric_any:
                                ctrl_value = ((NumericUpDown)ctrl_actual).Value;
                                break;
                            case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.combo:
                                // An unselected combo yields null in the returned row.
                                ctrl_value = ((ComboBox)ctrl_actual).SelectedItem != null ? ((OptionValues)(((ComboBox)ctrl_actual).SelectedItem)).Valor : null; ;
                                break;
                            case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.email:
                            case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.html:
                                break;
                            case ZensaLor.Controls.TSyncCloudField.SyncCloudFieldType.string_with_mask:
                            default:
                                ctrl_value = ((TextBox)ctrl_actual).Text;
                                break;
                        }
                        retorno.Row.Add(fieldname, ctrl_value);
                    }
                }
            }
            else
            {
                retorno.IsOK = false;
            }
            return retorno;
        }

        /// <summary>
        /// return table definition (field definitions) from server
        /// </summary>
        /// <param name="WSClient">Web Services client interface (must be initialized and logged in)</param>
        /// <param name="TableName">Table name</param>
        /// <returns></returns>
        private System.Collections.Generic.Dictionary<string, ZensaLor.Classes.GetAppTables_FieldClass> _GetFieldDefinitions(TSyncCloud WSClient, string TableName)
        {
            System.Collections.Generic.Dictionary<string, ZensaLor.Classes.GetAppTables_FieldClass> retorno = new System.Collections.Generic.Dictionary<string, ZensaLor.Classes.GetAppTables_FieldClass>();
            try
            {
                foreach (ZensaLor.Classes.GetAppTables_FieldClass campo_actual in WSClient.GetAppTableDef(TableName).Campos)
                {
                    retorno.Add(campo_actual.Name, campo_actual);
                }
                this.FieldDefsLoaded = true;
            }
            catch
            {
            }
            return retorno;
        }

        /// <summary>
        /// return table rows from server
        /// </summary>
        /// <param name="WSClient">Web Services client interface (must be initialized and logged in)</param>
        /// <param name="TableName">Table name</param>
        /// <param name="opts">Options for get data</param>
        /// <param name="LSD">Date of server syncronization</param>
        /// <returns></returns>
        private ZensaLor.Classes.GetRecords_Result _GetData(TSyncCloud WSClient, string TableName, GetRecordsOptions opts, string LSD)
        {
            ZensaLor.Classes.GetRecords_Result retorno = new ZensaLor.Classes.GetRecords_Result();
            try
            {
                if ((WSClient != null) && (!string.IsNullOrEmpty(TableName)))
                {
                    // Pumps pending UI messages before the server call, which runs on the calling
                    // thread.
                    System.Windows.Forms.Application.DoEvents();
                    // An empty last-sync date is sent as "0".
                    retorno = WSClient.GetData(TableName, (string.IsNullOrEmpty(LSD) ? "0" : LSD), opts);
                    if (retorno.ErrorCode == ConstantesCS.CS_ERR_OK)
                    {
                        // Field definitions are refreshed only after a successful fetch, and
                        // GetFieldDefinitions serves the cached copy once loaded.
                        this.CamposDefinidosEnTabla = GetFieldDefinitions(WSClient, TableName);
                    }
                }
            }
            catch
            {
            }
            return retorno;
        }
    }
}
