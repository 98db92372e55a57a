/*
 * Base for characteristics read on demand. ReadAsync and ReadStringAsync each cancel the handler's
 * previous operation and link the caller's token with a fresh handler token. They pass the
 * combined token to the subclass's InnerReadAsync or InnerReadStringAsync, which do the actual
 * read and parsing.
 */
using SolsaVel.Core.Bluetooth.Models;
using Plugin.BLE.Abstractions.Contracts;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    public abstract class ReadableCharacteristicHandler<TRead> : BaseCharacteristicHandler
    {
        protected abstract Task<TRead> InnerReadAsync(CancellationToken cancellationToken = default);

        protected abstract Task<string> InnerReadStringAsync(CancellationToken cancellationToken = default);

        protected ReadableCharacteristicHandler(BravodexCharacteristic type, ICharacteristic characteristic) : base(type, characteristic)
        {
        }

        public async Task<TRead> ReadAsync(CancellationToken cancellationToken = default)
        {
            await CancelAndRecreateTokenSourceAsync();
            using CancellationTokenSource combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);
            // The linked source lives until this await finishes, so either the caller's cancel or
            // a later operation on this handler can stop the inner read.
            return await InnerReadAsync(combinedTokenSource.Token);
        }
        public async Task<string> ReadStringAsync(CancellationToken cancellationToken = default)
        {
            await CancelAndRecreateTokenSourceAsync();
            using CancellationTokenSource combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);
            return await InnerReadStringAsync(combinedTokenSource.Token);
        }
    }
}
