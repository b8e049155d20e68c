using System.Collections.Generic;

public class SSChunkData<T>
{
	public T[] Rows;
	public int LastUsed;

	public SSChunkData(int size)
	{
		Rows = new T[size];
	}
}

// Rows by absolute index, kept in chunks; past the chunk limit the least recently used chunk is dropped.
public class SSChunkList<T> where T : class
{
	private int _maxChunks;
	private int _chunkSize;
	private int _clock;
	private Dictionary<int, SSChunkData<T>> _chunks = new Dictionary<int, SSChunkData<T>>();

	public SSChunkList(int maxChunks, int chunkSize)
	{
		_maxChunks = maxChunks;
		_chunkSize = chunkSize;
	}

	public T this[int index]
	{
		get
		{
			SSChunkData<T> chunk = GetChunk(index);
			if (chunk == null)
				return null;
			chunk.LastUsed = ++_clock;
			return chunk.Rows[index % _chunkSize];
		}
		set
		{
			if (index < 0)
				return;
			SSChunkData<T> chunk = GetChunk(index);
			if (chunk == null)
			{
				if (_chunks.Count >= _maxChunks)
					DropLeastUsed();
				chunk = new SSChunkData<T>(_chunkSize);
				_chunks.Add(index / _chunkSize, chunk);
			}
			chunk.LastUsed = ++_clock;
			chunk.Rows[index % _chunkSize] = value;
		}
	}

	// First index of the run of loaded rows that holds index.
	public int GetMinIndex(int index)
	{
		while (IsLoaded(index - 1))
			index--;
		return index;
	}

	// Last index of the run of loaded rows that holds index.
	public int GetMaxIndex(int index)
	{
		while (IsLoaded(index + 1))
			index++;
		return index;
	}

	private bool IsLoaded(int index)
	{
		SSChunkData<T> chunk = GetChunk(index);
		return chunk != null && chunk.Rows[index % _chunkSize] != null;
	}

	private SSChunkData<T> GetChunk(int index)
	{
		SSChunkData<T> chunk;
		if (index < 0 || !_chunks.TryGetValue(index / _chunkSize, out chunk))
			return null;
		return chunk;
	}

	private void DropLeastUsed()
	{
		int oldest = -1;
		foreach (KeyValuePair<int, SSChunkData<T>> c in _chunks)
		{
			if (oldest < 0 || c.Value.LastUsed < _chunks[oldest].LastUsed)
				oldest = c.Key;
		}
		_chunks.Remove(oldest);
	}
}
