namespace DrabeTo
{
	/*	
	 * 	Interface for an ID-Map container whose range of IDs monotonically
         *       increments over the lifetime of the process.
	 */
	public interface IAllocator<T>
	{
		/* Number of unique IDs previously generated and valid, not counting previously removed or invalidated entries. */
		int Count { get; }

		/* 	get for an entry by ID
		 */
		T this[int valueID] { get; }

		/* 	add a new entry whose ID is allocated from an internal ID generator;
		 * 	update an existing entry maintaining its valid ID 
		 */
		bool Upsert(ref int valueID, in T value );

		/* 	remove an entry by id */
		void Release(int valueID);

		/* 	clear the whole dict and zero the ID generator */
		void Clear();
	}

}
