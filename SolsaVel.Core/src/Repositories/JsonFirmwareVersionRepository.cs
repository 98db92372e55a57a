/*
 * Reads the available firmware versions from a JSON file embedded in this assembly, opening and
 * deserializing it again on every call with no caching.
 */
using SolsaVel.Core.Repositories.Interfaces;
using SolsaVel.Core.Services.Models.Firmware;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.Repositories
{
    public class JsonFirmwareVersionRepository : IFirmwareVersionRepository
    {
        /// <summary>
        /// Manifest resource name that must match the embedded resource exactly; if it doesn't, the
        /// stream is null and an empty list is returned.
        /// </summary>
        private readonly string ResourcePath = "SolsaVel.Core.Assets.FirmwareUpdates.FirmwareVersions.json";
        public async Task<List<FirmwareVersion>> GetAvailableFirmwareVersionsAsync(CancellationToken token)
        {
            return await ParseFirmwareVersionsAsync(token);
        }

        private async Task<List<FirmwareVersion>> ParseFirmwareVersionsAsync(CancellationToken token)
        {
            var assembly = typeof(JsonFirmwareVersionRepository).GetTypeInfo().Assembly;
            await using Stream? stream = assembly.GetManifestResourceStream(ResourcePath);

            if (stream == null)
            {
                return new List<FirmwareVersion>();
            }

            using var reader = new StreamReader(stream);

            // Property names match regardless of case, and enums are read from their string names,
            // so the JSON may spell enum values as names.
            var options = new JsonSerializerOptions(JsonSerializerDefaults.General);
            options.PropertyNameCaseInsensitive = true;
            options.Converters.Add(new JsonStringEnumConverter());

            // If the JSON content is the literal null, the result is null rather than an empty
            // list.
            return await JsonSerializer.DeserializeAsync<List<FirmwareVersion>>(stream, options, token);
        }
    }
}
