/*
 * Carries one calibration record for a module: the result text, the raw accelerometer and
 * gyroscope data as strings, their processing times and scores, the processor details and an error
 * message, and the record's ids and timestamps. It is the Result payload of
 * CalibrationResponseModel.
 */
using System;

using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Models
{
    public class CalibrationModel
    {
        [JsonProperty("calib_result")]
        public string CalibrationResult { get; set; }

        [JsonProperty("accel_data")]
        public string AccelData { get; set; }

        [JsonProperty("gyro_data")]
        public string GyroData { get; set; }

        [JsonProperty("module_id")]
        public int ModuleId { get; set; }

        /// <summary>
        /// This is a non-nullable int, so an absent key leaves 0, and a JSON null makes Newtonsoft
        /// throw during deserialization.
        /// </summary>
        [JsonProperty("picked_up_status")]
        public int PickedUpStatus { get; set; }

        [JsonProperty("accel_process_seconds")]
        public double AccelProcessSeconds { get; set; }

        [JsonProperty("gyro_process_seconds")]
        public double GyroProcessSeconds { get; set; }

        [JsonProperty("name_of_machine_processing")]
        public string NameOfMachineProcessing { get; set; }

        [JsonProperty("error_message")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// This is non-nullable, so an absent key leaves DateTime.MinValue and a JSON null throws.
        /// The same holds for CreatedAt and UpdatedAt below.
        /// </summary>
        [JsonProperty("last_time_processed")]
        public DateTime TimeLastProcessed { get; set; }

        [JsonProperty("gyro_data_id")]
        public int GyroDataId { get; set; }

        [JsonProperty("acc_data_id")]
        public int AccelDataId { get; set; }

        [JsonProperty("accel_score")]
        public double AccelScore { get; set; }

        [JsonProperty("gyro_score")]
        public double GyroScore { get; set; }

        [JsonProperty("processor_version")]
        public string ProcessorVersion { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }
    }
}
