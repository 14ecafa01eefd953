/*
 * Defines a readable value: GetValue returns it synchronously, and ValueChanged raises
 * EventArgs<T> when it changes.
 */
using Galladex.Utilities; 
using System; 

namespace Galladex.VZXSeriesAPI
{
	public interface IVZXReadOnlyProperty<T>
	{
		T GetValue();
		event EventHandler<EventArgs<T>> ValueChanged;
	}
}
