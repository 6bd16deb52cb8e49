// Stand-in for the sync web service: the GetRecords options (filters, order, limit) that
// GetRecordsOptions.GetDictionary sends, applied to a table's rows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace SyncService
{
    public static class Consultas
    {
        /// <summary>
        /// "f": grupos con FiltroAND (todas) y FiltroOR (alguna), unidos dentro del grupo según
        /// "tipo" y entre grupos según "mu".
        /// </summary>
        public static bool CumpleFiltros(Fila fila, JObject opciones)
        {
            var grupos = opciones["f"] as JArray;
            if (grupos == null || grupos.Count == 0) return true;
            var resultados = grupos.Select(g =>
            {
                var partes = new List<bool>();
                if (g["FiltroAND"] != null) partes.Add(g["FiltroAND"].All(c => _Cumple(fila, c)));
                if (g["FiltroOR"] != null) partes.Add(g["FiltroOR"].Any(c => _Cumple(fila, c)));
                return (string)g["tipo"] == "or" ? partes.Any(p => p) : partes.All(p => p);
            }).ToList();
            return (string)opciones["mu"] == "AND" ? resultados.All(r => r) : resultados.Any(r => r);
        }

        private static bool _Cumple(Fila fila, JToken condicion)
        {
            string valor = fila.Valor((string)condicion["f"]);
            JToken v = condicion["v"];
            switch ((string)condicion["o"])
            {
                case "IN": return v.Values<string>().Contains(valor);
                case "LIKE":
                    string patron = (string)v;
                    if (!patron.Contains("%") && !patron.Contains("_")) patron = "%" + patron + "%";
                    return Regex.IsMatch(valor, "^" + Regex.Escape(patron).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                case "=": return Comparar(valor, (string)v) == 0;
                case "<>": return Comparar(valor, (string)v) != 0;
                case ">": return Comparar(valor, (string)v) > 0;
                case ">=": return Comparar(valor, (string)v) >= 0;
                case "<": return Comparar(valor, (string)v) < 0;
                case "<=": return Comparar(valor, (string)v) <= 0;
                default: throw new ArgumentException("Operador de filtro desconocido: " + (string)condicion["o"]);
            }
        }

        /// <summary>
        /// Como números cuando los dos lo son; si no, como texto sin distinguir mayúsculas.
        /// </summary>
        public static int Comparar(string a, string b)
        {
            decimal x, y;
            if (decimal.TryParse(a, NumberStyles.Number, CultureInfo.InvariantCulture, out x) && decimal.TryParse(b, NumberStyles.Number, CultureInfo.InvariantCulture, out y))
                return x.CompareTo(y);
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// "o": nombres de campo (ascendente) o {f, o: ASC|DESC}; "nr": {n, f} cuántos y desde cuál.
        /// </summary>
        public static List<Fila> OrdenarYLimitar(List<Fila> filas, JObject opciones)
        {
            IEnumerable<Fila> r = filas;
            if (opciones["o"] is JArray orden && orden.Count > 0)
            {
                var comparador = Comparer<string>.Create(Comparar);
                IOrderedEnumerable<Fila> ordenadas = null;
                foreach (JToken campo in orden)
                {
                    string nombre = campo.Type == JTokenType.String ? (string)campo : (string)campo["f"];
                    bool desc = campo.Type == JTokenType.Object && (string)campo["o"] == "DESC";
                    Func<Fila, string> clave = f => f.Valor(nombre);
                    ordenadas = ordenadas == null
                        ? (desc ? r.OrderByDescending(clave, comparador) : r.OrderBy(clave, comparador))
                        : (desc ? ordenadas.ThenByDescending(clave, comparador) : ordenadas.ThenBy(clave, comparador));
                }
                r = ordenadas;
            }
            if (opciones["nr"] != null)
            {
                r = r.Skip(int.Parse((string)opciones["nr"]["f"] ?? "0")).Take(int.Parse((string)opciones["nr"]["n"]));
            }
            return r.ToList();
        }
    }
}
