/*
 * Writes a measurement engine's debug data to a gzip-compressed, encrypted file in app storage on
 * a background task, so callers can poll IsSaving and HasDataReady or await CompletionSource.
 * SaveLastMeasurementToFile is the entry point: it cancels any save still in flight, swaps in a
 * fresh cancellation token and completion source, and hands off to SaveData. SaveData applies the
 * optional duration limit, compresses the engine's debug text, and encrypts it to a fixed file
 * name. In its finally block it resets the engine and completes the source with HasDataReady.
 */
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using BravaFen;
using MvvmCross.Base;
using System.IO.Compression;
using System.Text;

namespace SolsaVel.Core.GarneRio
{
    public class MeasurementDataSaver : IMeasurementDataSaver
    {
        private readonly string MeasureDataFileName = "BravodexData.msr";
        /// <summary>
        /// Upper bound for the gap between the first and last result point timestamps when
        /// LimitMSRDebugDataGeneration is on; longer measurements are not saved.
        /// </summary>
        private const double DurationLimitSeconds = 300;

        private readonly IFileSystem _fileSystem;
        private readonly IEncryptionService _encryptionService;

        private TaskCompletionSource<bool> _currentCompletionSource;
        private CancellationTokenSource _cancellationTokenSource;

        public bool IsSaving { get; private set; } = false;
        public bool HasDataReady { get; private set; }
        public string PathToLastMeasurementFile => Path.Combine(_fileSystem.StoragePath, MeasureDataFileName);
        public TaskCompletionSource<bool> CompletionSource => _currentCompletionSource;

        public MeasurementDataSaver(IEncryptionService encryptionService, IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
            _encryptionService = encryptionService;

            // A file left by an earlier run counts as ready data until a new save starts.
            HasDataReady = File.Exists(PathToLastMeasurementFile);
        }

        public void SaveLastMeasurementToFile(MeasurementMode mode, BravodexEngine engine)
        {
            Logger.Singleton.Info(nameof(MeasurementDataSaver), "Cancelling any current active MSR Data Saves");

            // Cancelling first lets a running save stop at its next token check; the old source is
            // then disposed and replaced.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();

            _cancellationTokenSource = new CancellationTokenSource();

            // Callers awaiting the previous save see it cancelled, and the old task's later
            // TrySetResult on that source has no effect because the source is already completed.
            _currentCompletionSource?.TrySetCanceled();
            _currentCompletionSource?.DisposeIfDisposable();
            _currentCompletionSource = new TaskCompletionSource<bool>();

            IsSaving = true;
            // Cleared before the save starts so an existing file is not reported as ready while
            // the new one is being produced.
            HasDataReady = false;

            Logger.Singleton.Info(nameof(MeasurementDataSaver), "Starting new MSR Data Save");

            // Not awaited: this returns once the background task is queued, and the outcome is
            // signalled through CompletionSource.
            SaveData(engine, _currentCompletionSource, _cancellationTokenSource.Token);
        }

        /// <summary>
        /// Encodes the text as UTF-8 and gzip-compresses it in memory.
        /// </summary>
        private async Task<byte[]> Zip(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);

            using (var compressedStream = new MemoryStream())
            {
                using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress))
                {
                    await zipStream.WriteAsync(bytes, 0, bytes.Length);
                }

                // The GZipStream is disposed before this line, which flushes the remaining
                // compressed bytes and the gzip footer into the MemoryStream; reading the array
                // inside the inner using would give truncated output.
                return compressedStream.ToArray();
            }
        }

        private void SaveData(BravodexEngine engine, TaskCompletionSource<bool> completionSource, CancellationToken token)
        {
            Task.Run(async () =>
            {
                try
                {
                    token.ThrowIfCancellationRequested();

                    if (engine == null)
                        throw new BravodexEngineNullException();

                    // Example: points stamped 10 and 400 give a duration of 390, above 300, so the
                    // exception below is thrown, a warning is logged and no file is written.
                    // Results without points skip the check.
                    if (FeatureToggle.LimitMSRDebugDataGeneration)
                    {
                        BravodexResult result = engine.GetResult();

                        var first = result?.Points?.FirstOrDefault();
                        var last = result?.Points?.LastOrDefault();

                        if (first != null && last != null)
                        {
                            var duration = Math.Abs(last.Timestamp - first.Timestamp);
                            if (duration > DurationLimitSeconds)
                                throw new MeasurementDurationTooLongException(duration);
                        }
                    }

                    Logger.Singleton.Info(nameof(MeasurementDataSaver), "Saving MSR data...");

                    var csvData = engine.GetDebugData();
                    var csvFolder = Path.Combine(_fileSystem.StoragePath);

                    var zipData = await Zip(csvData);
                    var outFile = Path.Combine(csvFolder, MeasureDataFileName);

                    // Checked again after compression and before encryption so a cancelled save
                    // does not overwrite the file.
                    token.ThrowIfCancellationRequested();

                    // The encryption service's return value becomes the ready flag, so a failed
                    // write leaves HasDataReady false.
                    HasDataReady = _encryptionService.EncryptBytesToFile(outFile, zipData);

                    // A cancellation caught here comes after the file is written, so HasDataReady
                    // keeps whatever the encryption step returned.
                    token.ThrowIfCancellationRequested();

                    Logger.Singleton.Info(nameof(MeasurementDataSaver), $"MSR Data Saved [{HasDataReady}]");
                }
                catch (OperationCanceledException)
                {
                    Logger.Singleton.Warn(nameof(MeasurementDataSaver), "MSR Data Save was cancelled.");
                }
                catch (BravodexEngineNullException nullException)
                {
                    Logger.Singleton.Error(nameof(MeasurementDataSaver), nullException.Message);
                }
                catch (MeasurementDurationTooLongException durationException)
                {
                    Logger.Singleton.Warn(nameof(MeasurementDataSaver), durationException.Message);
                }
                catch (Exception exception)
                {
                    Logger.Singleton.Error(nameof(MeasurementDataSaver), "Error saving debug data -> " + exception.Message);
                    Logger.Singleton.LogSilentException(exception);
                }
                finally
                {
                    Logger.Singleton.Info(nameof(MeasurementDataSaver), "Bravodex Engine disposed");
                    // Runs whether the save succeeded, was cancelled or failed, so the engine is
                    // reset in each of those paths.
                    engine?.Reset();
                    engine = null;

                    Logger.Singleton.Info(nameof(MeasurementDataSaver), $"MSR Data Save Finished [{HasDataReady}]");
                    // The awaited value is HasDataReady at this moment, which stays false when
                    // this save stopped before the encryption step.
                    completionSource?.TrySetResult(HasDataReady);
                    IsSaving = false;
                }
            }, _cancellationTokenSource.Token).ConfigureAwait(false);
        }
    }
}
