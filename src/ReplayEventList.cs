/*
 * Stores replay events in fixed-size array batches and serializes each one as an 8-byte record.
 * AddEvent appends to the last batch and opens a new batch when it fills. The enumerator walks all
 * batches and stops at indexInBatch in the last one. ReadFromFile reads exactly batchSize records
 * into a single batch, so a list used for loading needs the stored event count as its batch size.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;

public struct ReplayEvent {
	
	public ReplayEventType	type;
	public float			time;
	public float			strength;				
	
	/// <summary>
	/// 4 bytes of time, 2 of type, 1 of strength and 1 of padding.
	/// </summary>
	public const int StorageSize = 8;
	
	public ReplayEvent(ReplayEventType type)
	{
		this.type = type;
		this.time = 0;
		this.strength = 0;
	}
	
	public void	SaveToFile(BinaryWriter writer) {
		writer.Write(time);
		writer.Write((ushort)type);
		// Strength is quantized to 0..255; for example, 0.5 becomes 127 and reads back as about
		// 0.498.
		writer.Write((byte)(strength * 255));
		writer.Write((byte)0);
	}

	public void	ReadFromFile(BinaryReader reader) {
		time = reader.ReadSingle();
		ushort t = reader.ReadUInt16();
		byte s = reader.ReadByte();
		reader.ReadByte();
		type = (ReplayEventType)t;
		strength = (float)s / 255f;
	}
}


	public class ReplayEventList: IEnumerable {
		
		public int numEvents { get { return m_numEvents;} }
		
		private int m_numEvents;
		/// <summary>
		/// Number of used slots in the last batch.
		/// </summary>
		int indexInBatch;
		int batchSize;
		private List<ReplayEvent[]>	events = new List< ReplayEvent[] >();
		
		public ReplayEventList(int batchSize)
		{
			this.batchSize = batchSize;
			m_numEvents = 0;
			indexInBatch = 0;
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}
		
		public void AddEvent(ReplayEvent replayEvent) {
			// Creates the first batch on the first add, including after Clear.
			if (m_numEvents == 0) {
				ReplayEvent[] newBatch = new ReplayEvent[batchSize];
				events.Add(newBatch);
			}
			
			if (indexInBatch == batchSize) {
				ReplayEvent[] newBatch = new ReplayEvent[batchSize];
				events.Add(newBatch);
				indexInBatch = 0;
			}
			ReplayEvent[] lastBatch = events[events.Count - 1];
			lastBatch[indexInBatch] = replayEvent;
			indexInBatch++;
			
			m_numEvents++;
		}
		
		public void SaveToFile(BinaryWriter writer) {
			if (numEvents == 0)
				return;

			var enumerator = GetEnumerator();
			while (enumerator.MoveNext())
				enumerator.Current.SaveToFile(writer);
		}
		
		public void ReadFromFile(BinaryReader reader)
		{
			if (batchSize == 0)
				return;
			Clear();
			
			ReplayEvent[] newBatch = new ReplayEvent[batchSize];
			events.Add(newBatch);
			
			for (int i = 0; i < batchSize; i++) {
				newBatch[i].ReadFromFile(reader);
			}
			indexInBatch = batchSize;
			m_numEvents = batchSize;
		}
		
		public void	Clear()
		{
			events.Clear();
			m_numEvents = 0;
			indexInBatch = 0;
		}

		/// <summary>
		/// Passes the fill of the last batch so enumeration skips its unused slots.
		/// </summary>
		public ReplayEventListEnum GetEnumerator() {
			return new ReplayEventListEnum(events, indexInBatch);
		}
	}
