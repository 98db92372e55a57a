/*
 * Hands out a fresh random GUID on each call to identify a measurement.
 */
using System;
using System.Numerics;
using System.Net.Http.Json;
using System.Net.Http;
using Newtonsoft.Json;

namespace SolsaVel.Core.Utilities
{
    public static class MeasurementUtilities
    {
        public static Guid GenerateMeasurementId()
        {
            return Guid.NewGuid();
        }
    }
}
