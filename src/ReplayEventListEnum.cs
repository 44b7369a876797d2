/*
 * Enumerates ReplayEvent items stored across a list of arrays, visiting each array in list order
 * but only the first lastBatchLength entries of the final one. MoveNext keeps an outer list
 * enumerator plus an index into the current array, and moves on to the next array whenever that
 * index passes the array's used length.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ReplayEventListEnum : IDisposable, IEnumerator, IEnumerator<ReplayEvent>
{
    private List<ReplayEvent[]> events;
    private List<ReplayEvent[]>.Enumerator listEnum;
    private int currentIndex = -1;
    private int lastBatchLength;

    public ReplayEventListEnum(List<ReplayEvent[]> events, int lastBatchLength)
    {
        this.events = events;
        this.lastBatchLength = lastBatchLength;
        Reset();
    }

    object IEnumerator.Current
    {
        get { return Current; }
    }

    void IDisposable.Dispose()
    {
    }

    public bool MoveNext()
    {
        if (currentIndex == -1)
        {
            if (!listEnum.MoveNext())
            {
                return false;
            }
        }
        ReplayEvent[] currentBatch = listEnum.Current;
        ++currentIndex;
        int currentBatchLength = currentBatch.Length;
        // The final array is recognised by reference, so only the array that is the list's last
        // element is cut to lastBatchLength.
        if (currentBatch == events[events.Count - 1])
        {
            currentBatchLength = lastBatchLength;
        }
        if (currentIndex >= currentBatchLength)
        {
            currentIndex = -1;
            return MoveNext();
        }
        return true;
    }

    public void Reset()
    {
        listEnum = events.GetEnumerator();
        currentIndex = -1;
    }

    public ReplayEvent Current
    {
        get { return listEnum.Current[currentIndex]; }
    }
}
