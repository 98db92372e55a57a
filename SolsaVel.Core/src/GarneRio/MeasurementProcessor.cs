/*
 * Feeds sensor samples into a measurement engine on a background thread through a
 * producer-consumer queue. Start binds an engine, creates a new queue and token, and launches Run
 * on the thread pool. Process unpacks incoming sensor packets and enqueues their samples, while
 * Run takes them one at a time and passes them to the engine until it is cancelled or stopped.
 * Stop must be called before Start can run again, and only an exception thrown by the engine is
 * reported through OnError.
 */
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using BravaFen;
using System.Collections.Concurrent;

namespace SolsaVel.Core.GarneRio
{
    public class MeasurementProcessor : IMeasurementProcessor
    {
        private BravodexEngine _bravodexLib;
        private BlockingCollection<SensorDataObject> _queue = new BlockingCollection<SensorDataObject>();
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Prevents a second Run loop from consuming the queue; set by Start and cleared by Stop.
        /// </summary>
        private bool _isRunning;

        public event EventHandler<UnhandledExceptionEventArgs> OnError;

        public void Start(BravodexEngine bravodexLib)
        {
            if (_isRunning)
            {
                throw new InvalidOperationException("MeasurementProcessingService is already running when trying to start again");
            }

            _isRunning = true;
            // A new queue for each start, so samples left from a previous session, or a queue
            // already marked complete by Stop, are not reused.
            _queue.Clear();
            _queue = new BlockingCollection<SensorDataObject>();
            _bravodexLib = bravodexLib;
            _cancellationTokenSource = new CancellationTokenSource();

            ThreadPool.QueueUserWorkItem(o => Run(_cancellationTokenSource.Token));
        }

        public void Stop()
        {
            _isRunning = false;
            // Cancelling wakes Run from a blocking Take. CompleteAdding also stops Process from
            // adding more samples, since Add on a completed collection throws
            // InvalidOperationException.
            _cancellationTokenSource?.Cancel();
            _queue?.CompleteAdding();

            // Run checks this field, so a sample dequeued after Stop ends the loop instead of
            // reaching the engine.
            _bravodexLib = null;
        }

        /// <summary>
        /// Packets that are not sensor data, or that contain no samples, are ignored; each sample
        /// is queued in the order GetSensorData returns it.
        /// </summary>
        public void Process(DataCommandEventArgs e, double interval)
        {
            if (e.Data is not SensorDataPacket data)
                return;

            var items = data.GetSensorData(interval);
            if ((items == null) || (!items.Any()))
                return;

            foreach (var sensor in items)
            {
                _queue.Add(sensor);
            }
        }

        private void Run(CancellationToken token)
        {
            Exception exception = null;

            while (true)
            {
                SensorDataObject sample;
                try
                {
                    // Blocks until a sample arrives or the token is cancelled.
                    sample = _queue.Take(token);
                }
                catch (OperationCanceledException)
                {
                    // System was requested to shutdown, so end processing
                    break;
                }
                catch (ObjectDisposedException ex)
                {
                    Logger.Singleton.LogSilentException(ex);
                    break;
                }
                catch (InvalidOperationException ex)
                {
                    // Take throws this once the queue is marked complete and is empty, which ends
                    // the loop after Stop.
                    Logger.Singleton.LogSilentException(ex);
                    break;
                }

                if (sample == null)
                {
                    Logger.Singleton.Warn(nameof(MeasurementProcessor), "Sample null when being processed, did we kill measuring?");
                    break;
                }
                if (_bravodexLib == null)
                {
                    Logger.Singleton.Warn(nameof(MeasurementProcessor), "BravodexLib null when sample still being processed, did we kill measuring?");
                    break;
                }

                try
                {
                    var r = _bravodexLib.AddSensorSample(sample.type, sample.data, sample.timestamp, 0);
                    // A rejected sample is logged and the loop continues with the next one.
                    if (!r)
                        Logger.Singleton.Error(nameof(MeasurementProcessor), $"{sample.type} Sample rejected by AddSensorSample at {sample.timestamp}");
                }
                catch (Exception ex)
                {
                    Logger.Singleton.LogException(ex);
                    // An engine exception ends processing. It is kept and reported through OnError
                    // after the loop exits, and the other exit paths raise no event.
                    exception = ex;
                    break;
                }
            }

            if (exception != null)
                OnError?.Invoke(this, new UnhandledExceptionEventArgs(exception, false));
        }
    }
}
