/*
 * Empties a BlockingCollection in place by taking and discarding items until it reports none left.
 */
using System;
using System.Collections.Concurrent;

namespace SolsaVel.Core.Extensions
{
    public static class BlockingCollectionExtensions
    {
        public static void Clear<T>(this BlockingCollection<T> blockingCollection)
        {
            if (blockingCollection == null)
            {
                throw new ArgumentNullException("BlockingCollection trying to be cleared is null");
            }
            // Count is checked again on every pass, and each TryTake removes one item and discards
            // it.
            while (blockingCollection.Count > 0)
            {
                blockingCollection.TryTake(out _);
            }
        }
    }
}
