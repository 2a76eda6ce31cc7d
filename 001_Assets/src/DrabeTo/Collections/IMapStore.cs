namespace DrabeTo
{
	public interface IMapStore<T>
	{
		/* Number of unique IDs previously generated and valid, not counting previously removed or invalidated entries. */
		int Count { get; }

		/* 	return true when found, false otherwise 
		 */
		bool Remove(int valueID);

		void Clear();

		bool TryGetValue(int valueID, out T value);
		T this[int index] { get; }

		/// <summary>
		/// The caller supplies the ID here, unlike IAllocator.Upsert, which can assign one through
		/// ref.
		/// </summary>
		void Upsert(int valueID, in T value);
	}

}
