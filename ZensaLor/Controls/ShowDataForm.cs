/*
 * Two plain holders used with a data form. ShowDataFormResponse carries an IsOK flag and a row as
 * a field-name-to-value dictionary. ShowDataFormOptions keeps lists of hidden, non-editable and
 * not-null fields, each starting empty rather than null.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using ZensaLor.Classes;
using ZensaLor.Options;
using System.Drawing.Design;

namespace ZensaLor.Controls
{
	public class ShowDataFormResponse
	{
		private bool _IsOK = false;
		private Dictionary<string, object> _Row = new Dictionary<string, object>();

		public Dictionary<string, object> Row
		{
			get
			{
				return _Row;
			}
			set
			{
				_Row = value;
			}
		}

		public bool IsOK
		{
			get
			{
				return _IsOK;
			}
			set
			{
				_IsOK = value;
			}
		}
	}

	public class ShowDataFormOptions
	{
		#region Internal Definitions

		private List<OptionValues> _HiddenFields = new List<OptionValues>();
		private List<string> _NoEditableFields = new List<string>();
		private List<string> _NotNullFields = new List<string>();

		#endregion Internal Definitions


		#region Public Methods

		/// <summary>
		/// Scans every entry without stopping early and matches on Valor only, using a
		/// culture-sensitive, case-sensitive CompareTo. An empty list gives false, and Texto is
		/// never consulted.
		/// </summary>
		public bool ContainHiddenField(string fieldname)
		{
			bool bRet = false;
			foreach (OptionValues ov in HiddenFields)
			{
				bRet = bRet || ov.Valor.CompareTo(fieldname) == 0;
			}

			return bRet;
		}

		#endregion Public Methods

		#region Public Properties

		public List<OptionValues> HiddenFields
		{
			get
			{
				return _HiddenFields;
			}
			set
			{
				_HiddenFields = value;
			}
		}

		public List<string> NoEditableFields
		{
			get
			{
				return _NoEditableFields;
			}
			set
			{
				_NoEditableFields = value;
			}
		}

		public List<string> NotNullFields
		{
			get
			{
				return _NotNullFields;
			}
			set
			{
				_NotNullFields = value;
			}
		}

		#endregion Public Properties

	}
}
