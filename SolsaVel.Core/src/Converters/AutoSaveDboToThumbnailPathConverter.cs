/*
 * Maps an autosaved measurement to the path of its PNG thumbnail, named after the measurement's
 * Name inside the file system's storage folder. Each path is cached by name in a static dictionary
 * shared by every instance, so a repeated name returns the stored path without reading the storage
 * path again.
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
    public class AutoSaveDboToThumbnailPathConverter : MvxValueConverter<AutoSaveMeasurement, string>
    {
        private static Dictionary<string, string> _thumbnailPathCache = new Dictionary<string, string>();

        private IFileSystem _fileSystem;
        private IFileSystem FileSystem => _fileSystem ?? (_fileSystem = Mvx.IoCProvider.Resolve<IFileSystem>());

        protected override string Convert(AutoSaveMeasurement value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or an empty name gives an empty string, and nothing is added to the
            // cache.
            if (value == null || string.IsNullOrEmpty(value.Name)) return string.Empty;

            string filename = value.Name;
            if (_thumbnailPathCache.ContainsKey(filename))
                return _thumbnailPathCache[filename];

            string thumbnailName = filename + ".png";
            string filepath = Path.Combine(FileSystem.StoragePath, thumbnailName);
            _thumbnailPathCache.Add(filename , filepath);
            return filepath;
        }
    }
}
