/*
 * Joins IVZXProperty and IVZXReadOnlyArrayProperty into one writable array property type, adding
 * no members.
 */
namespace Galladex.VZXSeriesAPI
{
	public interface IVZXArrayProperty<T> : IVZXProperty<T>, IVZXReadOnlyArrayProperty<T>
	{
	}
}
