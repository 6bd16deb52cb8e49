using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using SoldeDor.Controls;
using Xunit;
using ZensaLor.Classes;
using ZensaLor.Controls;

namespace SyncCloud.Tests
{
	/// <summary>
	/// The grid on a form of its own, on an STA thread that pumps its messages (under xvfb-run in CI).
	/// </summary>
	public class GridTests
	{
		private class GridPrueba : TSyncCloudGrid
		{
			public void Pulsar(int columna, int fila) { OnCellContentClick(new DataGridViewCellEventArgs(columna, fila)); }
			public void DobleClic(int columna, int fila) { OnCellDoubleClick(new DataGridViewCellEventArgs(columna, fila)); }
			public void BorradoDelUsuario(int fila) { OnUserDeletingRow(new DataGridViewRowCancelEventArgs(Rows[fila])); }
			// .NET raises CellDoubleClick for a header (row -1); Mono's OnCellDoubleClick reads the cell first and throws, so the handler is called.
			public void DobleClicEnCabecera(int columna) { typeof(TSyncCloudGrid).GetMethod("TSyncCloudGrid_CellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, new object[] { this, new DataGridViewCellEventArgs(columna, -1) }); }
		}

		private static void EnVentana(Action<Entorno, GridPrueba> prueba, Action<GridPrueba> preparar = null)
		{
			Exception error = null;
			var hilo = new Thread(() =>
			{
				try
				{
					using (var e = new Entorno())
					using (var frm = new Form { Text = "Prueba" })
					{
						e.Cliente.InsertData("Clientes", new List<Dictionary<string, string>>
						{
							new Dictionary<string, string> { { "Nombre", "Eva" }, { "Edad", "30" }, { "Color", "AZ" }, { "Saldo", "3.75" }, { "Activo", "1" } },
							new Dictionary<string, string> { { "Nombre", "Juan" }, { "Edad", "41" }, { "Color", "RO" }, { "Activo", "0" } }
						});
						var grid = new GridPrueba { Dock = DockStyle.Fill };
						grid.DorraTroOptions.WSClient = e.Cliente;
						grid.DorraTroOptions.TableName = "Clientes";
						preparar?.Invoke(grid);
						frm.Controls.Add(grid);
						frm.Show();
						prueba(e, grid);
					}
				}
				catch (Exception ex)
				{
					error = ex;
				}
			});
			hilo.SetApartmentState(ApartmentState.STA);
			hilo.Start();
			hilo.Join();
			if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
		}

		private static bool Esperar(Func<bool> condicion, int ms = 10000)
		{
			var reloj = Stopwatch.StartNew();
			while (!condicion() && reloj.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return condicion();
		}

		private static void Cargar(TSyncCloudGrid grid)
		{
			bool cargado = false;
			EventHandler h = (s, a) => cargado = true;
			grid.OnDataLoaded += h;
			grid.LoadData();
			Assert.True(Esperar(() => cargado));
			grid.OnDataLoaded -= h;
		}

		[Fact]
		public void LoadData_BuildsColumnsFromDefinitionAndRowsFromServer()
		{
			EnVentana((e, grid) =>
			{
				var eventos = new List<string>();
				grid.OnDataLoading += (s, a) => eventos.Add("loading");
				grid.OnDataLoaded += (s, a) => eventos.Add("loaded");
				Cargar(grid);

				Assert.Equal(new[] { "loading", "loaded" }, eventos);
				Assert.Equal(2, grid.Rows.Count);
				Assert.Equal("Eva", grid.Rows[0].Cells["Nombre"].Value);
				Assert.Equal("Nombre(*)", grid.Columns["Nombre"].HeaderText);
				Assert.False(grid.Columns["Id"].Visible);
				Assert.False(grid.Columns["Deleted"].Visible);
				Assert.IsType<DataGridViewCheckBoxColumn>(grid.Columns["Activo"]);
				Assert.Equal(true, grid.Rows[0].Cells["Activo"].Value);
				Assert.False(grid.Columns["CSGRID_SYS_FIELD_New"].Visible);
			});
		}
		/// <summary>
		/// Runs accion on the form titled titulo once it is shown, from a UI timer, so that a modal dialog can be driven.
		/// </summary>
		private static void AlAbrir(string titulo, Action<Form> accion)
		{
			var t = new System.Windows.Forms.Timer { Interval = 50 };
			t.Tick += (s, a) =>
			{
				var f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text == titulo && x.Visible);
				if (f == null) return;
				t.Stop();
				t.Dispose();
				accion(f);
			};
			t.Start();
		}

		private static Control Control(Form f, string nombre)
		{
			return f.Controls.Find(nombre, true).Single();
		}

		private static void Aceptar(Form f)
		{
			AllControls(f).OfType<Button>().First(c => c.Text == "Aceptar").PerformClick();
		}

		private static IEnumerable<Control> AllControls(Control c)
		{
			foreach (Control h in c.Controls)
			{
				yield return h;
				foreach (var n in AllControls(h)) yield return n;
			}
		}

		private static Dictionary<string, string> Servidor(Entorno e, string id)
		{
			return e.Cliente.GetData("Clientes", "0").Valores.First(v => v["Id"] == id);
		}

		[Fact]
		public void LoadData_WithoutRowsTakesTheHeaderFromTheDefinition_ClearGrid_AndLoadingError()
		{
			EnVentana((e, grid) =>
			{
				grid.DorraTroOptions.TableName = "Documentos";
				Cargar(grid);
				Assert.Empty(grid.Rows.Cast<DataGridViewRow>());
				Assert.True(grid.Columns.Contains("Titulo"));

				grid.ClearGrid();
				Assert.Equal(0, grid.Columns.Count);

				var errores = new List<CSGridErrorEventArgs>();
				grid.OnCSLoadingDataError += (s, a) => errores.Add(a);
				grid.DorraTroOptions.TableName = "Nada";
				Cargar(grid);
				Assert.Equal(ConstantesCS.CS_ERR_GET_UNKNOWN, errores.Single().ErrorNumber);

				// A field declared twice can't make its columns.
				grid.DorraTroOptions.TableName = "Colores";
				grid.DorraTroOptions.Campos.Add(new TSyncCloudField { NombreCampo = "Nombre" });
				grid.DorraTroOptions.Campos.Add(new TSyncCloudField { NombreCampo = "Nombre" });
				Cargar(grid);
				Assert.Equal(-1, errores[1].ErrorNumber);
			});
		}

		[Fact]
		public void BinarySerialization_KeepsTheGridSettings()
		{
			EnVentana((e, grid) =>
			{
				grid.DorraTroOptions.OnlyShowFieldsDeclared = true;
				var original = new TSyncCloudGrid { ModoEdicion = TSyncCloudGrid.EditModeEnum.Inline, SyncronizeRealTime = false, DorraTroOptions = grid.DorraTroOptions };

				var copia = (TSyncCloudGrid)OptionsTests.RoundTrip(original);

				Assert.Equal(TSyncCloudGrid.EditModeEnum.Inline, copia.ModoEdicion);
				Assert.False(copia.SyncronizeRealTime);
				Assert.Equal("Clientes", copia.DorraTroOptions.TableName);
				Assert.True(copia.DorraTroOptions.OnlyShowFieldsDeclared);
			});
		}

		[Fact]
		public void AutoReload_LoadsNewerServerRecords()
		{
			EnVentana((e, grid) =>
			{
				Cargar(grid);
				grid.AutoReloadGridDataSeconds = 1;
				e.Cliente.InsertData("Clientes", new Dictionary<string, string> { { "Nombre", "Luz" } });
				Assert.True(Esperar(() => grid.Rows.Count == 3));
				Assert.Equal("Luz", grid.Rows[2].Cells["Nombre"].Value);

				// A disposed grid asks the server no more.
				int consultas = 0;
				grid.DorraTroOptions.OnDataLoading += (s, a) => consultas++;
				grid.Dispose();
				Esperar(() => false, 2500);
				Assert.Equal(0, consultas);
			});
		}

		private static void ColorDeColores(TSyncCloudGrid grid)
		{
			var color = new TSyncCloudField { NombreCampo = "Color", TituloCampo = "Color", TipoCampo = TSyncCloudField.SyncCloudFieldType.Combo };
			color.Opciones.SourceType = TSyncCloudFieldOptions.SourceTypeEnum.FromDorraTroTable;
			color.Opciones.TableName = "Colores";
			color.Opciones.KeyFieldName = "Codigo";
			color.Opciones.TextFieldExpression = "Nombre";
			grid.DorraTroOptions.Campos.Add(color);
		}

		private static string ValorDelCombo(Form f, string campo)
		{
			return ((OptionValues)((ComboBox)Control(f, "ctrl_" + campo)).SelectedItem).Valor;
		}

		[Fact]
		public void FormMode_DoubleClickEditsTheRowAndSendsIt_KeepingCombosAndDecimals()
		{
			EnVentana((e, grid) =>
			{
				Cargar(grid);
				grid.DobleClicEnCabecera(0);
				AlAbrir("Editar registro", f =>
				{
					Assert.Equal("Eva", Control(f, "ctrl_Nombre").Text);
					Assert.Equal("AZ", ValorDelCombo(f, "Color"));
					Assert.Equal(3.75m, ((NumericUpDown)Control(f, "ctrl_Saldo")).Value);
					Control(f, "ctrl_Nombre").Text = "Eva María";
					Aceptar(f);
				});
				grid.DobleClic(0, 0);

				Assert.Equal("Eva María", grid.Rows[0].Cells["Nombre"].Value);
				var eva = Servidor(e, "1");
				Assert.Equal(new[] { "Eva María", "AZ", "3.75" }, new[] { eva["Nombre"], eva["Color"], eva["Saldo"] });
				Assert.Equal(false, grid.Rows[0].Cells["CSGRID_SYS_FIELD_Mod"].Value);

				// A culture with a decimal comma; the cells now hold what the last form wrote.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
				AlAbrir("Editar registro", f =>
				{
					Assert.Equal("AZ", ValorDelCombo(f, "Color"));
					Assert.Equal(3.75m, ((NumericUpDown)Control(f, "ctrl_Saldo")).Value);
					((NumericUpDown)Control(f, "ctrl_Saldo")).Value = 4.5m;
					Aceptar(f);
				});
				grid.DobleClic(0, 0);
				eva = Servidor(e, "1");
				Assert.Equal(new[] { "AZ", "4.5" }, new[] { eva["Color"], eva["Saldo"] });
			}, ColorDeColores);
		}

		[Fact]
		public void ApiEdits_SentAtOnceInRealTime_OrFlaggedUntilUpdateData()
		{
			EnVentana((e, grid) =>
			{
				Cargar(grid);
				grid.EditRow(new Dictionary<string, object> { { "Edad", "31" } }, 0);
				Assert.Equal("31", Servidor(e, "1")["Edad"]);

				grid.DeleteRow(1);
				Assert.False(grid.Rows[1].Visible);
				Assert.Equal("1", Servidor(e, "2")["Deleted"]);

				grid.SyncronizeRealTime = false;
				grid.AddRow(new Dictionary<string, object> { { "Nombre", "Luz" }, { "Edad", "7" } });
				grid.EditRow(new Dictionary<string, object> { { "Edad", "32" } }, 0);
				Assert.Equal(2, e.Cliente.GetData("Clientes", "0").Valores.Count);
				Assert.Equal("31", Servidor(e, "1")["Edad"]);

				grid.UpdateData();
				Assert.Equal("Luz", Servidor(e, "3")["Nombre"]);
				Assert.Equal("3", grid.Rows[2].Cells["Id"].Value);
				Assert.Equal("32", Servidor(e, "1")["Edad"]);
				Assert.Equal(new object[] { false, false, false }, new[] { "New", "Mod", "Del" }.Select(f => grid.Rows[2].Cells["CSGRID_SYS_FIELD_" + f].Value));
			});
		}

		[Fact]
		public void FailedSends_RaiseTheirErrorEvents()
		{
			EnVentana((e, grid) =>
			{
				Cargar(grid);
				var errores = new List<string>();
				grid.OnCSUpdateDataError += (s, a) => errores.Add("update " + a.ErrorNumber);
				grid.OnCSInsertDataError += (s, a) => errores.Add("insert " + a.ErrorNumber);
				grid.OnCSDeleteDataError += (s, a) => errores.Add("delete " + a.ErrorNumber);

				grid.EditRow(new Dictionary<string, object> { { "Nombre", "" } }, 0);
				grid.SyncronizeRealTime = false;
				grid.AddRow(new Dictionary<string, object> { { "Edad", "7" } });
				grid.UpdateData();
				e.Cliente.DeleteData("Clientes", new Dictionary<string, string> { { "Id", "2" } });
				grid.DeleteRow(1);
				grid.UpdateData();

				Assert.Equal(new[] { "update 3", "update 3", "insert 3", "update 3", "delete 32", "insert 3" }, errores);
				Assert.Equal(true, grid.Rows[2].Cells["CSGRID_SYS_FIELD_New"].Value);
			});
		}

		[Fact]
		public void UserEditsAndDeletes_AreSentWhenTheRowIsLeft()
		{
			EnVentana((e, grid) =>
			{
				grid.ModoEdicion = TSyncCloudGrid.EditModeEnum.Inline;
				Cargar(grid);
				grid.CurrentCell = grid.Rows[0].Cells["Edad"];
				grid.BeginEdit(true);
				grid.EditingControl.Text = "33";
				grid.CurrentCell = grid.Rows[1].Cells["Edad"];
				Application.DoEvents();
				Assert.Equal("33", Servidor(e, "1")["Edad"]);

				grid.BorradoDelUsuario(1);
				Assert.False(grid.Rows[1].Visible);
				Assert.Equal("1", Servidor(e, "2")["Deleted"]);
			});
		}

		[Fact]
		public void LeavingARowWithARequiredFieldEmpty_WarnsOnceAndStaysOnIt()
		{
			EnVentana((e, grid) =>
			{
				grid.ModoEdicion = TSyncCloudGrid.EditModeEnum.Inline;
				Cargar(grid);
				int avisos = 0;
				var t = new System.Windows.Forms.Timer { Interval = 20 };
				t.Tick += (s, a) =>
				{
					foreach (var aviso in Application.OpenForms.Cast<Form>().Where(x => x.Text == "" && x.Visible).ToList())
					{
						avisos++;
						aviso.Close();
					}
				};
				t.Start();
				grid.CurrentCell = grid.Rows[0].Cells["Nombre"];
				grid.BeginEdit(true);
				grid.EditingControl.Text = "";
				grid.CurrentCell = grid.Rows[1].Cells["Nombre"];

				Assert.True(Esperar(() => grid.CurrentCell.RowIndex == 0));
				Esperar(() => false, 500);
				Assert.Equal(1, avisos);
				Assert.True(grid.CurrentCell.Visible);
				Assert.Equal("Eva", Servidor(e, "1")["Nombre"]);

				// A new row: the hidden CreationUserName, required by the table, is the server's to fill.
				grid.CurrentCell = grid.Rows[grid.NewRowIndex].Cells["Nombre"];
				grid.BeginEdit(true);
				grid.EditingControl.Text = "Luz";
				grid.CurrentCell = grid.Rows[1].Cells["Nombre"];
				Esperar(() => false, 500);
				t.Stop();
				Assert.Equal(1, avisos);
				Assert.Equal("Luz", Servidor(e, "3")["Nombre"]);
			});
		}

		[Fact]
		public void ComboColumnsTakeTheirOptions_AndButtonColumnsRaiseTheirEvent()
		{
			EnVentana((e, grid) =>
			{
				Cargar(grid);
				var combo = (DataGridViewComboBoxColumn)grid.Columns["Color"];
				Assert.Equal(new[] { "Azul", "Rojo", "Verde" }, combo.Items.Cast<OptionValues>().Select(o => o.Texto));
				Assert.Equal("Rojo", ((OptionValues)grid.Rows[1].Cells["Color"].Value).Texto);
				Assert.Equal("RO", grid.GetDataOfRow(1)["Color"]);

				List<string> opciones = null;
				AlAbrir("Editar registro", f =>
				{
					opciones = ((ComboBox)Control(f, "ctrl_Color")).Items.Cast<OptionValues>().Select(o => o.Valor).ToList();
					AllControls(f).OfType<Button>().First(c => c.Text == "Cancelar").PerformClick();
				});
				Assert.False(grid.DorraTroOptions.ShowDataForm().IsOK);
				Assert.Equal(new[] { "AZ", "RO", "VE" }, opciones);

				CSGridButtonCellClickedEventArgs pulsado = null;
				grid.OnCSGridButtonCellClicked += (s, a) => pulsado = a;
				grid.Pulsar(grid.Columns["Ver"].Index, 1);
				Assert.Equal("Ver", pulsado.ColumnName);
				Assert.Equal(1, pulsado.RowIndex);
			}, grid =>
			{
				ColorDeColores(grid);
				grid.DorraTroOptions.Campos.Add(new TSyncCloudField { NombreCampo = "Ver", TituloCampo = "Ver", IsCustomField = true, CustomExpressionValue = "Ver $F(Nombre)F$", TipoCampo = TSyncCloudField.SyncCloudFieldType.ButtonCell });
			});
		}

		[Fact]
		public void ShowDataForm_RequiredFieldLeftEmptyKeepsTheFormOpen()
		{
			EnVentana((e, grid) =>
			{
				bool seguiaAbierto = false;
				AlAbrir("Editar registro", f =>
				{
					AlAbrir("Atención", aviso => aviso.Close());
					Aceptar(f);
					seguiaAbierto = f.Visible;
					Control(f, "ctrl_Nombre").Text = "Olga";
					Aceptar(f);
				});
				var r = grid.DorraTroOptions.ShowDataForm(new Dictionary<string, object> { { "Edad", "5" } });

				Assert.True(seguiaAbierto);
				Assert.True(r.IsOK);
				Assert.Equal("Olga", r.Row["Nombre"]);
				Assert.Equal("5", r.Row["Edad"]);
			});
		}
	}
}
