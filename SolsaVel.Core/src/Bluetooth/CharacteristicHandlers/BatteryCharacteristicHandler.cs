/*
 * Reads the battery characteristic once and turns the bytes into a battery event, chosen by the
 * SKU taken from the characteristic Id. The raw read is checked for cancellation, a null buffer
 * and a non-zero result code before parsing. BravodexOne builds the voltage straight from the
 * first two bytes. BravodexTwo first takes the USB and charging flags out of the high byte.
 */
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Logging;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    public class BatteryCharacteristicHandler : ReadableCharacteristicHandler<IBluetoothBatteryEvent>
    {
        private const double BatteryFormatConstant = 0.001;
        /// <summary>
        /// Used with the byte Get and Set extensions to read and clear the USB and charging flags
        /// in the high byte of BravodexTwo data.
        /// </summary>
        private const int UsbMask = 7;
        private const int ChargeMask = 6;

        /// <summary>
        /// Consulted only for BravodexTwo SKUs; it selects the BravodexOnePointFive event, which
        /// keeps BravodexOne thresholds.
        /// </summary>
        public bool IsBravodexOnePointFive { get; init; } = false;

        public BatteryCharacteristicHandler(ICharacteristic characteristic) : base(BravodexCharacteristic.Battery, characteristic)
        {

        }

        protected override async Task<IBluetoothBatteryEvent> InnerReadAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                (byte[] data, int result) = await _characteristic.ReadAsync(cancellationToken);

                // Checked again after the await, so a cancel that arrives during the read ends in
                // the OperationCanceledException branch.
                cancellationToken.ThrowIfCancellationRequested();

                if (data == null)
                {
                    throw new Exception("Battery read data returned null bytes.");
                }

                // A non-zero read result becomes an exception, which the general catch logs and
                // rethrows.
                if (result != 0)
                {
                    throw new Exception($"Battery Read returned unexpected error code {result}");
                }

                switch (_sku)
                {
                    case BluetoothConstants.BravodexSku.BravodexOne:
                        return new BravodexOneBluetoothBatteryEvent(DataFormatHelpers.MakeDoubleFromInt16(data[1], data[0], BatteryFormatConstant));

                    case BluetoothConstants.BravodexSku.BravodexTwo:
                        // The USB flag, the charging flag and the one cleared by Set(5, false) are
                        // removed from the high byte before it is joined with data[0], so none of
                        // them count toward the voltage.
                        byte msb = data[1];
                        var isUsbConnected = msb.Get(UsbMask);
                        var isCharging = msb.Get(ChargeMask);
                        msb = msb.Set(UsbMask, false).Set(ChargeMask, false).Set(5, false);

                        if (IsBravodexOnePointFive)
                            return new BravodexOnePointFiveBluetoothBatteryEvent(DataFormatHelpers.MakeDoubleFromInt16(msb, data[0], BatteryFormatConstant), isCharging, isUsbConnected);

                        return new BravodexTwoBluetoothBatteryEvent(DataFormatHelpers.MakeDoubleFromInt16(msb, data[0], BatteryFormatConstant), isCharging, isUsbConnected);

                    default:
                        // This ArgumentException is caught just below, then logged and rethrown
                        // like any other parse error.
                        throw new ArgumentException($"Unknown SKU {_sku} - don't know how to parse Battery data. Battery data received is {data}");
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged as a warning and swallowed, so the method returns null
                // instead of throwing, and ReadAsync callers must handle a null event.
                Logger.Singleton.Warn(nameof(BatteryCharacteristicHandler), "Battery read request was cancelled");
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(BatteryCharacteristicHandler), $"Error fetching battery level -> {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
                throw;
            }
            return null;
        }

        protected override async Task<string> InnerReadStringAsync(CancellationToken cancellationToken = default)
        {
            IBluetoothBatteryEvent batteryVoltage = await InnerReadAsync(cancellationToken);
            // Calls InnerReadAsync directly, so the token is not recreated a second time. A null
            // event from a cancelled read still gives a string, with no number before the unit. A
            // voltage of 3.7 formats as "3.70 V" in a culture that uses a dot separator.
            return $"{batteryVoltage?.Voltage:N2} V";
        }
    }
}
