/*
 * Adds an asynchronous SetValue, returning a Task, to a property that is otherwise read through
 * the synchronous GetValue and the ValueChanged event.
 */
using System.Threading.Tasks;

namespace Galladex.VZXSeriesAPI
{
	public interface IVZXProperty<T> : IVZXReadOnlyProperty<T>
	{
		Task SetValue(T value);
	}
}
