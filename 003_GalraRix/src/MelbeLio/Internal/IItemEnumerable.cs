namespace MelbeLio.Internal
{
	/// <summary>
	/// Returns a non-generic enumerator over the items, with each item read through Current() as an
	/// object.
	/// </summary>
	internal interface IItemEnumerable
	{
		IItemEnumerator GetItemEnumerator();
	}
	/// <summary>
	/// Current, MoveNext and Reset are methods here rather than properties, so this interface
	/// cannot stand in for System.Collections.IEnumerator.
	/// </summary>
	internal interface IItemEnumerator
	{
		bool MoveNext();
		object Current();
		void Reset();
	}
	/// <summary>
	/// This hides the object-returning Current() with a typed one. Implementers must supply both,
	/// and the two should return the same item.
	/// </summary>
	internal interface IItemEnumerator<T0> : IItemEnumerator, IItemDisposable
	{
		new T0 Current();
	}
	internal interface IItemDisposable
	{
		void Dispose();
	}
	/// <summary>
	/// GetEnumerator returns the typed enumerator, while GetItemEnumerator, inherited from the base
	/// interface, returns the untyped one. Both are expected to walk the same items.
	/// </summary>
	internal interface IItemEnumerable<T0> : IItemEnumerable
	{
		IItemEnumerator<T0> GetEnumerator();
	}
}
