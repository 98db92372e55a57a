/*
 * Exception with a fixed message saying a measurement is already in progress.
 */
using System;

namespace SolsaVel.Core.Exceptions
{
    public class MeasurementInProgressException : Exception
    {
        public override string Message => "Measurement is already in progress.";
    }
}
