/*
 * Base for characteristics that are written to. WriteAsync cancels the handler's previous
 * operation and starts the subclass's InnerWriteAsync with a token linked to the caller's. It then
 * races that write against a two-second delay.
 */
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Logging;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    public abstract class WriteableCharacteristicHandler<TWrite> : BaseCharacteristicHandler
    {


        protected abstract Task<int> InnerWriteAsync(TWrite data, CancellationToken cancellationToken = default);
        protected WriteableCharacteristicHandler(BravodexCharacteristic type, ICharacteristic characteristic) : base(type, characteristic)
        {
        }

        public async Task<int> WriteAsync(TWrite data, CancellationToken cancellationToken = default)
        {
            await CancelAndRecreateTokenSourceAsync();
            using CancellationTokenSource timeoutTaskCancellation = new CancellationTokenSource();

            using Task timeoutTask = Task.Delay((int)TimeSpan.FromSeconds(2).TotalMilliseconds, timeoutTaskCancellation.Token);
            using CancellationTokenSource combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);

            // InnerWriteAsync is called synchronously here, so any work it does before its first
            // await runs before the race begins.
            Task<int> writeTask = InnerWriteAsync(data, combinedTokenSource.Token);


            // If the delay finishes first, an error is logged and CANCEL_CODE (-1) is returned
            // without waiting for the write. Otherwise the delay is cancelled, and the caller gets
            // the write's own code or its exception.
            Task taskDone = await Task.WhenAny(timeoutTask, writeTask);

            if (taskDone == timeoutTask)
            {
                Logger.Singleton.Error(GetType().Name, $"Timeout writing to characteristic");
                return BaseCharacteristicHandler.CANCEL_CODE;
            }
            else
            {
                timeoutTaskCancellation.Cancel();
                return await writeTask;

            }
        }
    }
}
