/*
 * Holds one warning raised against a measured point: its type, severity level, timestamp, summary
 * counts, occurrence count and the part of the interval it falls in. ClassifyPeriod splits a
 * begin–end interval into a Launch window at the start, a Landing window at the end and Flight in
 * between. UpdatePeriod applies that split to the stored Timestamp, so Timestamp has to be set
 * before it is called. The PointID setter also remembers the first ID assigned, and
 * NormalizeWarningType folds some raw type values into other types.
 */
using System;
using System.Linq;


namespace BravaFen
{
    public class BravodexWarning
    {
        public BravodexWarning()
        {
        }

        internal int PointIdValue;


        public BravodexWarningType WarningType;
        public BravodexWarningPeriod Period;
        /// <summary>
        /// Returns NA outside [begin, end]. Each end window is 30% of the interval, capped at 1.
        /// For begin 0 and end 2 the window is 0.6, so ts 0.5 is Launch, 1.5 is Landing and 1.0 is
        /// Flight. For begin 0 and end 10 the window is 1. When begin equals end the window is 0
        /// and ts equal to begin is Launch, because Launch is tested first.
        /// </summary>
        internal static BravodexWarningPeriod ClassifyPeriod(double begin, double end, double ts)
        {
            if (ts < begin) return BravodexWarningPeriod.NA;
            if (ts > end) return BravodexWarningPeriod.NA;

            double LEFRACTION = 0.3;
            double LETIME = 1;

            double period = Math.Min((end - begin) * LEFRACTION, LETIME);

            if (ts >= begin && ts <= begin + period) return BravodexWarningPeriod.Launch;
            if (ts <= end & ts >= end - period) return BravodexWarningPeriod.Landing;

            return BravodexWarningPeriod.Flight;
        }


        bool _FromSpecificResult = false;
        public bool FromSpecificResult
        {
            get => _FromSpecificResult;
            internal set
            {
                _FromSpecificResult = value;
            }
        }


        /// <summary>
        /// The first assignment also copies the value into FirstPointId, because that field starts
        /// at -1; later assignments change only PointID. Assigning 5 then 8 leaves FirstPointId at
        /// 5 and PointID at 8. Writing PointIdValue directly skips this bookkeeping.
        /// </summary>
        public int PointID
        {
            get => PointIdValue;

            set
            {
                PointIdValue = value;

                if (FirstPointId < 0)
                {
                    FirstPointId = value;
                }
            }
        }

        internal int FirstPointId = -1;


        private int _numTip = 0;
        private int _numWarning = 0;
        private int _numError = 0;

        public int LevelDetail;
        public double Timestamp;
        public int Step;
        public WarningLevel Level;
        public int SummaryNumTips
        {
            get => _numTip;
            internal set { _numTip = value; }
        }
        public int SummaryNumWarnings
        {
            get => _numWarning; internal set { _numWarning = value; }
        }
        public int SummaryNumErrors
        {
            get => _numError;
            internal set { _numError = value; }
        }
        private string warningStr = string.Empty;
        public string SummaryString
        {
            get => warningStr;
            set { warningStr = value; }
        }
        private int _Occurrences = 1;

        public int Occurrences
        {
            get => _Occurrences;
            set
            {
                _Occurrences = value;
            }
        }

        /// <summary>
        /// Raw values 3 to 7 become CrashImpact, ShapeCrossover, UnexpectedMovement,
        /// UnexpectedRotation and Average, and every other value is kept. The target values 1, 9,
        /// 15, 14 and 13 all lie outside 3 to 7, so a second call changes nothing.
        /// </summary>
        internal void NormalizeWarningType()
        {
            switch ((int)WarningType)
            {
                case 3:
                    WarningType = BravodexWarningType.CrashImpact;
                    break;
                case 4:
                    WarningType = BravodexWarningType.ShapeCrossover;
                    break;
                case 5:
                    WarningType = BravodexWarningType.UnexpectedMovement;
                    break;
                case 6:
                    WarningType = BravodexWarningType.UnexpectedRotation;
                    break;
                case 7:
                    WarningType = BravodexWarningType.Average;
                    break;
            }

        }

        internal void UpdatePeriod(double TPFL0, double TPFL1)
        {
            Period = ClassifyPeriod(TPFL0, TPFL1, Timestamp);
        }

        /// <summary>
        /// Time has the implicit value 0. The explicit numbers matter because NormalizeWarningType
        /// switches on them.
        /// </summary>
        public enum BravodexWarningType
        {
            Time,
            CrashImpact = 1,
            RotationTooFast = 2,
            DitheringHorizontal = 3,
            DitheringOther = 4,
            LowSpeed = 5,
            ExcessPitchRoll = 6,
            ExcessBodyYaw = 7,
            LargeError = 8,
            ShapeCrossover = 9,
            SmallErrorTip = 10,
            SquareUpTip = 11,
            ReqSupportTip = 12,
            Average = 13,
            UnexpectedRotation = 14,
            UnexpectedMovement = 15,
            Summary = 16,
            StartFinishSamePointAutoJoin = 17,
            VeryLargeError = 18,
            CorruptDataAcc = 19,
            CorruptDataGyr = 20,
            Gimbal = 21,
            ChangePathType = 22,
        }


        public static class BravodexWarningDetail { public const int PointedAtTarget = 4; }

        public enum BravodexWarningPeriod
        {
            NA, // Not Applicable
            Launch,
            Landing,
            Flight
        }

        public enum WarningLevel
        {
            Tip,
            Warning,
            Error,
            None // Used for summary strings.
        }
    }
}
