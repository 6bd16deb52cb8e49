using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZensaLor.Classes;

namespace SyncCloud.Tests
{
	public class ServiceTests
	{
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SaveData_ThenGetData_ReadsTheRecordsBack(bool cifrar)
		{
			using (var e = new Entorno(cifrar))
			{
				var r = e.Cliente.SaveData("Clientes", new List<Dictionary<string, string>>
				{
					new Dictionary<string, string> { { "Nombre", "Eva" }, { "Edad", "30" } },
					new Dictionary<string, string> { { "Nombre", "Juan" }, { "Edad", "41" } }
				});
				Assert.Equal(0, r.ErrorCode);
				Assert.Equal(new[] { "1", "2" }, r.Valores.Select(v => v.ID_Value));
				Assert.All(r.Valores, v => Assert.Equal(ConstantesCS.RES_ERR_OK.ToString(), v.Status));

				var g = e.Cliente.GetData("Clientes", "0");
				Assert.Equal(0, g.ErrorCode);
				Assert.Equal(new[] { "Eva", "Juan" }, g.Valores.Select(v => v["Nombre"]));
				Assert.Equal("ana", g.Valores[0]["CreationUserName"]);
			}
		}
	}
}
