/*
 * Typed source whose GetEnumerator yields a typed cursor alongside the inherited GetCursor.
 */
namespace App.Interop
{
	internal interface IGenericCursorSource<T0> : ICursorSource
	{
		IGenericCursor<T0> GetEnumerator();
	}
}
