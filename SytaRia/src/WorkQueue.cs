using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

// Queues operations and runs them one after another on a background task.

class WorkQueue
{
    public int EnqueuedCount;
    public int ProcessedCount;
    public BlockingCollection<LayerOperation> pending = new BlockingCollection<LayerOperation>(new ConcurrentQueue<LayerOperation>());
    public Task worker;

    public WorkQueue() // the queue is monitored from construction until it is marked as complete
    {
        worker = new Task(new Action(this.RunWorker));
        worker.Start();
    }

    public void Complete() // stop monitoring the queue and wait for the worker to finish
    {
        pending.CompleteAdding();
        Task.WaitAll(new Task[] { worker });
    }

    public void Enqueue(LayerOperation w) // called by external code to add an operation to the queue
    {
        pending.Add(w);
        // EnqueuedCount and ProcessedCount are updated without synchronization across threads.
        EnqueuedCount++;
    }

    internal void ProcessItems() // main logic to monitor the queue
    {
        // The loop exits once adding is completed and every queued item has been taken.
        while (!pending.IsCompleted) // check that we're not finished adding jobs and the queue is drained
        {
            try
            {
                // Take throws InvalidOperationException when the collection is completed while
                // waiting, which ends the loop.
                var work = pending.Take(); // take blocks as long as there are no jobs to do
                work.Apply();
                ProcessedCount++; // report progress
            }
            catch (InvalidOperationException) when (pending.IsCompleted) { break; }
            catch (Exception)
            {
                continue;
            }
        }
    }

    void RunWorker()
    {
        ProcessItems();
    }
}
