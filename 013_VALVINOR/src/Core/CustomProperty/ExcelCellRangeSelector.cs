/*
 * Wraps a string as its own property type. It converts implicitly to and from string, and its text
 * form is the value in double quotes.
 */
using System;

namespace VALVINOR.Core.CustomProperty;

[Serializable]
[System.ComponentModel.TypeConverter(typeof(ExcelCellRangeSelectorConverter))]
public sealed class ExcelCellRangeSelector {
	readonly string _value;
	public ExcelCellRangeSelector(string value) => _value = value;
	/// <summary>
	/// Reads _value without a check, so converting a null selector throws NullReferenceException.
	/// </summary>
	public static implicit operator string(ExcelCellRangeSelector selector) => selector._value;
	public static implicit operator ExcelCellRangeSelector(string value) => new ExcelCellRangeSelector(value);
	/// <summary>
	/// A value of A1:B2 gives "A1:B2" with the quotes. A null value gives just two quote marks.
	/// </summary>
	public override string ToString() => $"{"\""}{_value}{"\""}";
}
