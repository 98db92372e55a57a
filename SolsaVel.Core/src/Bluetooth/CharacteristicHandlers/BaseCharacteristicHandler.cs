/*
 * Shared base for handlers that each wrap one BLE characteristic. It records the characteristic,
 * its Id and the SKU that Sku() derives from that Id. It also owns one cancellation source, which
 * the read, write and notification subclasses replace before each operation, so a new operation
 * cancels the previous one. Dispose cancels that source, releases the characteristic and leaves
 * both fields null.
 */
using Plugin.BLE.Abstractions.Contracts;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Logging;
using MvvmCross.Base;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Bluetooth.Services;

namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    public abstract class BaseCharacteristicHandler : IDisposable
    {
        /// <summary>
        /// WriteAsync in the writeable subclass returns this when its two-second timeout finishes
        /// before the write.
        /// </summary>
        public readonly static int CANCEL_CODE = -1;
        public readonly static int SUCCESS_CODE = 0;

        public Guid Id;
        protected readonly BravodexCharacteristic _type;
        protected readonly BluetoothConstants.BravodexSku _sku;
        protected ICharacteristic _characteristic;        
        protected CancellationTokenSource _cancellationTokenSource;

        protected BaseCharacteristicHandler(BravodexCharacteristic type,
            ICharacteristic characteristic)
        {
            Id = characteristic.Id;
            _type = type;
            _sku = characteristic.Id.Sku();
            _characteristic = characteristic;
        }

        public BluetoothConstants.BravodexSku Sku => _sku;

        public virtual void Dispose()
        {
            Logger.Singleton.Info(GetType().Name, "Disposing");

            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;

            _characteristic?.DisposeIfDisposable();
            _characteristic = null;
        }

        protected async Task CancelAndRecreateTokenSourceAsync()
        {
            // Waits for the previous token to be cancelled before disposing it. When no source
            // exists yet, as on first use or after Dispose, it only creates a new one.
            var cancelTask = _cancellationTokenSource?.CancelAsync() ?? Task.CompletedTask;
            await cancelTask;
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource =  new CancellationTokenSource();
        }
    }
}
