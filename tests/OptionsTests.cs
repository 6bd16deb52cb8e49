using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using SoldeDor;
using Xunit;
using ZensaLor.Classes;
using ZensaLor.Controls;
using ZensaLor.Internals;
using ZensaLor.Options;

namespace SyncCloud.Tests
{
	public class OptionsTests
	{
		[Fact]
		public void GetDictionary_SendsFiltersOrderLimitFieldsAndJoinMode()
		{
			var opts = new GetRecordsOptions();
			opts.AddAndFiltersToFilter("g1", new List<FilterDetails> { new FilterDetails("Edad", "18", FilterOperator.GreaterEqual) });
			opts.AddOrFiltersToFilter("g1", new List<FilterDetails> { new FilterDetails("Color", new List<string> { "Azul", "Rojo" }) });
			opts.AddOrderField("Nombre", "DESC ");
			opts.AddOrderField("Id");
			opts.SetLimit(10, 5);
			opts.AddFieldsToReturn("Id,,Nombre,");
			opts.JoinMultipleFiltersMode = FilterType.And;

			string json = JsonConvert.SerializeObject(opts.GetDictionary());

			Assert.Equal("{\"f\":[{\"tipo\":\"and\",\"FiltroAND\":[{\"f\":\"Edad\",\"o\":\">=\",\"v\":\"18\"}],"
				+ "\"FiltroOR\":[{\"f\":\"Color\",\"o\":\"IN\",\"v\":[\"Azul\",\"Rojo\"]}]}],"
				+ "\"o\":[{\"f\":\"Nombre\",\"o\":\"DESC\"},\"Id\"],\"nr\":{\"n\":\"10\",\"f\":\"5\"},\"fields\":\"Id,Nombre\",\"mu\":\"AND\"}", json);
		}

		[Fact]
		public void GetDictionary_WithoutFiltersSendsOnlyJoinMode_AndTheDeletedFilterOnlyWhenAsked()
		{
			var opts = new GetRecordsOptions { ShowDeletedRows = true };
			Assert.Equal("{\"mu\":\"OR\"}", JsonConvert.SerializeObject(opts.GetDictionary()));

			opts.SetShowNoDeletedFilter();
			var f = (List<Dictionary<string, object>>)opts.GetDictionary()["f"];
			Assert.Equal("{\"tipo\":\"and\",\"FiltroAND\":[{\"f\":\"Deleted\",\"o\":\"<>\",\"v\":\"1\"}]}", JsonConvert.SerializeObject(f.Single()));
		}

		[Fact]
		public void GetDictionary_ReplaceDelegateRewritesScalarValuesOnly()
		{
			var opts = new GetRecordsOptions();
			opts.AddAndFiltersToFilter("g", new List<FilterDetails> { new FilterDetails("Usuario", "@yo"), new FilterDetails("Id", new List<string> { "@yo" }) });
			opts.SetReplaceStringInFiltersDelegate(s => s.Replace("@yo", "ana"));

			string json = JsonConvert.SerializeObject(opts.GetDictionary()["f"]);

			Assert.Contains("{\"f\":\"Usuario\",\"o\":\"=\",\"v\":\"ana\"}", json);
			Assert.Contains("{\"f\":\"Id\",\"o\":\"IN\",\"v\":[\"@yo\"]}", json);
		}

		[Fact]
		public void FunctionOptions_SendsKnownModeAndFormatOnly()
		{
			Assert.Equal("{\"r\":\"ext\",\"f\":\"json\",\"b64\":\"1\"}", JsonConvert.SerializeObject(
				new FunctionOptions(FunctionOptions.ReturnModeEnum.AFFECTED_RECORDS, FunctionOptions.ReturnFormatEnum.JSON, true).GetStringOptions()));
			Assert.Equal("{\"f\":\"json\",\"b64\":\"0\"}", JsonConvert.SerializeObject(
				new FunctionOptions(FunctionOptions.ReturnFormatEnum.JSON, FunctionOptions.ReturnModeEnum.ByDefault).GetStringOptions()));
		}

		[Theory]
		[InlineData(" INT ", ConstantesCS.CSFieldTypeEnum.Int)]
		[InlineData("tinyint", ConstantesCS.CSFieldTypeEnum.Boolean)]
		[InlineData("datetime", ConstantesCS.CSFieldTypeEnum.DateTime)]
		[InlineData("double", ConstantesCS.CSFieldTypeEnum.Decimal)]
		[InlineData("geometry", ConstantesCS.CSFieldTypeEnum.Varchar)]
		public void GetDBType_MapsServiceTypes(string tipo, ConstantesCS.CSFieldTypeEnum esperado)
		{
			Assert.Equal(esperado, new GetAppTables_FieldClass { Type = tipo }.GetDBType());
		}

		[Fact]
		public void Encryption_RoundTripsAndNeedsTheSameKey()
		{
			string texto = "{\"user\":\"ana\",\"pass\":\"ñandú €\"}";
			string cifrado = TSyncCloud.EncriptarTexto(texto, "0123456789abcdef", "fedcba9876543210");

			Assert.NotEqual(texto, cifrado);
			Assert.Equal(texto, TSyncCloud.DesencriptarTexto(cifrado, "0123456789abcdef", "fedcba9876543210"));
			Assert.Throws<System.FormatException>(() => TSyncCloud.DesencriptarTexto(cifrado, "0123456789abcdeX", "fedcba9876543210"));
		}

		[Fact]
		public void BinarySerialization_KeepsOptionsAndFields()
		{
			var opts = new GetRecordsOptions();
			opts.AddAndFiltersToFilter("g", new List<FilterDetails> { new FilterDetails("Edad", "3", FilterOperator.Less) });
			opts.AddOrderField("Nombre", "asc");
			opts.SetLimit(7);
			opts.AddFieldToReturn("Nombre");
			var campo = new TSyncCloudField { NombreCampo = "Color", TipoCampo = TSyncCloudField.SyncCloudFieldType.combo };
			campo.Opciones.SourceType = TSyncCloudFieldOptions.SourceTypeEnum.FromDorraTroTable;
			campo.Opciones.TableName = "Colores";

			var copia = (object[])RoundTrip(new object[] { opts, campo });

			Assert.Equal(JsonConvert.SerializeObject(opts.GetDictionary()), JsonConvert.SerializeObject(((GetRecordsOptions)copia[0]).GetDictionary()));
			var campo2 = (TSyncCloudField)copia[1];
			Assert.Equal(TSyncCloudField.SyncCloudFieldType.Options, campo2.TipoCampo);
			Assert.Equal("Colores", campo2.Opciones.TableName);
			Assert.Equal(TSyncCloudFieldOptions.SourceTypeEnum.Table, campo2.Opciones.SourceType);
		}

		internal static object RoundTrip(object o)
		{
			var bf = new BinaryFormatter();
			using (var ms = new MemoryStream())
			{
				bf.Serialize(ms, o);
				ms.Position = 0;
				return bf.Deserialize(ms);
			}
		}
	}
}
