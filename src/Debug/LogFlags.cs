/*
 * Three logging enums, each mapping four names onto the values 0 through 3.
 */
using System;

namespace ALTEVEX.Debug
{
	public enum LogImportanceFlags
	{
		Important = 0x03,
		Standard = 0x02,
		BelowStandard = 0x01,
		Unimportant = 0x00
	}

	public enum LogConsoleOutputFlags
	{
		All = 0x03,
		ErrorsOnly = 0x02,
		StatusOnly = 0x01,
		Normal = 0x00
	}

	public enum LogLevelFlags
	{
		Console = 0x03,
		TextFile = 0x02,
		Both = 0x01,
		/// <summary>
		/// None equals zero, the default value for this enum.
		/// </summary>
		None = 0x00
	}
}
