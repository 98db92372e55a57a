/*
 * Builds the setup objects that describe the measurement toggle menus, one factory method per
 * menu. Each method picks the selected option, either by mapping a mode value or by taking it as
 * given, and pairs it with a localised title, the fixed list of choices and, except for the area
 * menu, a Type naming which menu it is. GetScreenNameSuffix then turns the selected option into a
 * screen-name group, so paired options such as Arc and Circle share one suffix.
 */
using SolsaVel.Core.Strings;
using BravaFen;
using ProjectionModeEnum = BravaFen.ProjectionModeEnum;
using System.Collections.Generic;

namespace SolsaVel.Core.ViewModels.Measurement.Models
{
    /// <summary>
    /// Describes one toggle menu: its title, the current option and the options offered. ModalStart
    /// defaults to true.
    /// </summary>
    public class MeasurementToggleMenuSetup
    {
        public string Title { get; set; }
        /// <summary>
        /// The selected option; factory methods that take an option pass it through unchecked, so
        /// it need not be one of Options.
        /// </summary>
        public MeasurementToggleOption Current { get; set; }
        /// <summary>
        /// Listed in menu order; DisabledOptions and DisabledHintText, when set, are read by the
        /// same index.
        /// </summary>
        public List<MeasurementToggleOption> Options { get; set; }
        /// <summary>
        /// One flag per entry in Options at the same index; null means no entry is disabled, as in
        /// every factory method except CreateAreaMode.
        /// </summary>
        public List<bool> DisabledOptions { get; set; }
        /// <summary>
        /// No factory method here sets this, so it stays null unless a caller assigns it.
        /// </summary>
        public List<string> DisabledHintText { get; set; }
        /// <summary>
        /// Unset in CreateAreaMode, so it keeps the enum default, ProjectionMenu.
        /// </summary>
        public MeasurementToggleMenuSetupFactory.ToggleMenuResultType Type { get; set; }
        public bool ModalStart { get; set; } = true;

        public override string ToString()
        {
            // For example, a Title of "Projection" with Current BestFit gives
            // "MeasurementToggleMenuSetup Projection BestFit".
            return $"{"MeasurementToggleMenuSetup"} {Title} {Current}";
        }
        /// <summary>
        /// Groups options into a screen-name suffix. For example, PlanView, BestFit, Free3D and
        /// Gradient all give "Projection". Any option not listed gives "Unknown".
        /// </summary>
        public string GetScreenNameSuffix()
        {
            // None yields "None", unlike options with no case, which fall through to "Unknown".
            switch (Current)
            {
                case MeasurementToggleOption.AnglesLines:
                case MeasurementToggleOption.AnglesSurfaces:
                    return "Angles";
                case MeasurementToggleOption.Circle:
                case MeasurementToggleOption.Arc:
                    return "CircleArc";
                case MeasurementToggleOption.PlanView:
                case MeasurementToggleOption.BestFit:
                case MeasurementToggleOption.Free3D:
                    return "Projection";
                // Gradient comes from the distance projection menu yet shares the "Projection"
                // suffix with the three plain projection modes.
                case MeasurementToggleOption.Gradient:
                    return "Projection";
                case MeasurementToggleOption.CompleteMeasurement:
                case MeasurementToggleOption.OpenMeasurement:
                    return "CompleteTool";
                case MeasurementToggleOption.None:
                    return "None";
            }
            return "Unknown";
        }

    }

    public static class MeasurementToggleMenuSetupFactory
    {
        /// <summary>
        /// ProjectionMenu is the first member, so it is the value of any Type left unassigned.
        /// </summary>
        public enum ToggleMenuResultType
        {
            ProjectionMenu,
            ProjectionDistanceMenu,
            AnglesMenu,
            CircleArcMenu,
        }

        /// <summary>
        /// Plan and any unlisted projection mode both map to PlanView.
        /// </summary>
        public static MeasurementToggleMenuSetup CreateProjectionMode(ProjectionModeEnum current)
        {
            MeasurementToggleOption option;

            // For example, BestFitPlane gives BestFit, Free3D gives Free3D, and everything else
            // gives PlanView.
            switch (current)
            {
                case ProjectionModeEnum.BestFitPlane:
                    option = MeasurementToggleOption.BestFit;
                    break;
                case ProjectionModeEnum.Free3D:
                    option = MeasurementToggleOption.Free3D;
                    break;
                case ProjectionModeEnum.PlanView:
                default:
                    option = MeasurementToggleOption.PlanView;
                    break;
            }

            // The order of Options is the order the menu lists them.
            return new MeasurementToggleMenuSetup {
                Title = Localisation.Measurement_Button_Menu_Title_Projection,
                Current = option,
                Options = new List<MeasurementToggleOption>
                {
                    MeasurementToggleOption.PlanView,
                    MeasurementToggleOption.BestFit,
                    MeasurementToggleOption.Free3D,
                },
                Type = ToggleMenuResultType.ProjectionMenu
            };
        }

        /// <summary>
        /// Only 1 selects Gradient. Every other value, such as 0 or 2, falls back to PlanView.
        /// </summary>
        public static MeasurementToggleMenuSetup CreateDistanceProjectionMode(int current)
        {
            // For example, 1 gives Gradient, while 0, 2 and negative values all give PlanView.
            MeasurementToggleOption option = current switch
            {
                1 => MeasurementToggleOption.Gradient,
                _ => MeasurementToggleOption.PlanView,
            };

            // Offers only PlanView and Gradient, so the selected option is always in Options.
            return new MeasurementToggleMenuSetup
            {
                Title = Localisation.Measurement_Button_Menu_Title_Projection,
                Current = option,
                Options = new List<MeasurementToggleOption>
                {
                    MeasurementToggleOption.PlanView,
                    MeasurementToggleOption.Gradient,
                },
                Type = ToggleMenuResultType.ProjectionDistanceMenu
            };
        }

        /// <summary>
        /// Offers the complete and open area options, with current as the selected one.
        /// </summary>
        public static MeasurementToggleMenuSetup CreateAreaMode(MeasurementToggleOption current, bool canJoinStartFinish)
        {
            // No Type is set here, unlike the other factory methods.
            return new MeasurementToggleMenuSetup {
                Title = Localisation.Measurement_Button_Menu_Title_Area,
                Current = current,
                Options = new List<MeasurementToggleOption>
                {
                    MeasurementToggleOption.CompleteMeasurement,
                    MeasurementToggleOption.OpenMeasurement,
                },
                DisabledOptions = new List<bool> { !canJoinStartFinish, false },
            };
        }

        /// <summary>
        /// Offers lines or surfaces; current is used as given, without mapping.
        /// </summary>
        public static MeasurementToggleMenuSetup CreateAnglesMode(MeasurementToggleOption current)
        {
            return new MeasurementToggleMenuSetup {
                Title = Localisation.Measurement_Button_Menu_Title_Angles,
                Current = current,
                Options = new List<MeasurementToggleOption>
                {
                    MeasurementToggleOption.AnglesLines,
                    MeasurementToggleOption.AnglesSurfaces,
                },
                Type = ToggleMenuResultType.AnglesMenu
            };
        }

        /// <summary>
        /// Lists Arc before Circle; both give the "CircleArc" screen-name suffix.
        /// </summary>
        public static MeasurementToggleMenuSetup CreateCircleArcMode(MeasurementToggleOption current)
        {
            return new MeasurementToggleMenuSetup
            {
                Title = Localisation.Measurement_Button_Menu_Title_ArcCircle,
                Current = current,
                Options = new List<MeasurementToggleOption>
                {
                    MeasurementToggleOption.Arc,
                    MeasurementToggleOption.Circle,
                },
                Type = ToggleMenuResultType.CircleArcMenu
            };
        }
    }
}
