/*
 * Declares a source that hands out an ICursor through GetCursor.
 */
namespace App.Interop
{
	internal interface ICursorSource
	{
		ICursor GetCursor();
	}
}
