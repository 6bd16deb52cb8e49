/*
 * A value/text pair: Valor is the key and Texto is what ToString returns, so a list or combo box
 * showing these objects displays the text. The class serializes through reflection over its public
 * properties. It counts as equal only to the same instance or to a string that matches Valor.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace ZensaLor.Controls
{
	[Serializable()]
	public class OptionValues : ISerializable
	{
		#region Definiciones Privadas

		private string _Valor = "";
		private string _Texto = "";

		#endregion Definiciones Privadas


		#region Propiedades Publicas

		public string Valor
		{
			get
			{
				return _Valor;
			}
			set
			{
				_Valor = value;
			}
		}

		public string Texto
		{
			get
			{
				return _Texto;
			}
			set
			{
				_Texto = value;
			}
		}

		#endregion Propiedades Publicas


		#region Constructores

		public OptionValues()
			:
			this("", "")
		{
		}

		public OptionValues(string key, string text)
		{
			Valor = key;
			Texto = text;
		}

		// This constructor is used to deserialize values.
		protected OptionValues(SerializationInfo info, StreamingContext context)
		{
			if (info == null) throw new System.ArgumentNullException("info");

			foreach (PropertyInfo propertyInfo in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				propertyInfo.SetValue(this, info.GetValue(propertyInfo.Name, propertyInfo.PropertyType), null);
			}
		}

		#endregion Constructores

		#region Metodos Publicos

		public override string ToString()
		{
			return Texto;
		}

		/// <summary>
		/// base.Equals is reference equality, so two distinct instances with the same Valor are not
		/// equal. A string argument matches when the culture-sensitive CompareTo returns 0; for
		/// example, new OptionValues("ES", "Spain").Equals("ES") is true, while Equals("Spain") is
		/// false.
		/// </summary>
		public override bool Equals(object obj)
		{
			bool bRet = base.Equals(obj);
			if (!bRet && obj is string)
			{
				bRet = (obj as string).CompareTo(this.Valor) == 0;
			}

			return bRet;
		}

		/// <summary>
		/// Returns the default per-instance hash from object.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion Metodos Publicos

		#region Serialization

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null) throw new System.ArgumentNullException("info");

			foreach (PropertyInfo propertyInfo in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				info.AddValue(propertyInfo.Name, propertyInfo.GetValue(this, null));
			}
		}
		#endregion Serialization

	}
}
