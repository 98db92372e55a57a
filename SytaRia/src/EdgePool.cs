/*
 * Recycles Edge objects through a shared stack, guarded by a lock on that stack, with counters
 * that ReadStats reports together. RentEdge pops and Resets a free edge or creates a new one, then
 * may trim. ReturnEdge and ReturnEdges clear the curve point arrays and push edges back. Reset
 * happens on rent, so a returned edge keeps its other data until it is reused.
 */
using SytaRia.Model.Outputs;

internal static class EdgePool
{
    // ---------- Config ----------
    internal static TimeSpan TrimInterval = TimeSpan.FromSeconds(30);
    
    // ---------- State ----------
    
    internal static int ActiveCount = 0;
    /// <summary>
    /// Within this class these counters change only while pool is locked.
    /// </summary>
    internal static int CreatedCount = 0;
    internal static int ReturnedCount = 0;
    internal static int TrimmedCount = 0;
    internal static int TrimRunCount = 0;
    
    internal static DateTime LastTrimTime = DateTime.UtcNow;

    internal static Stack<Edge> pool = new();

    internal static (int totalEverCreated, int inUse, int totalReturned, int freeInPool, int itemsTrimmed, int trimRuns) ReadStats()
    {
            lock (pool)
            {
                return (
                    CreatedCount,
                    ActiveCount,
                    ReturnedCount,
                    pool.Count,
                    TrimmedCount,
                    TrimRunCount
                );
            }
    }

    internal static Edge RentEdge()
    {
        Edge ret;
        
        lock (pool)
        {
            if (pool.Count > 0)
            {
                ret = pool.Pop();
                ret.Reset();
            }
            else
            {
                ret = new Edge();
                ++CreatedCount;
            }

            ++ActiveCount;
        }
        
        TrimPool();
        return ret;
    }
    
    internal static void TrimPool()
    {
        // The interval check runs outside the lock; trimming only happens once TrimInterval has
        // passed since LastTrimTime.
        if (DateTime.UtcNow - LastTrimTime > TrimInterval)
        {
            lock (pool)
            {
                // Keeps at least 4000 free edges, or four per rented edge once more than 1000 are
                // rented: 200 rented caps the pool at 4000, 2000 rented at 8000.
                int maxRetained = 4 * Math.Max(ActiveCount, 1000);
                if (maxRetained < pool.Count)
                {
                    while (pool.Count > maxRetained)
                    {
                        pool.Pop();
                        ++TrimmedCount;
                    }
                    // Counted only when items were actually removed.
                    ++TrimRunCount;
                }
            }
        }
    }

    /// Empties the pool now.
    internal static void ClearPool()
    {
        lock (pool)
        {
            int trimmed = pool.Count;
            pool.Clear();
            // Cleared items count as trimmed, but no trim run is recorded.
            TrimmedCount += trimmed;
        }
    }

    /// Returns an Edge back into the pool.
    internal static void ReturnEdge(Edge e)
    {
        lock (pool)
        {
            --ActiveCount;
            ++ReturnedCount;
            
            // Drop references to large arrays so they can be collected.
            e.CurvePoints_XYZ = null;
            e.CurvePoints_XY = null;

            pool.Push(e);
        }
    }

    internal static void ReturnEdges(List<Edge> edges)
    {
        lock (pool)
        {
            int count = edges.Count;

            ActiveCount -= count;
            ReturnedCount += count;

            for (int i = 0; i < count; i++)
            {
                // Drop references to large arrays so they can be collected.
                edges[i].CurvePoints_XYZ = null;
                edges[i].CurvePoints_XY = null;

                pool.Push(edges[i]);
            }

            // The caller's list is emptied and its capacity released, so it no longer references
            // the pooled edges.
            edges.Clear();
            edges.TrimExcess();
        }
    }
}
