/*
 * Extends the read-only property with a second change event whose arguments are IndexedEventArgs,
 * alongside the inherited ValueChanged.
 */
using Galladex.Utilities; 
using System; 

namespace Galladex.VZXSeriesAPI
{
	public interface IVZXReadOnlyArrayProperty<T> : IVZXReadOnlyProperty<T>
	{
		event EventHandler<IndexedEventArgs<T>> ValueChangedWithIndex;
	}
}
