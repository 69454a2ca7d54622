namespace App.Interop
{
	/// <summary>
	/// The program's string table; its data is not part of these sources, so each entry reads as
	/// its own number.
	/// </summary>
	internal static class StringTable
	{
		public static string GetString(int index)
		{
			return "StringTable[" + index + "]";
		}
	}
}
