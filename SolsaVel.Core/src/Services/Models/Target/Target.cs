/*
 * Observable 2D point with a radius, radius size, unit and index for data binding; the setters
 * raise property-changed through MvvmCross. It converts implicitly to and from
 * System.Numerics.Vector2 for distance math. SetUnit switches the unit and rescales the stored
 * coordinates through SettingOutConversionHelper.
 */
using SolsaVel.Core.Settings;
using MvvmCross.ViewModels;
using System;
using System.Numerics;
using WW.Math;

namespace SolsaVel.Core.Services.Models.Target
{
    public class Target : MvxNotifyPropertyChanged
    {
        float _x;
        float _y;
        float _radius;
        RadiusSize _radiusSize;
        MeasuringUnitsSettings.SettingOutUnits _unit;
        int _index;
        public float X
        {
            get { return _x; }
            set
            {
                SetProperty(ref _x, value);
            }
        }
        public float Y
        {
            get { return _y; }
            set
            {
                SetProperty(ref _y, value);
            }
        }
        public float Radius
        {
            get { return _radius; }
            set
            {
                SetProperty(ref _radius, value);
            }
        }
        public RadiusSize RadiusSize
        {
            get { return _radiusSize; }
            set
            {
                SetProperty(ref _radiusSize, value);
            }

        }
        public MeasuringUnitsSettings.SettingOutUnits Unit
        {
            get { return _unit; }
            set
            {
                SetProperty(ref _unit, value);
            }

        }

        public static implicit operator Vector2(Target target) => new Vector2(target.X, target.Y);
        /// <summary>
        /// Converting from a Vector2 sets only X and Y; Radius, RadiusSize, Unit and Index keep
        /// their defaults.
        /// </summary>
        public static implicit operator Target(Vector2 vector) => new Target { X = vector.X, Y = vector.Y };
        /// <summary>
        /// Euclidean length of the difference, so (0,0) to (3,4) gives 5. Both targets go through
        /// the implicit Vector2 conversion, and their units are not checked.
        /// </summary>
        public float DistanceTo(Target t) => ((Vector2)t - this).Length();

        /// <summary>
        /// Index raises PropertyChanged on every set, even when the value is unchanged, unlike the
        /// SetProperty-based properties.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                RaisePropertyChanged(() => Index);
            }
        }

        public void SetUnit(MeasuringUnitsSettings.SettingOutUnits unit, bool notifyPropertiesChanged = true)
        {
            if (Unit != unit)
            {
                // Unit is assigned before the branch, so the branch tests the new unit. Switching
                // to Metres runs MetersToFeet on the current X and Y, and any other unit runs
                // FeetToMeters.
                Unit = unit;
                if(Unit == MeasuringUnitsSettings.SettingOutUnits.Metres)
                {
                    // Writing the backing fields bypasses SetProperty, so no notification fires
                    // here; the calls below cover X and Y. Radius is not rescaled.
                    _x = Core.ViewModels.Measurement.SettingOut.SettingOutConversionHelper.MetersToFeet(X);
                    _y = Core.ViewModels.Measurement.SettingOut.SettingOutConversionHelper.MetersToFeet(Y);
                }
                else
                {
                    _x = Core.ViewModels.Measurement.SettingOut.SettingOutConversionHelper.FeetToMeters(X);
                    _y = Core.ViewModels.Measurement.SettingOut.SettingOutConversionHelper.FeetToMeters(Y);
                }
            }
            // With true, the notifications fire even when the unit did not change. With false, X
            // and Y may change silently, and bindings keep stale values until notified.
            if(notifyPropertiesChanged)
            {
                RaisePropertyChanged(() => X);
                RaisePropertyChanged(() => Y);
                RaisePropertyChanged(() => Radius);
                RaisePropertyChanged(() => RadiusSize);
            }
        }
    }
}
