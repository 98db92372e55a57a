using System;
using System.Globalization;
using System.Linq;
using MvvmCross;
using MvvmCross.Converters;
using Plugin.BLE.Abstractions.Contracts;
using SolsaVel.Core.Controllers;

namespace SolsaVel.Core.Converters
{
    /// <summary>
    /// True when a found device is already one of the account's modules, matched by name as
    /// ICalnoFen.SelectDeviceWithName does.
    /// </summary>
    public class BluetoothDeviceOwnershipBoolValueConverter : MvxValueConverter<IDevice, bool>
    {
        public bool Convert(IDevice device) => Convert(device, typeof(bool), null, CultureInfo.CurrentCulture);

        protected override bool Convert(IDevice value, Type targetType, object parameter, CultureInfo culture)
            => !string.IsNullOrEmpty(value?.Name) && (Mvx.IoCProvider.Resolve<ICalnoFen>().CurrentModules?.Any(m => m.Name == value.Name) ?? false);
    }
}
