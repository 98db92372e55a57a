using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace BravaFen.Utils
{
    internal static class BravodexCodec
    {
        public static int ExportCount = 0;
        public static RNGCryptoServiceProvider RandomSource = new RNGCryptoServiceProvider();
        public static bool TryDecryptEnvelope(out byte[] decrypted, MemoryStream envelope, string privateKeyXml)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(privateKeyXml);
            byte[] header = new byte[16];
            byte[] encryptedKey = new byte[128];
            long length = envelope.Length;
            envelope.Position = 0L;
            envelope.Read(header, 0, 16);
            envelope.Read(encryptedKey, 0, 128);
            envelope.Read(header, 0, 16);
            byte[] payload = new byte[length - 160];
            envelope.Read(payload, 0, payload.Length);
            byte[] keyMaterial = RsaDecrypt(encryptedKey, rsa.ExportParameters(true), false);
            if (keyMaterial == null)
            {
                decrypted = null;
                return false;
            }
            byte[] key = new byte[16];
            byte[] iv = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                key[i] = keyMaterial[16 + i];
                iv[i] = keyMaterial[32 + i];
            }
            byte[] plain = AesDecrypt(payload, key, iv);
            bool result = true;
            decrypted = plain;
            return result;
        }
        private static byte[] AesDecrypt(byte[] cipherText, byte[] key, byte[] iv)
        {
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException(StringTable.Lookup(16262));
            }
            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException(StringTable.Lookup(13696));
            }
            if (iv == null || iv.Length == 0)
            {
                throw new ArgumentNullException(StringTable.Lookup(12982));
            }
            byte[] result = null;
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                ICryptoTransform transform = aes.CreateDecryptor(aes.Key, aes.IV);
                using (MemoryStream memoryStream = new MemoryStream(cipherText))
                {
                    using (CryptoStream stream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
                    {
                        using (BinaryReader binaryReader = new BinaryReader(stream))
                        {
                            result = binaryReader.ReadBytes(cipherText.Length);
                        }
                    }
                }
            }
            return result;
        }
        public static byte[] RsaDecrypt(byte[] data, RSAParameters parameters, bool useOaep)
        {
            try
            {
                byte[] result;
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(parameters);
                    result = rsa.Decrypt(data, useOaep);
                }
                return result;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
        public static byte[] GenerateRandomBytes(int count)
        {
            byte[] array = new byte[count];
            RandomSource.GetBytes(array, 0, count);
            return array;
        }
        internal static void CopyStream(Stream source, Stream destination)
        {
            byte[] buffer = new byte[4096];
            int count;
            while ((count = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, count);
            }
        }
        internal static byte[] GzipCompress(string text)
        {
            using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                using (MemoryStream compressed = new MemoryStream())
                {
                    using (GZipStream destination = new GZipStream(compressed, CompressionMode.Compress))
                    {
                        CopyStream(memoryStream, destination);
                    }
                    return compressed.ToArray();
                }
            }
        }
        internal static string GzipDecompress(byte[] data)
        {
            using (MemoryStream memoryStream = new MemoryStream(data))
            {
                using (MemoryStream decompressed = new MemoryStream())
                {
                    using (GZipStream source = new GZipStream(memoryStream, CompressionMode.Decompress))
                    {
                        CopyStream(source, decompressed);
                    }
                    return Encoding.UTF8.GetString(decompressed.ToArray());
                }
            }
        }
        public static string ToEncryptedJson(this BravodexResult result, string passphrase)
        {
            JObject jObject = new JObject();
            jObject[StringTable.Lookup(13260)] = result.UtcTime.Ticks;
            jObject[StringTable.Lookup(13201)] = BravodexEngine.Version;
            jObject[StringTable.Lookup(13157)] = JsonConvert.SerializeObject(GenerateRandomBytes(32));
            byte[] compressed = GzipCompress(result.ToJObject().ToString());
            SHA256 sha = SHA256.Create();
            byte[] key = sha.ComputeHash(Encoding.UTF8.GetBytes(result.UtcTime.ToString(CultureInfo.InvariantCulture)));
            byte[] ivHash = sha.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
            jObject[StringTable.Lookup(13161)] = string.Format(StringTable.Lookup(13166), key.Length, ExportCount++, ivHash.Length);
            byte[] encrypted = null;
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                ICryptoTransform encryptor;
                if (ivHash.Length > 16)
                {
                    byte[] iv = new byte[16];
                    Array.Copy(ivHash, 0, iv, 0, 16);
                    aes.IV = iv;
                }
                else
                {
                    aes.IV = ivHash;
                }
                encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    memoryStream.Write(GenerateRandomBytes(32), 0, key.Length);
                    memoryStream.Write(ivHash, 0, ivHash.Length);
                    using (CryptoStream stream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (BinaryWriter binaryWriter = new BinaryWriter(stream))
                        {
                            binaryWriter.Write(compressed);
                        }
                    }
                    encrypted = memoryStream.ToArray();
                }
            }
            jObject[StringTable.Lookup(13134)] = JsonConvert.SerializeObject(encrypted);
            return jObject.ToString();
        }
        public static BravodexResult FromEncryptedJson(string json, string passphrase, BravodexModes mode = BravodexModes.Points3D)
        {
            BravodexResult result = new BravodexResult();
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Local,
                DateParseHandling = DateParseHandling.DateTimeOffset
            };
            var jObject = JsonConvert.DeserializeObject<JObject>(json, settings);
            byte[] data = JsonConvert.DeserializeObject<byte[]>(jObject[StringTable.Lookup(12470)].ToString());
            int formatVersion = 3;
            int libraryVersion = 0;
            int ivOffset = 32;
            int ivLength = 32;
            int dataOffset = 0;
            byte[] key;
            byte[] iv;
            if (jObject.ContainsKey(StringTable.Lookup(12475)))
            {
                result.UtcTime = new DateTime((long)jObject[StringTable.Lookup(12448)]);
                string[] parts = jObject[StringTable.Lookup(12475)].ToString().Split(',');
                int.TryParse(parts[1], out ivOffset);
                int.TryParse(parts[3], out ivLength);
                key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(result.UtcTime.ToString(CultureInfo.InvariantCulture)));
                iv = new byte[ivLength];
                Array.Copy(data, ivOffset, iv, 0, ivLength);
                dataOffset = ivOffset + ivLength;
                string[] versionParts = jObject[StringTable.Lookup(12451)].ToString().Split('b');
                if (versionParts.Length == 2)
                {
                    if (char.IsLetter(versionParts[1][versionParts[1].Length - 1]))
                    {
                        versionParts[1] = versionParts[1].Remove(versionParts[1].Length - 1);
                    }
                    if (int.TryParse(versionParts[1], out var parsedVersion))
                    {
                        libraryVersion = parsedVersion;
                    }
                }
            }
            else
            {
                formatVersion = 2;
                DateTime timestamp = (DateTime)jObject[StringTable.Lookup(12448)];
                result.UtcTime = timestamp.ToUniversalTime();
                if (jObject.ContainsKey(StringTable.Lookup(12451)))
                {
                    key = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(timestamp.ToString(CultureInfo.InvariantCulture)));
                    iv = new byte[16];
                    Array.Copy(data, 24, iv, 0, 16);
                    dataOffset = 40;
                }
                else
                {
                    MD5 md5 = MD5.Create();
                    key = md5.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
                    iv = md5.ComputeHash(Encoding.UTF8.GetBytes(timestamp.ToString(CultureInfo.InvariantCulture)));
                    dataOffset = 0;
                }
            }
            byte[] decrypted = null;
            using (Aes aes = Aes.Create())
            {
                ICryptoTransform transform;
                if (iv.Length > 16)
                {
                    byte[] truncatedIv = new byte[16];
                    Array.Copy(iv, 0, truncatedIv, 0, 16);
                    aes.IV = truncatedIv;
                }
                else
                {
                    aes.IV = iv;
                }
                aes.Key = key;
                transform = aes.CreateDecryptor(aes.Key, aes.IV);
                using (MemoryStream memoryStream = new MemoryStream(data))
                {
                    memoryStream.Seek(dataOffset, SeekOrigin.Begin);
                    using (CryptoStream stream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
                    {
                        using (BinaryReader binaryReader = new BinaryReader(stream))
                        {
                            decrypted = binaryReader.ReadBytes(data.Length);
                        }
                    }
                }
            }
            JObject payload = JObject.Parse(GzipDecompress(decrypted));
            if (formatVersion == 3)
            {
                result.PopulateFromJson(payload, mode);
            }
            else
            {
                result.PopulateLegacyFromJson(payload, mode);
            }
            if (result.HasSubLayers())
            {
                foreach (BravodexResult item in result.SubLayers)
                {
                    BravodexCodec.NormalizeResult(item, libraryVersion, formatVersion);
                }
            }
            BravodexCodec.NormalizeResult(result, libraryVersion, formatVersion);
            result.CalculatePoints(false);
            return result;
        }
        public static void NormalizeResult(BravodexResult result, int version, int formatVersion)
        {
            if (!result.FlagFlightPoints && result.InternalPoints.Find((BravodexInternalPoint x) => x.IsFlightPoint) != null)
            {
                result.FlagFlightPoints = true;
            }
            if (result.FlagFlightPoints)
            {
                foreach (BravodexInternalPoint point in result.InternalPoints)
                {
                    foreach (BravodexWarning warning in point.Warnings)
                    {
                        warning.PointID = point.ID;
                        warning.FirstPointId = point.ID;
                    }
                }
            }
            if (version <= 101 && result.FlagFlightPoints)
            {
                int newId = 0;
                foreach (BravodexInternalPoint point in result.InternalPoints)
                {
                    foreach (BravodexWarning warning in result.Warnings.FindAll((BravodexWarning w) => w.PointID == point.ID))
                    {
                        warning.PointID = newId;
                        warning.FirstPointId = newId;
                    }
                    point.ID = newId;
                    newId++;
                }
                foreach (BravodexInternalPoint point in result.InternalPoints)
                {
                    if (point.Warnings.Count <= 0)
                    {
                        continue;
                    }
                    foreach (BravodexWarning warning in point.Warnings)
                    {
                        if (warning.PointID > 0 && warning.PointID != point.ID)
                        {
                            warning.PointID = point.ID;
                            warning.FirstPointId = point.ID;
                        }
                    }
                }
            }
            if (formatVersion == 3 && version < 57)
            {
                foreach (BravodexInternalPoint point in result.InternalPoints)
                {
                    foreach (BravodexWarning warning in point.Warnings)
                    {
                        warning.NormalizeWarningType();
                    }
                }
            }
            if (version < 19 || formatVersion == 2)
            {
                if (result.InternalPoints.Count > 0 && !result.FlagFlightPoints)
                {
                    BravodexInternalPoint startPoint = new BravodexInternalPoint();
                    startPoint.ID = result.InternalPoints[0].ID - 1;
                    startPoint.IsPausePoint = true;
                    startPoint.MovementTime = 0.0;
                    startPoint.Timestamp = result.InternalPoints[0].Timestamp - result.InternalPoints[0].MovementTime;
                    startPoint.Quat = result.StartQuat;
                    startPoint.Quat_PreHS = result.StartQuat;
                    startPoint.XYZ_BF = new double[3];
                    startPoint.XYZ_LF = new double[3];
                    startPoint.XYZ_RawPreHS = new double[3];
                    result.InternalPoints.Insert(0, startPoint);
                }
            }
            if (result.NeedsOrientationAlignment)
            {
                BravodexCodec.AlignOrientation(result);
            }
            if (formatVersion == 3 && !string.IsNullOrEmpty(result.ToolCommandsJson))
            {
                try
                {
                    List<string> commands = JsonConvert.DeserializeObject<List<string>>(result.ToolCommandsJson);
                    if (commands != null)
                    {
                        foreach (string command in commands)
                        {
                            BravodexTool tool = BravodexTool.CreateFromCommand(command, result);
                            if (tool is BravodexCompleteTool)
                            {
                                result.HasLoadedCompleteTool = true;
                            }
                            result.Tools.Add(tool);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            result.ToolCommandsJson = string.Empty;
        }
        internal static void AlignOrientation(BravodexResult result)
        {
            double[] halfTurnInverse = QuaternionMath.ScaleVector(QuaternionMath.HalfTurnXY, -1.0);
            QuaternionMath.Multiply(result.DevModel.ImuBFCorrectQ, halfTurnInverse);
            BravodexInternalPoint first = result.InternalPoints.First();
            double[] firstQuat = new double[4] { first.Quat[0], first.Quat[1], first.Quat[2], first.Quat[3] };
            double[] measOffset = new double[3]
            {
                result.DevModel.ImuToMeasPoint[1],
                result.DevModel.ImuToMeasPoint[0],
                -result.DevModel.ImuToMeasPoint[2]
            };
            double[] flipZ = new double[4] { 0.0, 0.0, 1.0, 0.0 };
            foreach (BravodexInternalPoint item in result.InternalPoints)
            {
                double[] quat = item.Quat;
                double[] firstOffset = QuaternionMath.RotateVector(measOffset, firstQuat, false);
                double alignment = QuaternionMath.Dot(QuaternionMath.RotateVector(measOffset, quat, false), firstOffset);
                double[] delta;
                if (alignment > 0.9999)
                {
                    delta = new double[4] { 1.0, 0.0, 0.0, 0.0 };
                }
                else if (alignment < -0.9999)
                {
                    delta = new double[4] { 0.0, 0.0, 0.0, 1.0 };
                }
                else
                {
                    delta = QuaternionMath.Divide(firstQuat, quat);
                }
                double[] rotatedOffset = QuaternionMath.RotateVector(measOffset, delta, false);
                double[] offsetShift = QuaternionMath.SubtractVectors(measOffset, rotatedOffset);
                double[] localFrame = QuaternionMath.RotateVector(QuaternionMath.SubtractVectors(QuaternionMath.RotateVector(QuaternionMath.RotateVector(item.XYZ_LF, flipZ, true), firstQuat, true), offsetShift), firstQuat, false);
                DeviceGeometryExtensions.AssignFrameCoordinates(result.DevModel, item, localFrame, firstQuat, quat, true);
                item.Quat = QuaternionMath.ConjugateSandwich(item.Quat);
                item.Quat_PreHS = QuaternionMath.ConjugateSandwich(item.Quat_PreHS);
            }
            result.NeedsOrientationAlignment = false;
        }
        public static JObject ToJObject(this BravodexResult result)
        {
            JObject jObject = new JObject();
            jObject[StringTable.Lookup(12749)] = result.UtcTime;
            jObject[StringTable.Lookup(12695)] = result.Mode.ToString();
            jObject[StringTable.Lookup(12681)] = result.TotalTime;
            jObject[StringTable.Lookup(12581)] = result.NeedsOrientationAlignment;
            jObject[StringTable.Lookup(12570)] = JsonConvert.SerializeObject(result.StartQuat);
            jObject[StringTable.Lookup(12003)] = JsonConvert.SerializeObject(result.InternalPoints);
            jObject[StringTable.Lookup(12013)] = JsonConvert.SerializeObject(result.DevModel);
            List<string> tools = new List<string>();
            foreach (BravodexTool tool in result.Tools)
            {
                tools.Add(tool.Describe());
            }
            jObject[StringTable.Lookup(11958)] = JsonConvert.SerializeObject(tools);
            jObject[StringTable.Lookup(11943)] = result.ProjectionMode.ToString();
            jObject[StringTable.Lookup(11901)] = result.Projector.EffectiveAzimuth;
            jObject[StringTable.Lookup(11879)] = result.Projector.EffectiveElevation;
            List<string> targets = new List<string>();
            foreach (BravodexPoint targetPoint in result.TargetPoints)
            {
                targets.Add(targetPoint.ExportTargetPoint());
            }
            jObject[StringTable.Lookup(11861)] = JsonConvert.SerializeObject(targets);
            List<string> paths = new List<string>();
            List<BravodexPath> sourcePaths = result.Paths;
            bool hasWalls = false;
            if (result.PathsBeforeWalls != null && result.HasToolOfType(typeof(BravodexWallExtrapolationTool)) && result.PathsBeforeWalls.Count > 0)
            {
                sourcePaths = result.PathsBeforeWalls;
                hasWalls = true;
            }
            foreach (BravodexPath item in sourcePaths)
            {
                if (item.PathType == BravodexPath.BravodexPathType.Wall)
                {
                    hasWalls = true;
                }
                paths.Add(item.ToJson());
            }
            jObject[StringTable.Lookup(11842)] = JsonConvert.SerializeObject(paths);
            if (!hasWalls)
            {
                jObject[StringTable.Lookup(11848)] = result.StartPoint?.ID ?? -1;
                jObject[StringTable.Lookup(11829)] = result.FinishPoint?.ID ?? -1;
            }
            else
            {
                jObject[StringTable.Lookup(11848)] = result.StartPointBeforeWalls?.ID ?? -1;
                jObject[StringTable.Lookup(11829)] = result.FinishPointBeforeWalls?.ID ?? -1;
            }
            jObject[StringTable.Lookup(11811)] = result.DatumPoint?.ID ?? -1;
            jObject[StringTable.Lookup(11792)] = result.FlagFlightPoints;
            if (result.HasSubLayers())
            {
                List<string> subLayers = new List<string>();
                foreach (BravodexResult subLayer in result.SubLayers)
                {
                    subLayers.Add(subLayer.ToJObject().ToString());
                }
                jObject[StringTable.Lookup(11805)] = JsonConvert.SerializeObject(subLayers);
            }
            return jObject;
        }
        public static void PopulateFromJson(this BravodexResult result, JObject json, BravodexModes defaultMode = BravodexModes.Calibration)
        {
            result.Mode = (BravodexModes)Enum.Parse(typeof(BravodexModes), json[StringTable.Lookup(11780)].ToString(), ignoreCase: true);
            if (result.Mode == BravodexModes.NotSet)
            {
                result.Mode = defaultMode;
            }
            result.TotalTime = (int)json[StringTable.Lookup(11785)];
            result.NeedsOrientationAlignment = (bool)json[StringTable.Lookup(12275)];
            result.StartQuat = JsonConvert.DeserializeObject<double[]>(json[StringTable.Lookup(12257)].ToString());
            result.InternalPoints = JsonConvert.DeserializeObject<List<BravodexInternalPoint>>(BravodexInternalPoint.PrepDeserialization(json[StringTable.Lookup(12264)].ToString()));
            result.DevModel = JsonConvert.DeserializeObject<DeviceModel>(json[StringTable.Lookup(12267)].ToString());
            foreach (BravodexInternalPoint item in result.InternalPoints)
            {
                foreach (BravodexWarning warning in item.Warnings)
                {
                    warning.PointID = item.ID;
                    warning.FirstPointId = item.ID;
                }
                if (item.IsAutoIgnored)
                {
                    result.AutoIgnoredPointIds.Add(item.ID);
                }
            }
            if (json.ContainsKey(StringTable.Lookup(12242)))
            {
                result.FlagFlightPoints = (bool)json[StringTable.Lookup(12242)];
            }
            result.ProjectionMode = (ProjectionModeEnum)Enum.Parse(typeof(ProjectionModeEnum), json[StringTable.Lookup(12255)].ToString(), ignoreCase: true);
            result.Projector.ProjectionMode = result.ProjectionMode;
            double orbit = result.Projector.EffectiveAzimuth;
            double elevation = result.Projector.EffectiveElevation;
            try
            {
                if (json.ContainsKey(StringTable.Lookup(12238)) && json.ContainsKey(StringTable.Lookup(12216)))
                {
                    orbit = (double)json[StringTable.Lookup(12238)];
                    elevation = (double)json[StringTable.Lookup(12216)];
                    result.SetOrbitAndElevation(orbit, elevation);
                }
            }
            catch (Exception)
            {
            }
            if (json.ContainsKey(StringTable.Lookup(12198)))
            {
                List<string> paths = JsonConvert.DeserializeObject<List<string>>(json[StringTable.Lookup(12198)].ToString());
                foreach (string pathJson in paths)
                {
                    BravodexPath bravodexPath = BravodexPath.FromJson(result, pathJson);
                    if (bravodexPath != null)
                    {
                        result.Paths.Add(bravodexPath);
                    }
                }
            }
            if (json.ContainsKey(StringTable.Lookup(12204)))
            {
                result.StartPoint = new BravodexPoint
                {
                    ID = (int)json[StringTable.Lookup(12204)]
                };
                result.FinishPoint = new BravodexPoint
                {
                    ID = (int)json[StringTable.Lookup(12185)]
                };
                result.DatumPoint = new BravodexPoint
                {
                    ID = (int)json[StringTable.Lookup(12157)]
                };
            }
            if (json.ContainsKey(StringTable.Lookup(12091)))
            {
                List<string> targets = JsonConvert.DeserializeObject<List<string>>(json[StringTable.Lookup(12091)].ToString());
                foreach (string target in targets)
                {
                    result.AddTargetPoint(BravodexPoint.ImportTargetPoint(target));
                }
            }
            if (json.ContainsKey(StringTable.Lookup(12038)))
            {
                List<string> subLayers = JsonConvert.DeserializeObject<List<string>>(json[StringTable.Lookup(12038)].ToString());
                result.SubLayers = new List<BravodexResult>();
                foreach (string subLayerJson in subLayers)
                {
                    BravodexResult subLayer = new BravodexResult();
                    subLayer.UtcTime = result.UtcTime;
                    JObject subJson = JObject.Parse(subLayerJson);
                    subLayer.PopulateFromJson(subJson, result.Mode);
                    subLayer.ParentLayer = result;
                    result.SubLayers.Add(subLayer);
                }
            }
            if (json.ContainsKey(StringTable.Lookup(11482)))
            {
                result.ToolCommandsJson = json[StringTable.Lookup(11482)].ToString();
            }
        }
        public static void PopulateLegacyFromJson(this BravodexResult result, JObject json, BravodexModes mode)
        {
            result.UseBodyFrame = true;
            result.Mode = mode;
            result.ProjectionMode = ProjectionModeEnum.PlanView;
            result.TotalTime = (double)json[StringTable.Lookup(11396)];
            result.NeedsOrientationAlignment = (bool)json[StringTable.Lookup(11377)];
            result.StartQuat = JsonConvert.DeserializeObject<double[]>(json[StringTable.Lookup(11391)].ToString());
            result.DevModel = JsonConvert.DeserializeObject<DeviceModel>(json[StringTable.Lookup(11366)].ToString());
            List<JObject> pointObjects = JsonConvert.DeserializeObject<List<JObject>>(json[StringTable.Lookup(11373)].ToString());
            result.FlagFlightPoints = pointObjects.Count > 0;
            result.InternalPoints = new List<BravodexInternalPoint>();
            int pointCount = (int)json[StringTable.Lookup(11354)];
            double timestamp = 0.0;
            double segmentTime = result.TotalTime / pointCount;
            JsonConvert.DeserializeObject<double[]>(json[StringTable.Lookup(11331)].ToString());
            JsonConvert.DeserializeObject<double[]>(json[StringTable.Lookup(11339)].ToString());
            JsonConvert.DeserializeObject<List<double[]>>(json[StringTable.Lookup(11315)].ToString());
            List<double[]> bodyPositions = JsonConvert.DeserializeObject<List<double[]>>(json[StringTable.Lookup(11324)].ToString());
            List<double[]> quats = JsonConvert.DeserializeObject<List<double[]>>(json[StringTable.Lookup(11301)].ToString());
            double[] flipZ = new double[4] { 0.0, 0.0, 1.0, 0.0 };
            List<JObject> segments = JsonConvert.DeserializeObject<List<JObject>>(json[StringTable.Lookup(11307)].ToString());
            int segmentIndex = 0;
            int tag = 0;
            if (mode == BravodexModes.DigitalLevel)
            {
                result.GravityVectors = bodyPositions;
                for (int i = 0; i < pointCount; i++)
                {
                    BravodexInternalPoint point = new BravodexInternalPoint();
                    point.ID = i * 2 + 1;
                    point.MovementTime = segmentTime;
                    timestamp += segmentTime;
                    point.Timestamp = timestamp;
                    point.IsPausePoint = true;
                    point.Quat_PreHS = new double[4] { 1.0, 0.0, 0.0, 0.0 };
                    point.Quat = quats[i];
                    point.XYZ_RawPreHS = new double[3];
                    point.XYZ_BF = new double[3];
                    point.XYZ_LF = new double[3];
                    result.InternalPoints.Add(point);
                }
                return;
            }
            if (result.FlagFlightPoints)
            {
                quats.Insert(0, result.StartQuat);
                double[] flip = new double[4] { 0.0, 0.0, 1.0, 0.0 };
                int pointId = 0;
                int flightIndex = 0;
                foreach (JObject item in pointObjects)
                {
                    double[] xYZ_LF = JsonConvert.DeserializeObject<double[]>(item[StringTable.Lookup(11292)].ToString());
                    int pointType = (int)item[StringTable.Lookup(11264)];
                    double[] quatNew;
                    if (item.ContainsKey(StringTable.Lookup(11761)))
                    {
                        quatNew = JsonConvert.DeserializeObject<double[]>(item[StringTable.Lookup(11761)].ToString());
                    }
                    else
                    {
                        quatNew = quats[pointId];
                    }
                    BravodexInternalPoint point = new BravodexInternalPoint();
                    if (pointType == 0)
                    {
                        point.MovementTime = segmentTime;
                        timestamp += segmentTime;
                        point.Timestamp = timestamp;
                        point.IsPausePoint = true;
                        flightIndex = 0;
                    }
                    else
                    {
                        point.IsFlightPoint = true;
                        point.Timestamp = timestamp + flightIndex / result.DevModel.SampleFreq_Accel;
                        flightIndex++;
                    }
                    point.ID = pointId;
                    point.Tag = tag;
                    point.Quat_PreHS = new double[4] { 1.0, 0.0, 0.0, 0.0 };
                    point.Quat = quatNew;
                    point.XYZ_RawPreHS = new double[3];
                    point.XYZ_LF = xYZ_LF;
                    double[] rotated = QuaternionMath.RotateVector(xYZ_LF, flip, true);
                    point.XYZ_BF = QuaternionMath.RotateVector(rotated, result.StartQuat, true);
                    result.InternalPoints.Add(point);
                    if (point.IsPausePoint)
                    {
                        pointId++;
                    }
                }
                return;
            }
            for (int j = 0; j < pointCount; j++)
            {
                BravodexInternalPoint point = new BravodexInternalPoint();
                point.ID = j * 2 + 1;
                point.Tag = tag;
                point.MovementTime = segmentTime;
                timestamp += segmentTime;
                point.Timestamp = timestamp;
                point.IsPausePoint = true;
                point.Quat_PreHS = new double[4] { 1.0, 0.0, 0.0, 0.0 };
                point.Quat = quats[j];
                point.XYZ_RawPreHS = new double[3];
                point.XYZ_BF = bodyPositions[j];
                double[] corrected = QuaternionMath.RotateVector(QuaternionMath.RotateVector(bodyPositions[j], result.DevModel.ImuBFCorrectQ, true), result.StartQuat, false);
                point.XYZ_LF = QuaternionMath.RotateVector(corrected, flipZ, false);
                result.InternalPoints.Add(point);
                if (segments != null && segmentIndex < segments.Count && (int)segments[segmentIndex][StringTable.Lookup(11766)] + 1 == result.InternalPoints.Count)
                {
                    tag++;
                    segmentIndex++;
                }
            }
        }
    }
}
