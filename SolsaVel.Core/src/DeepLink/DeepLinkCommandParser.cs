using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Settings;
using Newtonsoft.Json;

namespace SolsaVel.Core.DeepLink
{
    public class DeepLinkCommandParser : IDeepLinkCommandParser
    {
        /// <summary>
        /// Lists that are passed to DeepLinkInvalidValue as the accepted choices; the no-floorplan
        /// list is used for "output" when the floorplan feature toggle is off.
        /// </summary>
        private static readonly string[] AcceptedOuputModes = new string[] { "default", "ecsv", "floorbasic", "flooradv", "floordxf", "floordwg" };
        private static readonly string[] AcceptedOuputModesNoFloorplan = new string[] { "default", "ecsv" };
        private static readonly string[] AcceptedProjectionModes = new string[] { "planview", "bestfitplane", "full3d" };
        private static readonly string[] AcceptedAutoStartModes = new string[] { "open", "closed", "target", "angle", "p2p", "floorplan" };
        private static readonly string[] AcceptedPathTypes = new string[] { "straight", "trace", "wall", "circle", "arc", "ignore" };

        public bool HasReturnLink(string url)
        {
            // Remove Deeplink from URL.
            string rawURI = url.Replace("solsavel://", string.Empty);
            // A link that is only the scheme has no query, so it cannot hold a return link.
            if (string.IsNullOrEmpty(rawURI)) return false;

            // Find any random letter, which should indicate the beginning of the query portion of the deeplink.
            var startIndex = rawURI.IndexOf(char.IsLetter);
            // Drops any leading non-letters left after the scheme (such as '/' or '?') so
            // ParseQueryString sees the first key name at the start.
            rawURI = rawURI[startIndex..];

            // Parse query items
            var query = HttpUtility.ParseQueryString(rawURI);

            // Looking for key names
            return query.AllKeys?.Contains("return_link") == true;
        }

        public DeepLinkQuery Parse(string url)
        {
            // Remove Deeplink from URL.
            string rawURI = url.Replace("solsavel://", string.Empty);
            // A link that is just the scheme is rejected outright, whereas HasReturnLink returns
            // false for the same input.
            if (string.IsNullOrEmpty(rawURI)) throw new DeepLinkException(DeepLinkErrorCode.MissingAllParameters);

            // Find any random letter, which should indicate the beginning of the query portion of the deeplink.
            var startIndex = rawURI.IndexOf(char.IsLetter);
            // Built before key parsing so that every exception thrown below can carry the link and
            // whatever fields were already set.
            DeepLinkQuery deeplinkQuery = new DeepLinkQuery(url);

            rawURI = rawURI[startIndex..];

            // Parse query items
            var query = HttpUtility.ParseQueryString(rawURI);

            // Parsing custom return link.
            if (query.AllKeys?.Contains("return_link") == true)
            {
                string returnLink = query["return_link"];
                if (!string.IsNullOrEmpty(returnLink) && !returnLink.EndsWith('='))
                    returnLink += "=";

                deeplinkQuery.ReturnLink = returnLink;
            }

            // Iterate through key names
            foreach (var rawKey in query.AllKeys)
            {
                // Lower-casing makes bool parsing and the enum switches case-insensitive; the keys
                // that must keep their case (data, appname, targets, return_link) re-read
                // query[rawKey] instead of using this value.
                var value = query[rawKey]?.ToLower();

                // A query item with no '=' yields a null key from ParseQueryString; the
                // null-conditional lets it fall through to default instead of throwing.
                switch (rawKey?.ToLower())
                {
                    case "deeplink":
                        // For deeplink and iscoldstart, a value that is not "true" or "false" is
                        // skipped silently, while ecsv, ignore and clear throw on the same input.
                        if (bool.TryParse(value, out bool isDeeplink)) deeplinkQuery.IsDeepLink = isDeeplink;
                        break;
                    case "iscoldstart":
                        if (bool.TryParse(value, out bool isColdStart)) deeplinkQuery.ColdStart = isColdStart;
                        break;
                    case "data":
                        // IMPORTANT: DO NOT ToLower THE RAW COMPRESSED DATA!
                        deeplinkQuery.Data = query[rawKey];
                        break;
                    case "cmd":
                        // A missing or unknown command throws, because a null value reaches the
                        // discard arm too.
                        deeplinkQuery.Command = value switch
                        {
                            "devlist" => DeepLinkCommand.DevList,
                            "measure" => DeepLinkCommand.Measure,
                            _ => throw new DeepLinkInvalidCommand(deeplinkQuery, value),
                        };
                        break;
                    case "device":
                        // A missing value or one starting with "default" leaves Device unset;
                        // otherwise underscores become spaces on the lower-cased value, e.g.
                        // "Model_X" gives "model x".
                        if (value?.StartsWith("default") ?? true)
                        {
                            break;
                        }
                        deeplinkQuery.Device = value.Replace("_", " ");
                        break;
                    case "appname":
                        deeplinkQuery.AppName = query[rawKey];
                        break;
                    case "ecsv":
                        // Both ecsv and output write OutputFormat, so whichever of the two keys
                        // comes later in the query decides the final format.
                        if (bool.TryParse(value, out bool ecsv))
                            deeplinkQuery.OutputFormat = ecsv ? DeepLinkOutputFormat.EnhancedCSV : DeepLinkOutputFormat.Default;
                        else
                            throw new DeepLinkInvalidValue(deeplinkQuery, rawKey, value);

                        break;
                    case "output":
                        // Floorplan formats quietly degrade to Default when the prototype toggle
                        // is off, and the error list offered for a bad value follows the same
                        // toggle.
                        deeplinkQuery.OutputFormat = value switch
                        {
                            "default" => DeepLinkOutputFormat.Default,
                            "ecsv" => DeepLinkOutputFormat.EnhancedCSV,
                            "floorbasic" => FeatureToggle.FloorPlanPrototypeSupported ? DeepLinkOutputFormat.FloorplanBasic : DeepLinkOutputFormat.Default,
                            "flooradv" => FeatureToggle.FloorPlanPrototypeSupported ? DeepLinkOutputFormat.FloorplanAdvanced : DeepLinkOutputFormat.Default,
                            "floordxf" => FeatureToggle.FloorPlanPrototypeSupported ? DeepLinkOutputFormat.FloorplanDXF : DeepLinkOutputFormat.Default,
                            "floordwg" => FeatureToggle.FloorPlanPrototypeSupported ? DeepLinkOutputFormat.FloorplanDWG : DeepLinkOutputFormat.Default,
                            _ => throw new DeepLinkInvalidValue(deeplinkQuery, rawKey, value, FeatureToggle.FloorPlanPrototypeSupported ? AcceptedOuputModes : AcceptedOuputModesNoFloorplan),
                        };

                        break;
                    case "squareup":
                        // Requires both an integer and a defined member of DeepLinkSquareUpLevel,
                        // so a number outside the enum is rejected rather than cast.
                        if (int.TryParse(value, out int squareInt) && Enum.IsDefined(typeof(DeepLinkSquareUpLevel), squareInt))
                            deeplinkQuery.SquareUpLevel = (DeepLinkSquareUpLevel)squareInt;
                        else
                            throw new DeepLinkInvalidValue(deeplinkQuery, rawKey, value);

                        break;

                    case "ignore":
                        if (bool.TryParse(value, out bool ignoreKnown)) deeplinkQuery.AutoIgnore = ignoreKnown;
                        else throw new DeepLinkInvalidValue(deeplinkQuery, rawKey, value);
                        break;

                    case "clear":
                        if (bool.TryParse(value, out bool clear)) deeplinkQuery.ClearLastMeasurement = clear;
                        else throw new DeepLinkInvalidValue(deeplinkQuery, rawKey, value);
                        break;

                    case "targets":
                        // Keeps the raw JSON text as sent and deserialises it into a list of
                        // targets only when it is non-empty.
                        deeplinkQuery.EncodedTargets = query[rawKey];

                        if (!string.IsNullOrEmpty(deeplinkQuery.EncodedTargets))
                            deeplinkQuery.DecodedTargets = JsonConvert.DeserializeObject<List<Services.Models.Target.Target>>(deeplinkQuery.EncodedTargets);
                        break;
                    case "projmode":
                        deeplinkQuery.ProjectionMode = value switch
                        {
                            "planview" => BravaFen.ProjectionModeEnum.PlanView,
                            "bestfitplane" => BravaFen.ProjectionModeEnum.BestFitPlane,
                            "full3d" => BravaFen.ProjectionModeEnum.Free3D,
                            _ => throw new DeepLinkInvalidValue(deeplinkQuery, rawKey, value, AcceptedProjectionModes),
                        };
                        break;

                    case "pathtype":
                        deeplinkQuery.PathType = value switch
                        {
                            "straight" => BravaFen.BravodexPath.BravodexPathType.StraightLine,
                            "trace" => BravaFen.BravodexPath.BravodexPathType.Trace,
                            "wall" => BravaFen.BravodexPath.BravodexPathType.Wall,
                            "circle" => BravaFen.BravodexPath.BravodexPathType.Circle,
                            "arc" => BravaFen.BravodexPath.BravodexPathType.Arc,
                            "ignore" => BravaFen.BravodexPath.BravodexPathType.Null,
                            "points" => BravaFen.BravodexPath.BravodexPathType.PointsPath,
                            _ => throw new DeepLinkInvalidValue(deeplinkQuery, rawKey, value, AcceptedPathTypes),
                        };
                        break;
                    case "autostart":
                        deeplinkQuery.AutoStart = value switch
                        {
                            "open" => DeepLinkAutoStart.OpenShape,
                            "closed" => DeepLinkAutoStart.ClosedShape,
                            "target" => DeepLinkAutoStart.Target,
                            "angle" => DeepLinkAutoStart.Angle,
                            "p2p" => DeepLinkAutoStart.P2P,
                            "floorplan" => DeepLinkAutoStart.Floorplan,
                            _ => throw new DeepLinkInvalidValue(deeplinkQuery, rawKey, value, AcceptedAutoStartModes),
                        };
                        break;
                    case "return_link":
                        break; // already parsed above.
                    default:
                        break;
                }
            }

            // On iOS the Data value parsed above is replaced by the query's Url.
            if (OperatingSystem.IsIOS())
                deeplinkQuery.Data = deeplinkQuery.Url;

            return deeplinkQuery;
        }
    }
}
