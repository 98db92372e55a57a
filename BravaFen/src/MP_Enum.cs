using System;

namespace BravaFen
{
    #region enums

    /// <summary>
    /// ACCEL is zero, so it is the default value of this enum.
    /// </summary>
    public enum SensorType
    {
        ACCEL = 0,
        GYRO = 1,
        MAG = 2
    }
    
    public enum ProjectionModeEnum
    {
        PlanView = 0,
        BestFitPlane = 1,
        Free3D = 2
    }

    /// <summary>
    /// Numbers run 0 to 10 without gaps, with the waiting states first, then calculating, complete
    /// and Error last.
    /// </summary>
    public enum StatusFlag
    {
        Waiting_for_valid_first_location = 0,   // Waiting for valid first location
        Waiting_to_start_moving = 1,            // Waiting for you to start moving
        Waiting_to_restart_moving = 2,          // Waiting you to restart moving
        Waiting_for_valid_pause_location = 3,   // Waiting for you to get to a valid pause location
        Waiting_for_valid_second_location = 4,  // Waiting for you to get to a valid second location
        Waiting_for_valid_calibration_location = 5,  //waiting for calibration location
        Calculating_paused_measurement = 6,     // Calculating paused measurement result
        Calculating_measurement = 7,            // Calculating measurement result
        Measurement_complete = 8,               // Measurement result available
        Calibration_data_complete = 9,
        Error = 10                              // Error
    };

    /// <summary>
    /// Explicit numbers 0 to 25 without gaps; new modes should take the next free value so existing
    /// numbers keep their meaning.
    /// </summary>
    public enum BravodexModes
    {
        Calibration = 0,
        Object = 1,
        Space = 2,
        AngleLines = 3,
        AngleSurfaces = 4,
        HeightDiff = 5,
        Gradient = 6,
        GradientDist = 7,
        HLevel = 8,
        VLevel = 9,
        HLevelDist = 10,
        VLevelDist = 11,
        RiseRun = 12,
        Piperun = 13,
        Circle = 14,
        Arc = 15,
        Thickness = 16,
        Area2D = 17,
        Volume3D = 18,
        Points3D = 19,
        Layout = 20,
        DigitalLevel = 21,
        IrregularShape = 22,
        Polygon = 23,
        IrregularCurveLength = 24,
        Trajectory3D = 25,
        NotSet = -1
    }

    public enum BravodexOrientationView
    {
        PlanView = 0,
        SideView = 1,
        GradientView = 2,
        AngleBetweenLines = 3,
        AngleBetweenSurfaces = 4
    }

    /// <summary>
    /// Members have no explicit values, so each takes its position from zero; inserting or
    /// reordering members changes the numbers of all later ones.
    /// </summary>
    public enum BravodexSpecificResultTypesEnum
    {
        PolygonArea,
        RectangleArea,
        RectangleAreaAuto,
        Volume,
        Gradient,
        Circle,
        Angular,
        Perpendicular,
        P2P,
        E2E,
        Space,
        Height,
        Piperun,
        Levels,
        Calibration,
        PitchRoll,
        VolumeAuto
    };

    /// <summary>
    /// NA is zero, so an uninitialized field or default(StationaryEnum) reads as NA rather than
    /// Moving.
    /// </summary>
    public enum StationaryEnum
    {
        NA = 0,
        Moving = 1,
        NearStationary = 2,
        Stationary = 3
    }

    #endregion
}
