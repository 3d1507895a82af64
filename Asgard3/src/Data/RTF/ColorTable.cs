/*
 * Assigns RTF color ids across the whole process: each new color gets the next \cf number, and its
 * RGB entry is appended to one shared table, so ids match table positions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Asgard3.Data.RTF {
	public class ColorTable {
		#region Constants
		private const string ColorHeader = "{\\colortbl ;";
		private const string ColorFooter = "}";
		#endregion

		#region Fields
		private static Dictionary<Color,string> _colorDictionary = new Dictionary<Color,string>();
		private static string _colorString = "";
		private static string _colors = "";

		private static int _index = 1;
		private static object _sync = new object();
		#endregion

		#region Constructor
		private ColorTable() {
		}
		#endregion

		#region Methods
		public static string GetColorTable() {
			return _colors;
		}
		public static string GetColorId(Color color) {
			// The lock keeps the counter, the dictionary and both strings in step across threads.
			lock(_sync) {
				if(_colorDictionary.ContainsKey(color)) {
					return _colorDictionary[color];
				}
				// Registering red first yields \cf1 and the table {\colortbl
				// ;\red255\green0\blue0;}, because index 0 is the empty slot left by the header's
				// semicolon.
				_colorDictionary.Add(color, String.Format("\\cf{0}", _index++));
				_colorString += String.Format("\\red{0}\\green{1}\\blue{2};", color.R, color.G, color.B);
				_colors = ColorHeader + _colorString + "}";
				return _colorDictionary[color];
			}
		}
		#endregion
	}
}
