/*
 * Base for characteristics that push values. StartUpdatesAsync subscribes to the characteristic's
 * ValueUpdated event and asks it to begin notifying. Each notification is turned into TEventArgs
 * by the subclass's ProcessValue and raised as OnValueUpdated. StopUpdatesAsync unsubscribes first
 * and then stops notifications. Both Start and Stop cancel whatever operation held the previous
 * handler token.
 */
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Logging;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    public abstract class NotifiableCharacteristicHandler<TEventArgs> : BaseCharacteristicHandler where TEventArgs : EventArgs
    {
        protected abstract TEventArgs ProcessValue(CharacteristicUpdatedEventArgs e);

        public event EventHandler<TEventArgs> OnValueUpdated;

        /// <summary>
        /// StartUpdatesAsync, StopUpdatesAsync and Dispose all reset this to false, so it must be
        /// set again after starting.
        /// </summary>
        public bool VerboseLoggingEnabled { get; set; } = false;
        protected NotifiableCharacteristicHandler(BravodexCharacteristic type, ICharacteristic characteristic) : base(type, characteristic)
        {
        }

        public override void Dispose()
        {
            VerboseLoggingEnabled = false;
            if (_characteristic != null)
            {
                _characteristic.ValueUpdated -= OnCharacteristicValueUpdated;
            }
            base.Dispose();
        }

        public async Task StartUpdatesAsync(CancellationToken token = default)
        {
            VerboseLoggingEnabled = false;
            if (_characteristic != null)
            {
                // Removing before adding keeps a single subscription when StartUpdatesAsync is
                // called more than once, so each notification is raised once.
                _characteristic.ValueUpdated -= OnCharacteristicValueUpdated;
                _characteristic.ValueUpdated += OnCharacteristicValueUpdated;
            }

            await CancelAndRecreateTokenSourceAsync();
            using CancellationTokenSource combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _cancellationTokenSource.Token);
            Logger.Singleton.Info(GetType().Name, $"Starting Update Async");
            // After Dispose the characteristic is null, and this completes without starting
            // anything.
            await (_characteristic?.StartUpdatesAsync(combinedTokenSource.Token) ?? Task.CompletedTask);
            Logger.Singleton.Info(GetType().Name, $"Started Update Async");

        }

        public async Task StopUpdatesAsync(CancellationToken token = default)
        {
            VerboseLoggingEnabled = false;
            if (_characteristic != null)
            {
                // Unsubscribing before the stop request means notifications that arrive while the
                // request is pending are no longer raised.
                _characteristic.ValueUpdated -= OnCharacteristicValueUpdated;
            }

            await CancelAndRecreateTokenSourceAsync();
            using CancellationTokenSource combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _cancellationTokenSource.Token);
            Logger.Singleton.Info(GetType().Name, $"Stopping Update Async");
            await (_characteristic?.StopUpdatesAsync(combinedTokenSource.Token) ?? Task.CompletedTask);
            Logger.Singleton.Info(GetType().Name, $"Stopped Update Async");
        }

        private void OnCharacteristicValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            if (VerboseLoggingEnabled)
            {
                Logger.Singleton.Info(GetType().Name, $"Recieved notification data of {e.Characteristic?.Value?.Length} bytes");
            }

            // ProcessValue is evaluated only when OnValueUpdated has subscribers, because the
            // null-conditional call skips its arguments otherwise.
            OnValueUpdated?.Invoke(this, ProcessValue(e));
        }
    }
}
