/*
 * Wraps the device compass so that subscribers get the current magnetic heading together with a
 * user-set datum reference through ReadingChanged. Start subscribes OnReadingChanged and starts
 * the sensor, and each sensor reading stores the heading and republishes it. SampleDatumReference,
 * LockDatumReference and UnlockDatumReference move the datum relative to that stored heading, and
 * each one also raises ReadingChanged. Start should run first: until a reading arrives, the stored
 * heading is 0 from the constructor or from the reset in Start.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Tracking;
using System;
using System.Linq;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.Services.Essentials
{
	public class CompassService : ICompassService
	{
		private readonly IAnalyticsService _analyticsService;
		/// <summary>
		/// The heading that displayed alignment is measured against. It is 0 (magnetic north) after
		/// Start and shifted by Sample/Unlock.
		/// </summary>
		private double _datumReference;
		/// <summary>
		/// Heading captured by LockDatumReference, used by UnlockDatumReference to shift the datum
		/// by the movement since the lock.
		/// </summary>
		private double _lockedDatumReference;
		private double _currentMagneticNorth;

		public CompassService(IAnalyticsService analyticsService)
		{
			_analyticsService = analyticsService;
			_datumReference = 0.0;
			_lockedDatumReference = 0.0;
			_currentMagneticNorth = 0.0;
		}

		public bool IsMonitoring =>
			Compass.Default.IsMonitoring;

		/// <summary>
		/// The developer setting forces false even on hardware with a compass, which lets the
		/// unsupported path be exercised.
		/// </summary>
		public bool IsSupported
			=> !DeveloperSettings.SimulateDeviceCompassDisabled
			&& Compass.Default.IsSupported;

		/// <summary>
		/// A settable delegate property, not an event, so assigning it replaces any handler already
		/// attached.
		/// </summary>
		public EventHandler<CompassAlignmentData> ReadingChanged { get; set; }

		public bool Start()
		{
			try
			{
				if (!IsSupported)
					throw new FeatureNotSupportedException();

				// Returning early avoids subscribing OnReadingChanged twice and keeps the current
				// datum, since the reset below is skipped.
				if (IsMonitoring)
					return true;

				_datumReference = 0.0; //Initially measure from magnetic north.
				_currentMagneticNorth = 0.0;

				// On iOS the subscription and start run through the main thread and the returned
				// task is not awaited, so Start returns before they run, and an exception thrown
				// there does not reach the catch blocks.
				if (OperatingSystem.IsIOS())
				{
					MainThread.InvokeOnMainThreadAsync(() =>
					{
						Compass.Default.ReadingChanged += OnReadingChanged;
						Compass.Default.Start(SensorSpeed.Game);
					});
				}
				else
				{
					Compass.Default.ReadingChanged += OnReadingChanged;
					// The second argument turns on MAUI's low-pass filter for this non-iOS path.
					Compass.Default.Start(SensorSpeed.UI, true);
				}

				Logger.Singleton.Info(nameof(CompassService), "Compass started");
				_analyticsService.Track(AnalyticsConstants.SystemEvents.CompassStarted,
					(AnalyticsConstants.Properties.CompassSensor, AnalyticsConstants.Properties.CompassSensorIos));

				return true;
			}
			catch (FeatureNotSupportedException)
			{
				Logger.Singleton.Warn(nameof(CompassService), "Compass not supported on device");
				_analyticsService.Track(AnalyticsConstants.SystemEvents.CompassUnsupported);
				return false;
			}
			catch (Exception ex)
			{
				_analyticsService.Track(AnalyticsConstants.SystemEvents.CompassFailure);
				Logger.Singleton.Error(nameof(CompassService), $"Error starting compass -> {ex.Message}");
				Logger.Singleton.LogSilentException(ex);
				return false;
			}
		}

		public void Stop()
		{
			try
			{
				// When unsupported, Stop only logs a warning and never touches the sensor.
				if (!IsSupported)
					throw new FeatureNotSupportedException();

				Compass.Default.Stop();
				Compass.Default.ReadingChanged -= OnReadingChanged;
				Logger.Singleton.Info(nameof(CompassService), "Compass stopped");
			}
			catch (FeatureNotSupportedException)
			{
				Logger.Singleton.Warn(nameof(CompassService), "Compass not supported on device");
			}
			catch (Exception ex)
			{
				Logger.Singleton.Error(nameof(CompassService), $"Error stopping compass -> {ex.Message}");
				Logger.Singleton.LogSilentException(ex);
			}
		}

		/// <summary>
		/// Makes the current heading the new datum, so a heading of 72 becomes the zero point for
		/// later readings.
		/// </summary>
		public void SampleDatumReference()
		{
			_datumReference = _currentMagneticNorth;
			ReadingChanged?.Invoke(this, new CompassAlignmentData(_currentMagneticNorth, _datumReference));
		}

		public void LockDatumReference()
		{
			_lockedDatumReference = _currentMagneticNorth;
			ReadingChanged?.Invoke(this, new CompassAlignmentData(_currentMagneticNorth, _datumReference));
		}

		/// <summary>
		/// Shifts the datum by how far the heading moved since the lock: datum 10, locked at 30,
		/// now 50 gives 10 + (50 - 30) = 30. The sum is not wrapped, so datum 350, lock 10, now 40
		/// gives 380.
		/// </summary>
		public void UnlockDatumReference()
		{
			_datumReference += _currentMagneticNorth - _lockedDatumReference;
			ReadingChanged?.Invoke(this, new CompassAlignmentData(_currentMagneticNorth, _datumReference));
		}

		/// <summary>
		/// Passes the compass's sender through, while the datum methods pass this service as
		/// sender.
		/// </summary>
		private void OnReadingChanged(object sender, CompassChangedEventArgs args)
		{
			_currentMagneticNorth = args.Reading.HeadingMagneticNorth;
			ReadingChanged?.Invoke(sender, new CompassAlignmentData(_currentMagneticNorth, _datumReference));
		}
	}
}
