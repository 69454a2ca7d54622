/*
 * Typed cursor that also inherits Release; its typed Current hides the object-returning one.
 */
using System.Runtime.CompilerServices;

namespace App.Interop
{
	internal interface IGenericCursor<T0> : ICursor, IReleasable
	{
		[SpecialName]
		T0 Current();
	}
}
