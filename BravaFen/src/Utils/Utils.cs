/*
 * Loads recorded sensor test runs from CSV text into TestData. The text is a header row, then
 * gyroscope rows, then accelerometer rows, then an optional JSON block. ParseContent reads header
 * values from fixed columns and builds engine options from the JSON when it can, otherwise from
 * the header. It then collects the sensor samples and sorts the async requests by time.
 * SensorSample holds one timestamped three-axis reading, AsyncRequest holds one parsed request,
 * and ParseRow, ReadHeaderValues and LoadCsvFileWithoutHeaderRow are the generic CSV readers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BravaFen.Utils
{
    public class SensorSample
    {
        public double Timestamp;
        public double[] data = new double[3] { 0, 0, 0 };
    }

    public class AsyncRequest
    {

        public enum EnumAsyncRequestType
        {
            ChangePathType,
            IgnorePoint,
            DeleteLastPoint,
            ResumeMeasurement,
            PauseMeasurement,
            TagIncrement,
        }

        /// <summary>
        /// ParseContent fills PointTimestamp and FlagIgnored only for IgnorePoint requests, and
        /// PathType only for ChangePathType requests.
        /// </summary>
        public EnumAsyncRequestType AsyncRequestType;
        public double Timestamp;
        public bool FlagDone;

        public double PointTimestamp;
        public bool FlagIgnored;
        public BravodexPath.BravodexPathType PathType;

    }

    public class TestData
    {
        public string filename;

        public List<AsyncRequest> AsyncRequests = new List<AsyncRequest>();
        public List<SensorSample> DataACC;
        public List<SensorSample> DataGYR;

        public double[] CalInfoACC;

        public BravodexModes MeasurementType;
        public bool FlagBravodexONE;
        public bool FlagBravodexSTICK;

        /// <summary>
        /// Sample periods, computed as the reciprocals of the rates in header columns 61 and 62.
        /// </summary>
        public double dtACC;
        public double dtGYR;

        public double Length;
        public double Width;
        public double Depth;
        public double Latitude;
        public double Longitude;
        public double Altitude;

        public double MinDurFL;
        public double MinDurPL;
        public double MinDurSL;
        public double DeadBandTime;
        public double[] ImuToMeasPoint;

        public double staticThresholdACC;
        public double staticThresholdGYR;
        public double[] resultPostHS;

        public BravodexEngineOptions MEO;
       


        /// <summary>
        /// The stored name is the text between the last backslash and the last dot, so a path
        /// ending in runs\test1.csv yields test1. With no backslash, the name starts at the
        /// beginning of the path.
        /// </summary>
        internal static TestData LoadFromFile(string filename, double[] rounding = null, bool? regFlipIMU = null)
        {
            System.Console.WriteLine(StringTable.Lookup(16318) + filename);
            int start = filename.LastIndexOf('\\') + 1;
            int end = filename.LastIndexOf('.');
            TestData td = ParseContent(File.ReadAllText(filename), rounding, regFlipIMU);
            td.filename = filename.Substring(start, end - start);
            return td;
        }

        internal static TestData ParseContent(string fileContents, double[] rounding = null, bool? regFlipIMU = null)
        {
            TestData td = new TestData();
            bool flipIMU = false;

            // Newlines become carriage returns and a further replacement is applied before the
            // text is split on carriage return, so each entry of Lines is one row.
            fileContents = fileContents.Replace('\n', '\r');
            fileContents = fileContents.Replace(StringTable.Lookup(14981), StringTable.Lookup(14984));

            string[] Lines = fileContents.Split('\r');
            // Lines[0] is the header, and its values are read at fixed indices up to 70, so it
            // needs at least 71 fields; column 71 is optional.
            double[] header = ParseRow(Lines[0]);

            // A value of -1 in column 1 leaves MeasurementType at the enum's default.
            if ((int)header[1] != -1)
            {
                td.MeasurementType = BravodexEngineOptions.BravodexModeFromCode((int)header[1]);
            }


            td.Length = header[2];
            td.Width = header[3];
            td.Depth = header[4];
            td.Latitude = header[5];
            td.Longitude = header[6];
            td.Altitude = header[7];

            // Gyroscope rows occupy Lines entries 1 to endDtGYR, accelerometer rows the next
            // numACC entries, and the JSON starts at endACC. With endDtGYR 100 and numACC 50,
            // gyroscope rows are entries 1–100, accelerometer rows 101–150, and the JSON begins at
            // 151.
            int numACC = (int)header[11];
            int endDtGYR = (int)header[12];
            int endACC = endDtGYR + numACC + 1;

            td.resultPostHS = new double[4];
            for (int ii = 0; ii < 4; ii++)
            {
                td.resultPostHS[ii] = header[21 + ii];
            }

            td.CalInfoACC = new double[12];
            for (int ii = 0; ii < 12; ii++)
            {
                td.CalInfoACC[ii] = header[25 + ii];
            }
      
            td.MinDurFL = header[64];
            td.MinDurSL = header[65];
            td.MinDurPL = header[66];
            td.DeadBandTime = header[67];


            // Columns 61 and 62 hold rates, and inverting them gives the sample periods; a zero
            // rate gives infinity.
            td.dtACC = 1.0 / header[61];
            td.dtGYR = 1.0 / header[62];

            td.staticThresholdACC = header[69];
            td.staticThresholdGYR = header[70];

            if (header.Length >= 72)
            {
                // Any value above 0.001 counts as the flag being set.
                flipIMU = header[71] > 0.001;
            }

            if (regFlipIMU.HasValue)
            {
                System.Console.WriteLine(StringTable.Lookup(14986) + regFlipIMU.ToString());
            }
            // A non-null regFlipIMU argument overrides the header flag.
            flipIMU = regFlipIMU.GetValueOrDefault(flipIMU);
            System.Console.WriteLine(StringTable.Lookup(14928) + flipIMU.ToString());

            // Now parse the Json, which we will use to initialise the device model
            if (Lines.Length > endACC)
            {
                // Here we expect to find a line with the Json
                int jLoc = endACC;
                string jsonStr = "";
                // The JSON may span several rows, and collection stops at the first empty row or
                // at the end of the text.
                while (jLoc < Lines.Length && !string.IsNullOrEmpty(Lines[jLoc]))
                {
                    jsonStr += Lines[jLoc];
                    jLoc++;
                }

                if (!string.IsNullOrEmpty(jsonStr))
                {
                    JObject rawJson = null;
                    // A parse failure is only logged. rawJson then stays null, MEO is never set
                    // here, and the header fallback below builds the options.
                    try
                    {
                        rawJson = JObject.Parse(jsonStr);
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(StringTable.Lookup(14924));
                        System.Console.WriteLine(ex.ToString());
                    }                   
                    
                    if (rawJson != null)
                    {
                        // Update the default measurement type if overridden
                        if (rawJson[StringTable.Lookup(14894)] != null)
                        {
                            // The JSON value replaces the header's measurement type and is cast
                            // directly from its integer.
                            td.MeasurementType =
                            (BravodexModes)((int)rawJson[StringTable.Lookup(14894)]);
                        }

                        // Set flags
                        if(rawJson.ContainsKey(StringTable.Lookup(15330)))
                        {
                            td.FlagBravodexONE = (bool)rawJson[StringTable.Lookup(15330)];
                        }
                        if (rawJson.ContainsKey(StringTable.Lookup(15318)))
                        {
                            td.FlagBravodexSTICK = (bool)rawJson[StringTable.Lookup(15318)];
                        }

                        // Device to measure point offset
                        if (rawJson.ContainsKey(StringTable.Lookup(15299)))
                        {
                            td.ImuToMeasPoint = new double[3];
                            // Expects a comma-separated string, and the first three fields become
                            // the vector; a field that fails to parse leaves that component at 0.
                            string[] vectorStrSplit = rawJson[StringTable.Lookup(15299)].ToString().Split(',');
                            for (int ii = 0; ii < 3; ii++)
                            {
                                double.TryParse(vectorStrSplit[ii], NumberStyles.Any, CultureInfo.InvariantCulture, out td.ImuToMeasPoint[ii]);
                            }
                        }

                        // Do this after we've set the flags
                        if (rawJson.ContainsKey(StringTable.Lookup(14007)))
                        {
                            // CreateFromJSON receives the flags read above and a second JSON
                            // value. If a key lookup or the creation throws, the exception is
                            // swallowed and MEO stays null, so the header fallback applies.
                            try
                            {
                                string jsonStr0 = rawJson[StringTable.Lookup(14007)].ToString();
                                string jsonStr1 = rawJson[StringTable.Lookup(14011)].ToString();
                                td.MEO = BravodexEngineOptions.CreateFromJSON(
                                    jsonStr0, td.FlagBravodexONE, td.FlagBravodexSTICK, jsonStr1);
                            }
                            catch (Exception)
                            {

                            }
                        }

                        if (rawJson.ContainsKey(StringTable.Lookup(13982)))
                        {
                            // An array of Async Requests
                            var arrAsync = JsonConvert.DeserializeObject<List<string>>(rawJson[StringTable.Lookup(13982)].ToString());
                            // Each entry is a comma-separated string: the prefix of field 0 picks
                            // the type and field 1 is the timestamp. ChangePathType takes a
                            // case-insensitive BravodexPathType name in field 2; IgnorePoint takes
                            // the point timestamp in field 2 and a bool in field 3.
                            foreach (string asyncStr in arrAsync)
                            {
                                AsyncRequest request = new AsyncRequest();
                                // Any exception, such as a missing field or an unknown path type
                                // name, drops only that request, because Add is never reached.
                                try
                                {
                                    var parts = asyncStr.Split(',');
                                    if (parts[0].StartsWith(StringTable.Lookup(13911)))
                                    {
                                        request.AsyncRequestType = AsyncRequest.EnumAsyncRequestType.ChangePathType;
                                        request.PathType = (BravodexPath.BravodexPathType)Enum.Parse(typeof(BravodexPath.BravodexPathType), parts[2], true);
                                    }
                                    else if (parts[0].StartsWith(StringTable.Lookup(13915)))
                                    {
                                        double pointTimestamp = 0;
                                        double.TryParse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out pointTimestamp);
                                        request.AsyncRequestType = AsyncRequest.EnumAsyncRequestType.IgnorePoint;
                                        bool.TryParse(parts[3], out request.FlagIgnored);
                                        request.PointTimestamp = pointTimestamp;
                                    }
                                    else if (parts[0].StartsWith(StringTable.Lookup(13889)))
                                    {
                                        request.AsyncRequestType = AsyncRequest.EnumAsyncRequestType.DeleteLastPoint;
                                    }
                                    else if (parts[0].StartsWith(StringTable.Lookup(13893)))
                                    {
                                        request.AsyncRequestType = AsyncRequest.EnumAsyncRequestType.ResumeMeasurement;
                                    }
                                    else if (parts[0].StartsWith(StringTable.Lookup(13897)))
                                    {
                                        request.AsyncRequestType = AsyncRequest.EnumAsyncRequestType.PauseMeasurement;
                                    }
                                    else if (parts[0].StartsWith(StringTable.Lookup(13901)))
                                    {
                                        request.AsyncRequestType = AsyncRequest.EnumAsyncRequestType.TagIncrement;
                                    }

                                    double timestamp = 0;
                                    // If the timestamp fails to parse, the request keeps a
                                    // timestamp of 0.
                                    double.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out timestamp);
                                    request.Timestamp = timestamp;

                                    td.AsyncRequests.Add(request);
                                }
                                catch (Exception)
                                {

                                }

                            }

                        }

                    }

                    
                }

            }

            // Reached when there was no JSON, when it failed to parse, or when options creation
            // threw. The size test compares doubles exactly, so only header dimensions parsed as
            // exactly 0.06, 0.06 and 0.018 match it.
            if (td.MEO == null)
            {
                // No device model available from json, so we need to construct our custom model from the line header
                // As this is older CSV, it will not have the other attributes related to Filtering, or the Error Gain parameters
                // So to be backwards compatible, we'll use the summary flag/bool file or the L,W,H values
                if (td.FlagBravodexONE || (td.Length == 0.06 && td.Width == 0.06 && td.Depth == 0.018))
                {
                    // Bravodex Device
                    var deviceModel = DeviceModel.CreateBravodexONE(td.FlagBravodexSTICK);

                    // Override here to use the specified static thresholds
                    deviceModel.accelStaticThresh = td.staticThresholdACC;
                    deviceModel.gyroStaticThresh = td.staticThresholdGYR;

                    td.MEO = new BravodexEngineOptions(deviceModel);
                }
                else
                {
                    // Custom Device
                    var deviceModel = new DeviceModel(td.Length, td.Width, td.Depth, td.staticThresholdACC, td.staticThresholdGYR);
                    deviceModel.gyroDtTolerance = 0.5;
                    deviceModel.accelDtTolerance = 0.5;

                    // The custom model's sample rates are the header periods inverted back into
                    // rates.
                    deviceModel.SampleFreq_Gyro = 1.0 / td.dtGYR;
                    deviceModel.SampleFreq_Accel = 1.0 / td.dtACC;


                    // To support Bravodex One, we need to not use a value of -1 here..
                    // Set to 490 - the same as Bravodex One
                    deviceModel.MaxGyroDPS = 490;

                    deviceModel.ImuCalData_Accel = td.CalInfoACC;

                    td.MEO = new BravodexEngineOptions(deviceModel);                    
                }
                // These settings apply to both fallback models: the header location and minimum
                // durations, followed by fixed mode and filter choices.
                td.MEO.MeasurementType = td.MeasurementType;
                td.MEO.Latitude = td.Latitude;
                td.MEO.Longitude = td.Longitude;
                td.MEO.Altitude = td.Altitude;

                td.MEO.MinDurationFL = td.MinDurFL;
                td.MEO.MinDurationSL = td.MinDurSL;
                td.MEO.MinDurationPL = td.MinDurPL;

                td.MEO.QHS2Mode = BravodexEngineOptions.QHS2ModeEnum.Normal;
                td.MEO.VHS2Mode = BravodexEngineOptions.VHS2ModeEnum.AccelMagnitude;
                td.MEO.VErrMode = BravodexEngineOptions.VErrModeEnum.Pause;
                td.MEO.FilterType = BravodexEngineOptions.FilterTypeEnum.TypeB_25;
                td.MEO.AutoFinish = false;

                if (td.MeasurementType == BravodexModes.Trajectory3D)
                {
                    // Here we ensure that consecutive points will only be 5cm apart (for a constant speed).
                    td.MEO.RequestFlightPoints_DistanceSteps(0.05);
                }
            }


            // ------------------------------------------------
            // Read the sensor data from the File
            System.Console.WriteLine(StringTable.Lookup(13876) + td.MeasurementType.ToString());
            td.DataACC = new List<SensorSample>();
            td.DataGYR = new List<SensorSample>();

            // A gyroscope row is kept only when column 5 is below 0.5, and its reading comes from
            // columns 35 to 37.
            for (int i = 1; i <= endDtGYR; i++)
            {
                double[] data = ParseRow(Lines[i]);

                if (data[5] < 0.5)
                {
                    var sample = new SensorSample();
                    sample.Timestamp = data[0];

                    // Flipping swaps X and Y and negates Z; the accelerometer loop does the same.
                    if (flipIMU)
                    {
                        // Undo the custom rotation which a user request has knacked the axes about a bit
                        sample.data[0] = data[36];
                        sample.data[1] = data[35];
                        sample.data[2] = -data[37];
                    }
                    else
                    {
                        sample.data[0] = data[35];
                        sample.data[1] = data[36];
                        sample.data[2] = data[37];
                    }

                    // rounding[1] applies to gyroscope values and rounding[0] to accelerometer
                    // values.
                    if (rounding != null)
                    {
                        for (int jj = 0; jj < 3; jj++)
                        {
                            sample.data[jj] = RoundTo(sample.data[jj], rounding[1]);
                        }
                    }

                    td.DataGYR.Add(sample);
                }
            }

            for (int i = 1; i <= numACC; i++)
            {

                // Accelerometer rows follow the gyroscope rows. A row is kept when column 8 is
                // below 0.5, and columns 2 to 4 hold its reading.
                double[] data = ParseRow(Lines[endDtGYR + i]);

                if (data[8] < 0.5)
                {
                    SensorSample sample = new SensorSample();
                    sample.Timestamp = data[0];
                    if (flipIMU)
                    {
                        // Undo the custom rotation which a user request has knacked the axes about a bit
                        sample.data[0] = data[3];
                        sample.data[1] = data[2];
                        sample.data[2] = -data[4];
                    }
                    else
                    {
                        sample.data[0] = data[2];
                        sample.data[1] = data[3];
                        sample.data[2] = data[4];
                    }

                    if (rounding != null)
                    {
                        for (int jj = 0; jj < 3; jj++)
                        {
                            sample.data[jj] = RoundTo(sample.data[jj], rounding[0]);
                        }
                    }

                    td.DataACC.Add(sample);

                }
            }

            // Sort in ascending order
            if (td.AsyncRequests.Count > 0)
            {
                // List.Sort is not stable, so requests with equal timestamps may not keep their
                // file order.
                td.AsyncRequests.Sort((a, b) => a.Timestamp.CompareTo(b.Timestamp));
            }

            return td;
        }

        /// <summary>
        /// Rounds to the nearest multiple of rounding: 0.1234 with 0.01 gives 12 × 0.01, about
        /// 0.12. Math.Round rounds exact halves to the even neighbour, and a rounding of 0 gives
        /// NaN.
        /// </summary>
        public static double RoundTo(double value, double rounding)
        {
            return Math.Round(value / rounding, 0) * rounding;
        }

        // Split the file by the new line command
        // Each item contains a line corresponding to sensor data
        internal static string[] ReadLines(string filename)
        {
            string fileContents = File.ReadAllText(filename);

            // Convert rogue HTML text files
            fileContents = fileContents.Replace('\n', '\r');
            fileContents = fileContents.Replace(StringTable.Lookup(13866), StringTable.Lookup(14327));

            // Split on \r, which is our delimiter, and get number of lines
            return fileContents.Split('\r');
        }

        // Parse sensor data file
        // Split on commma
        // Get as a double[]
        internal static double[] ParseRow(string text)
        {
            // Special tokens map to NaN, positive infinity, negative infinity or 0, while empty
            // fields and unparsable text stay 0. The result therefore always has one entry per
            // comma-separated field.
            string[] data = text.Split(',');
            int dataLen = data.Length;
            double[] returnArray = new double[dataLen];
            for (int j = 0; j < dataLen; j++)
            {
                if (data[j] == StringTable.Lookup(14329))
                {
                    returnArray[j] = double.NaN;
                }
                else if (data[j] == StringTable.Lookup(14333))
                {
                    returnArray[j] = double.PositiveInfinity;
                }
                else if (data[j] == StringTable.Lookup(14310))
                {
                    returnArray[j] = double.NegativeInfinity;
                }
                else if (data[j] == StringTable.Lookup(14288))
                {
                    returnArray[j] = 0;
                }
                else if (data[j] != "" && !double.TryParse(data[j], NumberStyles.Any, CultureInfo.InvariantCulture, out returnArray[j]))
                {
                    returnArray[j] = 0;
                }
            }
            return returnArray;
        }

        // Read the file and convert its first line, comma delimited, to an array
        internal static double[] ReadHeaderValues(string filename)
        {
            string[] Lines = File.ReadAllText(filename).Replace('\n', '\r').Replace(StringTable.Lookup(14302), StringTable.Lookup(14273)).Split('\r');
            int lineLen = Lines[0].Split(',').Length;
            double[] returnArray = new double[lineLen];
            string[] lineSplit = Lines[0].Split(',');
            for (int j = 0; j < lineLen; j++)
            {
                if (lineSplit[j] != "")
                {
                    returnArray[j] = Convert.ToDouble(lineSplit[j], CultureInfo.InvariantCulture);
                }
            }
            return returnArray;
        }

        /// <summary>
        /// Columns are counted from Lines[1], so the text needs at least two rows, and a trailing
        /// empty row is dropped from the row count. A skipped first row does not advance iLast, so
        /// data rows are packed from index 0. A row with fewer fields than dataCols still advances
        /// iLast and stays all zeros, and unparsable values become 0.
        /// </summary>
        public static double[,] LoadCsvFileWithoutHeaderRow(string filename, bool skipFirstRow = true)
        {
            string fileContents = File.ReadAllText(filename);

            // Convert rogue HTML text files
            fileContents = fileContents.Replace('\n', '\r');
            fileContents = fileContents.Replace(StringTable.Lookup(14275), StringTable.Lookup(14278));

            // Split on \r, which is our delimiter, and get number of lines
            string[] Lines = fileContents.Split('\r');
            int dataRows = Lines.Length;

            // Which index contains the X value?
            int dataCols = Lines[1].Split(',').Length;

            // Just to ensure that we don't have an extra blank line
            if (Lines[Lines.Length - 1] == "")
            {
                dataRows--;
            }

            double[,] dataArray = new double[dataRows, dataCols];
            int iLast = 0;
            for (int i = 0; i < dataRows; i++)
            {
                // Skip first Row
                if(skipFirstRow && i == 0)
                {
                    continue;
                }

                var values = Lines[i].Split(',');

                // Number of values overall, removing description, is
                // dataArrayCols
                if (values.Length >= dataCols)
                {
                    for (int j = 0; j < dataCols; j++)
                    {
                        double val;
                        if (!double.TryParse(values[j], NumberStyles.Any, CultureInfo.InvariantCulture, out val))
                        {
                            val = 0;
                        }
                        dataArray[iLast, j] = val;
                    }
                }
                iLast++;
            }

            return dataArray;

        }

    }
}
