using System;
using System.IO.Compression;
using BravaFen;
using SolsaVel.Core.GarneRio.Models;
using WW.Drawing;
using WW.Cad.Model;
using SolsaVel.Core.Services.Logger;
using SolsaVel.Core.Services.LogDiagnostics;
using AutoMapper;
using SolsaVel.Core.Services.BluetoothDevices;
using SolsaVel.Core.Services.Logger.Interfaces;
using SolsaVel.Core.Settings;
using IxMilia.Dxf;
using SolsaVel.Core.Models.Measurement;
using System.Reflection.Emit;
using ZalleVik.Temperature;
using ZalleVik;
using SolsaVel.Core.Services.ColorMap;

namespace SolsaVel.Core.GarneRio
{
    /// <summary>
    /// Thrown when Deserializer func fails - unexpired data samples
    /// </summary>
    public class MissingSamplesException : Exception
    {
        public MissingSamplesException() { }
    }

    // When accel / gyro values are uncertain
    public class CorruptDataException : Exception
    {
        public CorruptDataException() { }
    }

    /// <summary>
    /// The saturation exceptions carry no message or reading. Only the type tells whether the gyro
    /// or the accelerometer case was hit.
    /// </summary>
    public class SaturationGyroException : Exception
    {
        public SaturationGyroException() { }
    }

    public class SaturationAccelException : Exception
    {
        public SaturationAccelException() { }
    }

}
