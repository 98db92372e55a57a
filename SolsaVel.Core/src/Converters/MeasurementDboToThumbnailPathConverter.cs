/*
 * Maps a stored measurement to the path of its PNG thumbnail, named after its ID inside the file
 * system's storage folder. Each path is cached by ID in a static dictionary shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Services;
using MvvmCross;
using MvvmCross.Converters;

namespace SolsaVel.Core.Converters
{
    public class MeasurementDboToThumbnailPathConverter : MvxValueConverter<Measurement, string>
    {
        private static Dictionary<int, string> _thumbnailPathCache = new Dictionary<int, string>();

        private IFileSystem _fileSystem;
        private IFileSystem FileSystem => _fileSystem ?? (_fileSystem = Mvx.IoCProvider.Resolve<IFileSystem>()); 

        protected override string Convert(Measurement value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;

            // A null ID falls back to 0, so every measurement without an ID maps to the same
            // "0.png" path and cache entry.
            int measurementId = value.ID ?? 0;
            if(_thumbnailPathCache.ContainsKey(measurementId))
                return _thumbnailPathCache[measurementId];

            string thumbnailName = $"{measurementId}.png";
            string filepath = Path.Combine(FileSystem.StoragePath, thumbnailName);
            _thumbnailPathCache.Add(measurementId, filepath);
            return filepath;
        }
    }
}
