using System.Collections.Generic;
using SytaRia.Model.Enums;
using SytaRia.Model.Outputs.Walls;

namespace SytaRia.Settings
{
    /// <summary>
    /// Every setting is static and shared across the whole process; the setters apply no range
    /// checks.
    /// </summary>
    public static class FloorPlanSettings
    {
        // Compliance Settings: Limits floor plan to "reasonable size".
        private static bool _complianceEnabled = false;
        public static bool ComplianceEnabled
        {
            get => _complianceEnabled;
            set => _complianceEnabled = value;
        }

        /// <summary>
        /// This is a public mutable field, not a property, and is centred on 180 with ±5 either
        /// side.
        /// </summary>
        public static (float Min, float Max) FinalApproachAngleWindow = (175, 185);

        private static float _interiorWallThickness = 0.14f;

        public static float InteriorWallThickness
        {
            get => _interiorWallThickness;
            set => _interiorWallThickness = value;
        }

        private static float _exteriorWallThickness = 0.14f;

        public static float ExteriorWallThickness
        {
            get => _exteriorWallThickness;
            set => _exteriorWallThickness = value;
        }

        /// <summary>
        /// Used to determine when a computed feature no longer matches the initial gesture.
        /// </summary>
        private static float _maximumIntrusionThreshold = InteriorWallThickness + 0.02f;
        /// <summary>
        /// The backing field is computed once at type initialization: 0.14 + 0.02 = 0.16. Setting
        /// InteriorWallThickness later leaves it unchanged. It also relies on
        /// _interiorWallThickness being declared above it; if it moves after that field, it reads 0
        /// and becomes 0.02.
        /// </summary>
        public static float MaximumIntrusionThreshold
        {
            get => _maximumIntrusionThreshold;
            set => _maximumIntrusionThreshold = value;
        }

        private static float _featureAngularThreshold = 10f;
        public static float FeatureAngularThreshold
        {
            get => _featureAngularThreshold;
            set => _featureAngularThreshold = value;
        }

        private static float _maximumOpeningThreshold = 0.3f; // If they both come from the same gesture and at least one of the points is ignored
        public static float MaximumOpeningThreshold
        {
            get => _maximumOpeningThreshold;
            set => _maximumOpeningThreshold = value;
        }

        private static float _singleWallWidthThreshold = 0.4f;
        public static float SingleWallWidthThreshold
        {
            get => _singleWallWidthThreshold;
            set => _singleWallWidthThreshold = value;
        }

        /// <summary>
        /// This copies InteriorWallThickness (0.14) once at type initialization, and later changes
        /// to that setting do not update it.
        /// </summary>
        private static float _nodeMergeThreshold = InteriorWallThickness;
        public static float NodeMergeThreshold
        {
            get => _nodeMergeThreshold;
            set => _nodeMergeThreshold = value;
        }

        private static float _angularMergeThreshold = 7f;
        public static float AngularMergeThreshold
        {
            get => _angularMergeThreshold;
            set => _angularMergeThreshold = value;
        }

        // in m
        private static float _wallMergeThreshold = InteriorWallThickness;
        /// <summary>
        /// This also copies the initial InteriorWallThickness value (0.14) once, and it does not
        /// track later changes to that setting.
        /// </summary>
        public static float WallMergeThreshold
        {
            get => _wallMergeThreshold;
            set => _wallMergeThreshold = value;
        }

        private static float _overlappingWallMergeThreshold = -0.5f;
        public static float OverlappingWallMergeThreshold
        {
            get => _overlappingWallMergeThreshold;
            set => _overlappingWallMergeThreshold = value;
        }

        // segment intersection angle tolerance
        private static float _featureAgreementThreshold = 0.1f;
        public static float FeatureAgreementThreshold
        {
            get => _featureAgreementThreshold;
            set => _featureAgreementThreshold = value;
        }

        private static float _gestureIgnorePointThreshold = 0.2f; // ignore all points on a node that are within 20cm of another node
        public static float GestureIgnorePointThreshold
        {
            get => _gestureIgnorePointThreshold;
            set => _gestureIgnorePointThreshold = value;
        }

        /// <summary>
        /// Configures which edge should be selected to omit extra intersection points on wall<br />
        /// Yields the point on either the FirstEdge, SecondEdge, or AverageEdges
        /// </summary>
        public static ReferenceEdgeMode ReferenceEdgeMode { get; set; } = ReferenceEdgeMode.FirstEdge;

        /// <summary>
        /// Enables or disables whether the edges should extend to potentially unsettled intersection points
        /// </summary>
        public static bool ShouldExtendEnds { get; set; } = false;

        /// <summary>
        /// The priority assigned to the Windows during Feature Classification stage
        /// </summary>
        public static Dictionary<FeatureType, int> FeatureTypePriorities => new()
        {
            { FeatureType.Door, 0 },
            { FeatureType.Window, 1 },
            { FeatureType.Stairs, 2 },
            { FeatureType.Wall, 3 },
            { FeatureType.None, 4 },
        };
    }
}
