/*
 * Parses CSV text into a list of rows. Each row is a dictionary from the first line's column names
 * to its values, which become int where possible, then float, and otherwise stay strings. Lines
 * are split on any newline style, and fields are split on commas that are not inside double
 * quotes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using UnityEngine;

namespace OBTAVEL.Localization
{
	public static class CSVReader
	{
		/// <summary>
		/// Matches a comma only when an even number of quote characters follows it to the end of
		/// the line, so commas inside quoted fields are kept; for example, a,"b,c",3 gives three
		/// fields.
		/// </summary>
		private const string SPLIT_RE = @",(?=(?:[^""]*""[^""]*"")*(?![^""]*""))";
		private const string LINE_SPLIT_RE = @"\r\n|\n\r|\n|\r";

		public static List<Dictionary<string, object>> Read (string data)
		{
			var out_data	= new List<Dictionary<string, object>>();
			var quote_chars	= new char[]{'"'};
			
			var lines			= Regex.Split (data, LINE_SPLIT_RE);
			// Empty or header-only input yields an empty list.
			if(lines.Length <= 1) return out_data;
			var header			= Regex.Split(lines[0], SPLIT_RE);
			var n				= lines.Length;
			var header_count 	= header.Length;

			for (var i = 1; i < n; i++)
			{
				var values = Regex.Split(lines[i], SPLIT_RE);
				// Rows whose first field is empty are skipped, and that includes blank lines.
				if (values.Length == 0 ||values[0] == "") continue;
				
				var entry 	= new Dictionary<string, object>();
				// Fields beyond the header are dropped, and short rows get fewer keys.
				var count	= (header_count > values.Length) ? values.Length: header_count;
				for (var j = 0; j < count; j++)
				{
					var value = values[j];
					// Strips surrounding quotes and removes every backslash anywhere in the value.
					value = value.TrimStart (quote_chars).TrimEnd (quote_chars).Replace("\\", "");
					object finalvalue = value;
					int n_value;
					if (int.TryParse (value, out n_value))
						finalvalue = n_value;
					else
					{
						float f_value;
						// Only values that int rejects reach this test. Under the invariant
						// culture "1.5" becomes 1.5f and "1,000" becomes 1000f.
						if (float.TryParse (value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out f_value))
							finalvalue = f_value;
					}
					
					entry[header[j]] = finalvalue;
				}
				
				out_data.Add(entry);
			}
			
			return out_data;
		}
	}
}
