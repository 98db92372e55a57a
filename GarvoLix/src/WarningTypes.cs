namespace GarvoLix
{
    public class WarningTypes
    {
        /// <summary>
        /// Members take implicit int values in declaration order, starting at 0 with Time, so
        /// PenBounceError is 27; inserting or reordering members renumbers every member after that
        /// point.
        /// </summary>
        public enum WarningTypesEnum
        {
            Time,
            CrashImpact,
            RotationTooFast,
            DitheringHorizontal,
            DitheringOther,
            LowSpeed,
            ExcessPitchRoll,
            ExcessBodyYaw,
            LargeError,
            ShapeCrossover,
            SmallErrorTip,
            SquareUpTip,
            ReqSupportTip,
            Average,
            UnexpectedRotation,
            UnexpectedMovement,
            Summary,
            StartFinishSamePointAutoJoin,
            VeryLargeError,
            CorruptDataAcc,
            CorruptDataGyr,
            Gimbal,
            ChangePathType,
            InvalidSampleTimestamp,
            SaturationAcc,
            SaturationGyr,
            IndoorGPS,
            /// <summary>
            /// Appending new members after this one leaves every existing numeric value unchanged.
            /// </summary>
            PenBounceError,
        }
    }
}
