/*
 * Detects garbage collections frame by frame. Start snapshots the collection count of each
 * generation and both heap sizes. LateUpdate compares these with current values, logs a warning
 * for each generation that collected, and, if any did, reports how far the managed and Unity heaps
 * fell since the previous frame. It then stores the new heap sizes as the next baseline.
 */
using System;

using UnityEngine;


[AddComponentMenu("Debug/Debug Garbage Collection")]
public class DebugGarbageCollection : MonoBehaviour
{
	private int[] m_collectionCounts;
	private long m_gcMemory;
	private uint m_unityMemory;

	void Start()
	{
		// MaxGeneration is the highest generation index, so +1 gives one slot per generation (2
		// gives 3 slots).
		m_collectionCounts = new int[System.GC.MaxGeneration + 1];
		for (int gen = 0; gen < m_collectionCounts.Length; ++gen)
		{
			m_collectionCounts[gen] = System.GC.CollectionCount(gen);
		}

		m_gcMemory = System.GC.GetTotalMemory(false);
		m_unityMemory = UnityEngine.Profiler.usedHeapSize;
	}

	void LateUpdate()
	{
		long gcMemory = System.GC.GetTotalMemory(false);
		uint unityMemory = UnityEngine.Profiler.usedHeapSize;
		bool printMemStats = false;

		for (int gen = 0; gen < m_collectionCounts.Length; ++gen)
		{
			int newCollectionCount = GC.CollectionCount(gen);
			if (m_collectionCounts[gen] < newCollectionCount)
			{
				int numCollections = newCollectionCount - m_collectionCounts[gen];
				Debug.LogWarning(string.Format("{0} Garbage Collection(s) at {1}s (Gen {2})", numCollections, Time.time, gen));

				m_collectionCounts[gen] = newCollectionCount;
				printMemStats = true;
			}
		}

		if(printMemStats)
		{
			// Deltas are printed only when memory fell, so the subtraction never goes negative.
			if(m_gcMemory > gcMemory)
			{
				Debug.LogWarning(string.Format("GC mem delta {0}", m_gcMemory-gcMemory));
			}
			if(m_unityMemory > unityMemory)
			{
				Debug.LogWarning(string.Format("Unity mem delta {0}", m_unityMemory-unityMemory));
			}
		}

		m_gcMemory = gcMemory;
		m_unityMemory = unityMemory;
	}
}
