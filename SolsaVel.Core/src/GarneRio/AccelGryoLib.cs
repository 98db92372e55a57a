using System;
using System.IO.Compression;
using BravaFen;
using SolsaVel.Core.GarneRio.Models;
using WW.Drawing;
using WW.Cad.Model;
using AutoMapper;
using SolsaVel.Core.Settings;
using IxMilia.Dxf;
using System.Reflection.Emit;
using ZalleVik;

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
