/*
 * Turns a serialized measurement envelope into a Measurement object. ParseMeasurement parses the
 * outer JSON, and DecryptPayload takes the byte array under "data", AES-decrypts it with a key
 * derived from the "dt" value and gunzips it into inner JSON text. BuildMeasurement makes the
 * first layer from that inner object and one more layer from each JSON string in its "Layers"
 * array. Each layer reads its core points from "IP", its anchor door from the first point's tag
 * and its edges from "Paths", which are matched against point ids in list order. For library
 * version 101 or lower, the ids of flight-point layers are renumbered only after every layer has
 * been built.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using SytaRia.Model;
using SytaRia.Model.Core;
using SytaRia.Model.Inputs;
using SytaRia.Model.Outputs;
using GarvoLix;

internal static class MeasurementParser
{
    public static Measurement ParseMeasurement(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            throw new ArgumentNullException($"{nameof(json)} data is null or empty.");
        }

        // With these settings, ISO date strings in the outer envelope become DateTimeOffset values
        // in local time rather than DateTime values.
        var settings = new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Local,
            DateParseHandling = DateParseHandling.DateTimeOffset
        };

        var jo = JsonConvert.DeserializeObject<JObject>(json, settings);
        if (jo is null)
        {
            throw new ArgumentException(@"Unable to deserialize json data. Corrupt?");
        }

        // The decrypted text is parsed again with JObject.Parse, so these settings do not apply to
        // the inner payload.
        var (utc, data, libVers) = DecryptPayload(jo);
        return BuildMeasurement(JObject.Parse(data), utc, libVers);
    }

    internal static Measurement BuildMeasurement(JObject unpackedContent, DateTime utcDate, int libVers)
    {
        // The inner object itself supplies the first layer. Entries in "Layers" are separate JSON
        // strings, so each one is parsed into its own object; null lists and empty strings are
        // skipped.
        var measurement = new Measurement
        {
            UtcTime = utcDate,
        };

        MeasurementLayer measurementLayerTop = BuildLayer(measurement, unpackedContent);
        measurement.Layers.Add(measurementLayerTop);

        if (unpackedContent.ContainsKey("Layers") && unpackedContent.TryGetValue("Layers", out var jt))
        {
            // jt.ToString() gives JSON text that is read as a list of strings, and each string is
            // the JSON of one layer.
            var _layers = JsonConvert.DeserializeObject<List<string>>(jt.ToString());
            if (_layers != null)
            {
                foreach (var _layer in _layers)
                {
                    if (!string.IsNullOrEmpty(_layer))
                    {
                        measurement.Layers.Add(BuildLayer(measurement, JObject.Parse(_layer)));
                    }
                }
            }
        }

        // fix Flight Point Ids only for 1.x data
        if (libVers <= 101)
        {
            // Ids continue across layers in Layers order, starting at 1. For example, a flight
            // layer with 3 points gets 1..3, a layer without flight points is skipped, and a next
            // flight layer with 2 points gets 4..5.
            var flightPointId = 1;
            foreach (var layer in measurement.Layers)
            {
                if (layer.FlagUsesFlightPoints)
                {
                    flightPointId = AssignIds(layer, flightPointId);
                }
            }
        }
        return measurement;
    }

    /// <summary>
    /// Overwrites every point id in list order, starting at nextId, and returns the next unused id.
    /// With nextId 4 and 3 points, the ids become 4, 5 and 6, and 7 is returned.
    /// </summary>
    internal static int AssignIds(MeasurementLayer layer, int nextId)
    {
        for (var i = 0; i < layer.CorePoints.Count; i++)
        {
            layer.CorePoints[i].SetId(nextId + i);
        }

        return nextId + layer.CorePoints.Count;
    }

    internal static MeasurementLayer BuildLayer(Measurement measurement, JObject layer)
    {
        // copy non core point parts about a layer
        var measurementLayer = new MeasurementLayer(measurement, false, false, null)
        {
            TotalTime = layer.GetFloat("TotalTime", 0f),
            FlagGimbal = layer.GetBool("FlagGimbalFix", false)
        };

        // QuatFL is optional. When it is missing, Rotation keeps whatever value the constructor
        // gave it.
        var qfl = layer.GetDoubleArray("QuatFL");
        if (qfl is { })
        {
            measurementLayer.Rotation = ToQuaternion(qfl);
        }

        // Warnings found while parsing the points are appended to this layer's StoredWarningList
        // as well.
        measurementLayer.CorePoints = ParseCorePoints(layer.GetString("IP", string.Empty), measurementLayer.StoredWarningList);
        var anchorLayer = ParseDoorAnchor(measurementLayer.CorePoints);
        measurementLayer.AnchorIndex = anchorLayer;
        // An explicit "FlightPoints" value wins even when it is false. Only when the key is absent
        // is the flag inferred from the point types.
        if (layer.ContainsKey("FlightPoints"))
        {
            measurementLayer.FlagUsesFlightPoints = layer.GetBool("FlightPoints", false);
        }
        else if (measurementLayer.CorePoints.Any(t => t.Type == CorePoint.CorePointTypeEnum.Flight))
        {
            measurementLayer.FlagUsesFlightPoints = true;
        }
        else
        {
            measurementLayer.FlagUsesFlightPoints = false;
        }
        // Paths are parsed after CorePoints is assigned, because every edge refers to points in
        // that list.
        measurementLayer.LayerEntries = BuildPaths(layer.GetString("Paths", string.Empty), measurementLayer.CorePoints);

        return measurementLayer;
    }

    /// <summary>
    /// Turns each path's StartID..FinishID range into one or more edges. parsingIndex is shared by
    /// all paths and never reset, so the paths must follow the order of the point list. A path
    /// whose finish id is never found uses up the rest of the list, and later paths then produce no
    /// edges.
    /// </summary>
    internal static List<CoreEdge> BuildPaths(string jsonString, List<CorePoint> corePoints)
    {
        var result = new List<CoreEdge>();
        if (string.IsNullOrEmpty(jsonString)) return result;
        var stichesJson = JsonConvert.DeserializeObject<List<string>>(jsonString);
        if (stichesJson != null)
        {
            var parsingIndex = 0;
            var cpCount = corePoints.Count - 1;
            CoreEdge? prevStich = null;
            var lastPathType = Edge.EdgeType.Hidden;
            // Consecutive edges share a stamp in Segment. A new stamp is taken whenever the path
            // type changes, and also after each StraightLine edge that ends at an inner pause
            // point.
            var gestureId = VisitStamp.NextStamp;

            foreach (var pathString in stichesJson)
            {
                var path = JObject.Parse(pathString);
                var pathType = ParseEdgeType(path.GetString("PathType", string.Empty));
                // A "LastLeg" path maps to null and is skipped without moving the scan.
                if (pathType == null) continue;

                if (pathType != lastPathType)
                {
                    gestureId = VisitStamp.NextStamp;
                    lastPathType = pathType.Value;
                }

                var startPointId = path.GetInt("StartID", -1);
                var finishPointId = path.GetInt("FinishID", -1);
                CorePoint? firstCorePoint = null;
                CorePoint? lastCorePoint = null;
                // Trace for points with ids 1 (pause), 2 (flight), 3 (pause) and 4 (pause), and a
                // path from 1 to 4: id 1 becomes the start, id 2 is passed over, id 3 closes edge
                // 1→3 with point 2 as an intermediate, and id 4 closes edge 3→4 and breaks.
                for (; parsingIndex <= cpCount; parsingIndex++)
                {
                    // The start-id test comes first, so a pause point that is the start never
                    // splits the path. Since break skips the increment, the next path's scan
                    // begins at this path's finish point.
                    if (corePoints[parsingIndex].Id == startPointId)
                    {
                        firstCorePoint = corePoints[parsingIndex];
                    }
                    else if (corePoints[parsingIndex].Id < finishPointId &&
                             corePoints[parsingIndex].Type == CorePoint.CorePointTypeEnum.Pause)
                    {
                        lastCorePoint = corePoints[parsingIndex];
                        var stitch = CreateEdge(firstCorePoint, lastCorePoint, pathType, prevStich, corePoints);
                        stitch.Segment = gestureId;
                        if (pathType == Edge.EdgeType.StraightLine)
                        {
                            gestureId = VisitStamp.NextStamp;
                        }

                        result.Add(stitch);
                        prevStich = stitch;
                        firstCorePoint = lastCorePoint;
                    }
                    else if (corePoints[parsingIndex].Id == finishPointId)
                    {
                        lastCorePoint = corePoints[parsingIndex];

                        var stitch = CreateEdge(firstCorePoint, lastCorePoint, pathType, prevStich, corePoints);
                        stitch.Segment = gestureId;
                        result.Add(stitch);
                        prevStich = stitch;
                        firstCorePoint = lastCorePoint;
                        break;
                    }
                }
            }
        }

        return result;
    }

    internal static CoreEdge CreateEdge(CorePoint? currentPoint, CorePoint? nextPoint, Edge.EdgeType? pathType, CoreEdge? prevStich, List<CorePoint> corePoints)
    {
        // StartPoint is set only on the first edge of the whole list. If no start id was matched,
        // currentPoint is null, so that first edge gets a null start and no intermediate points.
        var stitch = new CoreEdge(nextPoint!, pathType, prevStich);
        if (prevStich == null)
        {
            stitch.StartPoint = currentPoint!;
        }
        if (currentPoint != null)
        {
            // Intermediate points come from the whole list, by timestamps strictly between the two
            // ends, not by list position.
            var subCorePoints = corePoints.FindAll(a => a.Timestamp > currentPoint.Timestamp && a.Timestamp < nextPoint!.Timestamp);
            if (subCorePoints.Count > 0)
            {
                stitch.IntermediatePoints.AddRange(subCorePoints);
            }
        }
        return stitch;
    }

    internal static Edge.EdgeType? ParseEdgeType(string pathString)
    {
        // Every name is matched exactly except Trace, which matches any string containing it. For
        // example, "Dot2DotTrace" gives TraceLine. An unknown or empty name falls through to
        // StraightLine.
        if (pathString == "Null")
        {
            return Edge.EdgeType.Hidden;
        }
        else if (pathString == "Dot2Dot")
        {
            return Edge.EdgeType.StraightLine;
        }
        else if (pathString.Contains("Trace"))
        {
            return Edge.EdgeType.TraceLine;
        }
        else if (pathString == "Arc")
        {
            return Edge.EdgeType.Curve;
        }
        else if (pathString == "Circle")
        {
            return Edge.EdgeType.Circle;
        }
        else if (pathString == "Wall")
        {
            return Edge.EdgeType.Wall;
        }
        else if (pathString == "LastLeg")
        {
            return null;
        }
        else if (pathString == "PointsPath")
        {
            return Edge.EdgeType.Point;
        }

        return Edge.EdgeType.StraightLine;

    }

    internal static List<CorePoint> ParseCorePoints(string jsonString, List<Warning> logicalWarnings)
    {
        // Names are restored before parsing because ParseCorePoint looks up the full property
        // names.
        jsonString = RestoreFieldNames(jsonString);

        var result = new List<CorePoint>();
        var pointsJson = JsonConvert.DeserializeObject<List<JObject>>(jsonString);
        if (pointsJson != null)
        {
            foreach (var point in pointsJson)
            {
                result.Add(ParseCorePoint(point, logicalWarnings));
            }
        }

        return result;
    }

    internal static CorePoint ParseCorePoint(JObject pointJson, List<Warning> logicalWarnings)
    {
        // The default argument is evaluated first, so CorePoint.NextId() is called for every
        // point, even when "ID" is present.
        var pt = new CorePoint(pointJson.GetInt("ID", CorePoint.NextId()))
        {
            Timestamp = (float)pointJson.GetDouble("Timestamp", 0d),
            MovementTime = (float)pointJson.GetDouble("MovementTime", 0d),
        };

        var isPausePoint = pointJson.GetBool("IsPausePoint", false);
        var isFlightPoint = pointJson.GetBool("IsFlightPoint", false);
        // Pause wins when both flags are set. A point with neither flag throws, which aborts the
        // whole measurement parse.
        if (isPausePoint)
        {
            pt.Type = CorePoint.CorePointTypeEnum.Pause;
        }
        else if (isFlightPoint)
        {
            pt.Type = CorePoint.CorePointTypeEnum.Flight;
        }
        else
        {
            throw new InvalidOperationException("CorePoint.Type: Not pause, not flight, ???");
        }

        pt.IsIgnored = pointJson.GetBool("IsIgnored", false);
        pt.IsAutoIgnored = pointJson.GetBool("IsAutoIgnored", false);

        var xyzPart = pointJson.GetDoubleArray("XYZ_LF");
        if (xyzPart is { })
        {
            pt.XYZ = ToVector3(xyzPart);
        }

        var quatPart = pointJson.GetDoubleArray("Quat");
        if (quatPart is { })
        {
            pt.Quat = ToQuaternion(quatPart);
        }

        // Runs after XYZ and Quat are assigned, so it sees the parsed values, or whatever defaults
        // remain when those arrays are missing.
        pt.CalcNormalAndIsVerticalOrientation();

        pt.Tag = pointJson.GetInt("Tag", 0);

        try
        {
            pt.UserTag = pointJson.GetString("UserTag", string.Empty);
        }
        catch (Exception)
        {
            // not critical if something fails
        }

        //Update the input feature type
        if (!String.IsNullOrWhiteSpace(pt.UserTag))
        {
            // RequestedWallType is set only for non-blank tags; otherwise it keeps its default.
            pt.RequestedWallType = ParseWallType(pt);
        }

        var warningsJson = pointJson.GetString("Warnings", string.Empty);
        // The length check skips texts of two characters or fewer, such as an empty array "[]".
        if ((!string.IsNullOrEmpty(warningsJson)) && (warningsJson.Length > 2))
        {
            var warningsListJson = JsonConvert.DeserializeObject<JObject[]>(warningsJson);
            if (warningsListJson is { })
            {
                foreach (var wrnJson in warningsListJson)
                {
                    var wrnType = wrnJson.GetInt("WarningType", -1);
                    var timestamp = wrnJson.GetFloat("Timestamp", 0f);
                    var severity = wrnJson.GetInt("LevelDetail", 50);
                    var period = wrnJson.GetInt("Period", 0);
                    // Entries without WarningType, which default to -1, are dropped.
                    if (wrnType >= 0)
                    {
                        // LevelDetail is scaled by ten: level 5 gives severity 50 and CanContinue
                        // true, and level 8 gives 80 and false. A missing level defaults to 50,
                        // which gives 500 and false. The same Warning instance goes to both the
                        // point and the layer list.
                        var w = new Warning
                        {
                            WarningType = (WarningTypes.WarningTypesEnum)wrnType,
                            Timestamp = timestamp,
                            Severity = severity * 10,
                            CanContinue = severity < 8, // level details from 0 - 8
                            Period = period
                        };
                        pt.AddWarning(w);
                        logicalWarnings.Add(w);
                    }
                }
            }
        }

        return pt;
    }

    /// <summary>
    /// small<->long IP ids used..
    /// </summary>
    internal static string RestoreFieldNames(string jsonString)
    {
        // Each replacement is a plain substring replace over the whole text, done in this order,
        // so a matching sequence inside a value is replaced too.
        jsonString = jsonString.Replace("ce0055a197df7ab689ccabae7b19b9abb", "ID");
        jsonString = jsonString.Replace("cf7d3948c44446f8f43284b153daa422c", "Timestamp");
        jsonString = jsonString.Replace("c5e4ec9a8512a9fe60007d022cc3e1935", "MovementTime");

        jsonString = jsonString.Replace("c181c96c0688a210efde0c644d411f5f3", "Warnings");

        jsonString = jsonString.Replace("cd5b97c59b45c9278b3f6a29bcb9d0b02", "IsPausePoint");
        jsonString = jsonString.Replace("cec1c8731c908d7a1d3d663890f5048ee", "IsFlightPoint");
        jsonString = jsonString.Replace("c5a2e287fd1d2b60e26d68485b98c7488", "IsIgnored");

        jsonString = jsonString.Replace("c6769d982ada26aef746ff3d1b91286ce", "XYZ_RawPreHS");
        jsonString = jsonString.Replace("c3606e9ecbd00ecdbc2c52fab351c76e0", "XYZ_RawPostHS");
        jsonString = jsonString.Replace("cb78a2533247dc0af8cd69a9129f4d73d", "XYZ_BF");

        jsonString = jsonString.Replace("c4359f2691dc76e56bf8f00aa71bfba80", "XYZ_LF");

        jsonString = jsonString.Replace("c108569fd22453c12877b058410c2d23f", "Quat_PreHS");
        jsonString = jsonString.Replace("cf6491246aa838eb98ad9f1e298067602", "Quat");

        return jsonString;
    }

    // Checks layer for "anchor door" tag
    internal static int? ParseDoorAnchor(List<CorePoint>? cpList)
    {
        // Only the first point's tag is checked, split on ';'. When several tags match, the last
        // one that parses wins: "#ANCHOR_DOOR_2;#ANCHOR_DOOR_5" gives 5. A suffix that is not a
        // number is ignored, and a null or empty list gives null.
        const char Separator = ';';
        const string anchorDoorTag = "#ANCHOR_DOOR_";

        var firstCorePoint = cpList?.FirstOrDefault();
        var tagList = firstCorePoint?.UserTag?.Split(Separator);
        int? anchorDoor = null;
        // see if any tags match for anchor
        if (tagList != null)
        {
            foreach (var tag in tagList)
            {
                if (tag.StartsWith(anchorDoorTag))
                {
                    var doorValue = tag[anchorDoorTag.Length..];
                    if (int.TryParse(doorValue, out var temp))
                    {
                        anchorDoor = temp;
                    }
                }
            }
        }
        return anchorDoor;
    }

    internal static InputFeatureType? ParseWallType(CorePoint point)
    {
        // See if any tags match for anchor
        var items = new List<(string, InputFeatureType)>
        {
            new("#START_DOOR", InputFeatureType.DoorStart),
            new("#END_DOOR", InputFeatureType.DoorEnd),
            new("#START_WINDOW", InputFeatureType.WindowStart),
            new("#END_WINDOW", InputFeatureType.WindowEnd)
        };

        // The whole tag is tested by prefix, without splitting on ';', so only its beginning
        // counts. "#START_DOOR;#ANCHOR_DOOR_1" gives DoorStart, while "#ANCHOR_DOOR_1;#END_DOOR"
        // gives null.
        var tag = point.UserTag;

        foreach (var item in items)
        {
            if (tag?.StartsWith(item.Item1) == true)
            {
                return item.Item2;
            }
        }

        return null;
    }

    internal static (DateTime, string, int) DecryptPayload(JObject jo)
    {
        var ds = jo["data"];

        if (ds is null)
        {
            throw new ArgumentException(@"JSON data is corrupt");
        }

        // Json.NET reads a base64 string into the byte array that holds the header and the
        // ciphertext.
        var ba = JsonConvert.DeserializeObject<byte[]>(ds.ToString());
        if (ba is null)
        {
            throw new ArgumentException(@"JSON data is corrupt");
        }


        var libVer = 0;
        int edHelpV = 32;

        int ivSize = 32;

        int scintillaSize = 0;
        byte[] key;
        byte[] iv;
        DateTime dt;

        if (jo.ContainsKey("Type"))
        {
            // "dt" holds a tick count; when it is absent, the value 0 is used. Its
            // invariant-culture text is hashed with SHA-256 to give a 32-byte key, so AES runs
            // with a 256-bit key.
            dt = new DateTime((long)(jo.GetValue("dt") ?? 0));
            string type = jo.GetString("Type", string.Empty);
            if (string.IsNullOrEmpty(type))
                throw new InvalidDataException("Invalid 'Type' in JSON data");

            // Field 1 of Type gives the byte offset of the IV inside the data, and field 3 gives
            // the IV length. A field that fails to parse becomes 0, and a Type with fewer than
            // four fields throws IndexOutOfRangeException.
            string[] typeParts = type.Split(',');

            int.TryParse(typeParts[1], out edHelpV);
            int.TryParse(typeParts[3], out ivSize);

            key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(dt.ToString(System.Globalization.CultureInfo.InvariantCulture)));

            // copy part of encrypted data in case of IV != 0
            iv = new byte[ivSize];
            Array.Copy(ba, edHelpV, iv, 0, ivSize);
            // The ciphertext starts right after the IV. With Type "a,16,b,32", the IV is bytes
            // 16..47 and the ciphertext starts at byte 48.
            scintillaSize = edHelpV + ivSize;

            //get the StringParts value from string    
            var verStrParts = jo.GetString("Version", string.Empty).Split('b');
            if (verStrParts.Length == 2)
            {
                if (char.IsLetter(verStrParts[1][verStrParts[1].Length - 1]))
                {
                    verStrParts[1] = verStrParts[1].Remove(verStrParts[1].Length - 1);
                }

                if (int.TryParse(verStrParts[1], out var outInt))
                {
                    libVer = outInt;
                }
            }
        }
        else
        {
            throw new ArgumentException(@"Measurement data from Mk2 library is no longer supported!");
        }

        // decode from AES
        byte[] filteredBa;
        using var aes = Aes.Create();
        // AES uses a 16-byte block, so only the first 16 bytes of a longer IV are used.
        if (iv.Length > 16) { byte[] temp = new byte[16]; Array.Copy(iv, 0, temp, 0, 16); aes.IV = temp; }/* end if */
        else { aes.IV = iv; } /* endif */

        /* Use 'Manual' Key: */
        aes.Key = key;

        // Aes.Create defaults to CBC mode with PKCS7 padding, and the decryptor works with those
        // defaults.
        var decrypt = aes.CreateDecryptor(aes.Key, aes.IV);

        {
            using var ms = new MemoryStream(ba);
            // The stream is moved past the header before decryption starts. ReadBytes(ba.Length)
            // is only an upper bound; it returns the decrypted bytes up to the end of the stream.
            ms.Seek(scintillaSize, SeekOrigin.Begin);
            using var cs = new CryptoStream(ms, decrypt, CryptoStreamMode.Read);
            using var br = new BinaryReader(cs);
            filteredBa = br.ReadBytes(ba.Length);
        }

        // The decrypted bytes are GZip data, and decompressing them gives the inner JSON text as
        // UTF-8.
        var unGZip = GzipHelper.Decompress(filteredBa);
        return (dt, unGZip, libVer);
    }

    /// <summary>
    /// Arrays are stored as [w, x, y, z], while System.Numerics takes (x, y, z, w). So [1, 0, 0, 0]
    /// becomes the identity quaternion.
    /// </summary>
    internal static System.Numerics.Quaternion ToQuaternion(double[] quatArr) => new((float)quatArr[1], (float)quatArr[2], (float)quatArr[3], (float)quatArr[0]);

    /// <summary>
    /// Takes x, y and z from the first three elements; any extra elements are ignored.
    /// </summary>
    internal static Vector3 ToVector3(double[] quatArr) => new((float)quatArr[0], (float)quatArr[1], (float)quatArr[2]);
}
