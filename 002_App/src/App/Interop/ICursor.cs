/*
 * Declares a non-generic cursor: step forward, read the current item as object, restart.
 */
namespace App.Interop
{
	internal interface ICursor
	{
		bool MoveNext();
		object Current();
		void Reset();
	}
}
