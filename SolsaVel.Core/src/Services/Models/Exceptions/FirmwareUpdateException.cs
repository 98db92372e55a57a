/*
 * Firmware update failures, all deriving from BluetoothException through the abstract
 * FirmwareUpdateException, so catching either base covers them. Each class overrides Message
 * instead of passing text to the base constructor. Some return a fixed sentence, some return the
 * string given at construction, and the rest compose the text from stored fields each time Message
 * is read. Several classes keep settable properties, so their message can change after the
 * exception is created.
 */
using System.Collections.Generic;

namespace SolsaVel.Core.Services.Models.Exceptions
{
    public abstract class FirmwareUpdateException : BluetoothException { }

    public class FirmwareVersionCompatibilityException : FirmwareUpdateException
    {
        private string _message;
        /// <summary>
        /// Returns the constructor argument unchanged, so a null argument gives a null message.
        /// </summary>
        public override string Message { get => _message; }

        public FirmwareVersionCompatibilityException(string message)
        {
            this._message = message;
        }
    }

    public class ModuleNotPluggedInException : FirmwareUpdateException
    {
        public override string Message { get => "Module must be plugged in before proceeding."; }

        public ModuleNotPluggedInException() { }
    }

    public class InvalidFirmwareImageException : FirmwareUpdateException
    {
        public override string Message { get => "Firmware image is invalid, or cannot be found."; }

        public InvalidFirmwareImageException() { }
    }
    public class FirmwareServiceStateException : FirmwareUpdateException
    {
        private string _message;
        public override string Message { get => _message; }

        public FirmwareServiceStateException(string message)
        {
            this._message = message;
        }
    }

    public class ConnectionStateException : FirmwareUpdateException
    {
        private string _message;
        public override string Message { get => _message; }

        public ConnectionStateException(string message)
        {
            this._message = message;
        }
    }
    public class FetchCalibrationException : FirmwareUpdateException
    {
        public override string Message { get => "Failed to retrieve the latest calibration."; }

        public FetchCalibrationException() { }
    }

    public class SendFirmwareDataException : FirmwareUpdateException
    {
        public override string Message { get => "Error writing firmware data to module."; }

        public SendFirmwareDataException() { }
    }

    public class SendCommandException : FirmwareUpdateException
    {
        public override string Message { get => "Error sending command data to module."; }

        public SendCommandException() { }
    }

    public class UnexpectedFirmwareStatusException : FirmwareUpdateException
    {
        private string[] _expectedStatusCodes;
        private string _actualStatusCode;

        /// <summary>
        /// The codes are joined with commas. For example, expected ["X", "Y"] and actual "Z" read
        /// "... [ X, Y ] Returned status code: Z".
        /// </summary>
        public override string Message { get => $"Unexpected firmware status code was returned. Expected one of the following: [ {string.Join(", ", _expectedStatusCodes)} ] Returned status code: {_actualStatusCode}"; }

        public UnexpectedFirmwareStatusException(string[] expectedStatusCodes, string actualStatusCode)
        {
            this._expectedStatusCodes = expectedStatusCodes;
            this._actualStatusCode = actualStatusCode;
        }
    }
    public class SensorAttemptCountException : FirmwareUpdateException
    {
        public int SensorIndex { get; set; }
        public string SensorType { get; set; }
        public int AttemptLimit { get; set; }

        /// <summary>
        /// The index is stored zero-based but printed one-based. Index 2, type "T" and limit 5 read
        /// "Maximum attempt limit (5) reached for sensor 3(T)".
        /// </summary>
        public override string Message { get => $"Maximum attempt limit ({AttemptLimit}) reached for sensor {SensorIndex+1}({SensorType})"; }

        public SensorAttemptCountException(int sensorIndex, string sensorType, int attemptLimit)
        {
            this.SensorIndex = sensorIndex;
            this.SensorType = sensorType;
            this.AttemptLimit = attemptLimit;
        }
    }

    public class PageAttemptCountException : FirmwareUpdateException
    {
        public int PageIndex { get; set; }
        public int AttemptLimit { get; set; }

        /// <summary>
        /// Same one-based display: page index 0 is reported as page 1.
        /// </summary>
        public override string Message { get => $"Maximum attempt limit ({AttemptLimit}) reached for page {PageIndex + 1}"; }

        public PageAttemptCountException(int pageIndex, int attemptLimit)
        {
            this.PageIndex = pageIndex;
            this.AttemptLimit = attemptLimit;
        }
    }

    public class ConfirmationNotRecievedException : FirmwareUpdateException
    {
        private List<string> _expectedStatusCodes;
        /// <summary>
        /// The property and the message share one list, so replacing or editing it changes the text
        /// produced on the next read.
        /// </summary>
        public List<string> ExpectedStatusCodes { 
            get { return _expectedStatusCodes; } 
            set { _expectedStatusCodes = value; } 
        }

        public override string Message { get => $"Expected status codes not received: {string.Join(", ", _expectedStatusCodes)}"; }

        public ConfirmationNotRecievedException(List<string> expectedStatusCodes)
        {
            this._expectedStatusCodes = expectedStatusCodes;
        }
    }
}
