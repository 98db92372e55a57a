using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Api.Requests;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Repositories.Interfaces;
using SolsaVel.Core.Services;

namespace SolsaVel.Core.Repositories
{
    /// <summary>
    /// Fetches a device's calibration from the API. Row i of the sensor data is accelerometer row i
    /// followed by gyro row i. Any failure gives null.
    /// </summary>
    public class CalibrationRepository : ICalibrationRepository
    {
        private readonly IApiService _apiService;

        public CalibrationRepository(IApiService apiService)
        {
            _apiService = apiService;
        }

        public async Task<Services.Models.Firmware.Calibration> GetCalibrationAsync(string serialNumber, string macAddress, CancellationToken token)
        {
            var request = new GetCalibrationRequest { SerialNumber = serialNumber, MacAddress = macAddress };
            var response = await _apiService.MakeRequestAsync<GetCalibrationRequest, CalibrationResponseModel>(request, token);
            var model = response.Data?.Result?.Result;
            if (!response.Success || response.Data.Status != 1 || model == null)
            {
                Logger.Singleton.Error(nameof(CalibrationRepository), $"No calibration for {serialNumber}: {response.Data?.Warning ?? response.Message}");
                return null;
            }

            try
            {
                var accel = JsonConvert.DeserializeObject<double[][]>(model.AccelData);
                var gyro = JsonConvert.DeserializeObject<double[][]>(model.GyroData);
                return new Services.Models.Firmware.Calibration { SensorData = accel.Zip(gyro, (a, g) => a.Concat(g).ToArray()).ToArray() };
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(CalibrationRepository), $"Unreadable calibration for {serialNumber} - {ex.Message}");
                return null;
            }
        }
    }
}
