/*
 * Declares one parameterless Release method, which IGenericCursor inherits.
 */
namespace App.Interop
{
	internal interface IReleasable
	{
		void Release();
	}
}
