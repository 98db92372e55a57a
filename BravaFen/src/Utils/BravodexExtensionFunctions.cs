/*
 * Provides extension helpers for warnings, points and encoded payloads. ConsolidateAndSort and
 * BuildSummaryWarning group and count warnings by Level, and AssignWarningLevels derives Level
 * from LevelDetail, so levels need assigning before consolidation.
 * FindHighestPriorityWarningForLastStep picks one warning by step and detail. DecodeMSR first
 * reads a byte payload as UTF-8 text. If that yields no test data, it decrypts and
 * gzip-decompresses the payload, and the private header checks decide whether the content is data
 * or settings. The remaining methods give an average-and-outlier test, point distance, timestamp
 * proximity and a length projection.
 */
using BravaFen;
using BravaFen.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace BravaFen.Utils
{
    public static class BravodexExtensionFunctions
    {
        /// <summary>
        /// Returns the mean of the selected values and whether any value lies more than the allowed
        /// offset from it. The offset is avg times maxThresholdPercentage, raised to minOverride
        /// when smaller. Example: values 10, 12 and 20 give avg 14; 14 times 0.2 is 2.8, so
        /// minOverride 5 wins, and |20 - 14| = 6 &gt; 5 sets the flag. The Select is lazy and
        /// enumerated twice, so the selector runs twice per item, and an empty source makes Average
        /// throw.
        /// </summary>
        public static Tuple<double, bool> AverageAndTest<T>(this IEnumerable<T> source, Func<T, double> selector, double maxThresholdPercentage, double minOverride)
        {
            IEnumerable<double> collections = source.Select(selector);
            double avg = collections.Average();
            double maxOffset = avg * maxThresholdPercentage;
            if (maxOffset < minOverride)
            {
                maxOffset = minOverride;
            }

            bool flag = false;
            foreach (double value in collections)
            {
                if (Math.Abs(value - avg) > maxOffset)
                {
                    flag = true;
                    break;
                }
            }
            return new Tuple<double, bool>(avg, flag);
        }

        /// <summary>
        /// Keeps one representative per warning type and level and sets its Occurrences to how many
        /// warnings of that type share its level. Because each type's list is sorted by LevelDetail
        /// descending before Find, the representative is the one with the highest detail. Example:
        /// one type with Errors of detail 9 and 12 and a Warning of detail 3 yields Error 12 with
        /// Occurrences 2 and Warning 3 with Occurrences 1. Occurrences is written on the input
        /// objects themselves.
        /// </summary>
        public static List<BravodexWarning> ConsolidateAndSort(this List<BravodexWarning> warnings)
        {
            if (warnings == null || warnings.Count == 0)
            {
                return new List<BravodexWarning>();
            }

            List<BravodexWarning> warns = new List<BravodexWarning>();
            // Collects distinct types in first-seen order; this order decides how ties are placed
            // after the stable final sort.
            List<BravodexWarning.BravodexWarningType> types = new List<BravodexWarning.BravodexWarningType>();

            foreach (BravodexWarning warn in warnings)
            {
                if (!types.Contains(warn.WarningType))
                {
                    types.Add(warn.WarningType);
                }
            }

            foreach (BravodexWarning.BravodexWarningType wType in types)
            {
                // Sorting before Find means each Find below returns the highest-detail warning of
                // that level within the type.
                List<BravodexWarning> wars = new List<BravodexWarning>(warnings.FindAll(w => w.WarningType == wType).OrderByDescending(w => w.LevelDetail));
                BravodexWarning warn0 = wars.Find(w => w.Level == BravodexWarning.WarningLevel.Error);
                BravodexWarning warn1 = wars.Find(w => w.Level == BravodexWarning.WarningLevel.Warning);
                BravodexWarning warn2 = wars.Find(w => w.Level == BravodexWarning.WarningLevel.Tip);

                if (warn0 != null)
                {
                    warns.Add(warn0);
                    warn0.Occurrences = wars.Count(w => w.Level == BravodexWarning.WarningLevel.Error);
                }
                if (warn1 != null)
                {
                    warns.Add(warn1);
                    warn1.Occurrences = wars.Count(w => w.Level == BravodexWarning.WarningLevel.Warning);
                }
                if (warn2 != null)
                {
                    warns.Add(warn2);
                    warn2.Occurrences = wars.Count(w => w.Level == BravodexWarning.WarningLevel.Tip);
                }
            }

            // Reorders all representatives across types by detail; OrderByDescending is stable, so
            // equal details keep their type and level order.
            warns = new List<BravodexWarning>(warns.OrderByDescending(w => w.LevelDetail));

            // The summary counts levels over the full input list, not the consolidated one, and
            // takes its level from the top representative, so it sorts ahead of everything at
            // index 0.
            BravodexWarning war = warnings.BuildSummaryWarning(warns.First());
            warns.Insert(0, war);

            return warns;
        }

        /// <summary>
        /// Returns the first warning with the highest LevelDetail among those carrying the largest
        /// Step. The largest step always has at least one warning, so the loop ends on its first
        /// pass. The only exception is a negative maximum step, where the loop never runs and null
        /// is returned.
        /// </summary>
        public static BravodexWarning FindHighestPriorityWarningForLastStep(this List<BravodexWarning> warnings)
        {
            if (warnings == null)
            {
                return null;
            }
            if (warnings.Count == 0)
            {
                return null;
            }

            int s = warnings.Max(w => w.Step);

            BravodexWarning warning = null;
            while (warning == null && s >= 0)
            {
                List<BravodexWarning> warns1 = warnings.FindAll(w => w.Step == s);
                if (warns1.Count > 0)
                {
                    int lvl1 = warns1.Max(w => w.LevelDetail);
                    warning = warns1.Find(w => w.LevelDetail == lvl1);
                }
                --s;
            }

            return warning;
        }

        /// <summary>
        /// Maps LevelDetail to Level: 9 and above is Error, 1 to 8 is Warning, and 0 or below is
        /// Tip. Example: detail 8 gives Warning and 9 gives Error.
        /// </summary>
        internal static void AssignWarningLevels(this List<BravodexWarning> warnings)
        {
            foreach (BravodexWarning warning in warnings)
            {
                if (warning.LevelDetail > 8)
                {
                    warning.Level = BravodexWarning.WarningLevel.Error;
                }
                else if (warning.LevelDetail > 0)
                {
                    warning.Level = BravodexWarning.WarningLevel.Warning;
                }
                else
                {
                    warning.Level = BravodexWarning.WarningLevel.Tip;
                }
            }
        }

        /// <summary>
        /// Counts tips, warnings and errors across the list. The summary copies the given warning's
        /// Level and sets LevelDetail one higher, so it outranks that warning when sorted. When no
        /// warning is passed, the first one with the maximum detail is used, and Max then needs a
        /// non-empty list.
        /// </summary>
        internal static BravodexWarning BuildSummaryWarning(this List<BravodexWarning> warnings, BravodexWarning warning = null)
        {
            BravodexWarning war = new BravodexWarning
            {
                WarningType = BravodexWarning.BravodexWarningType.Summary,
                SummaryNumTips = warnings.Count(w => w.Level == BravodexWarning.WarningLevel.Tip),
                SummaryNumWarnings = warnings.Count(w => w.Level == BravodexWarning.WarningLevel.Warning),
                SummaryNumErrors = warnings.Count(w => w.Level == BravodexWarning.WarningLevel.Error),
            };

            if (warning == null)
            {
                int lvl1 = warnings.Max(w => w.LevelDetail);
                warning = warnings.First(w => w.LevelDetail == lvl1);
            }

            war.Level = warning.Level;
            war.LevelDetail = warning.LevelDetail + 1;

            return war;
        }

        /// <summary>
        /// Takes the norm of the difference of the two points' XYZ vectors when flag3D is set,
        /// otherwise of their ProjXYZ vectors.
        /// </summary>
        public static double DistanceToPoint(this BravodexPoint pt1, BravodexPoint pt2, bool flag3D)
        {
            double Dist;

            if (flag3D)
            {
                Dist = QuaternionMath.Norm(QuaternionMath.SubtractVectors(pt1.XYZ, pt2.XYZ));
            }
            else
            {
                Dist = QuaternionMath.Norm(QuaternionMath.SubtractVectors(pt1.ProjXYZ, pt2.ProjXYZ));
            }

            return Dist;
        }
        /// <summary>
        /// Classification returned by DecodeMSR: Data when test data parsed, a settings variant
        /// when a settings header matched, otherwise Unknown.
        /// </summary>
        public enum DataTypeEnum
        {
            Unknown, Data, SettingsV4, SettingsV5
        }

        /// <summary>
        /// Runs on the thread pool and returns the detected type, the decoded text and the parsed
        /// TestData. TestData is non-null only for Data, and an unrecognized payload gives Unknown
        /// with an empty string.
        /// </summary>
        public static async Task<Tuple<DataTypeEnum, string, TestData>> DecodeMSR(byte[] data, string key)
        {
            return await Task.Run(() =>
            {
                var dt = DataTypeEnum.Unknown;
                TestData td = null;
                string dts = string.Empty;
                // Plain-text path: the raw bytes are decoded as UTF-8 and checked first as data,
                // then as settings.
                if (DataIsV4or5(data)) // v4
                {
                    dt = DataTypeEnum.Data;
                    dts = Encoding.UTF8.GetString(data);
                    td = TestData.ParseContent(dts, null, null);
                }
                else
                {
                    var t = DataIsSettingsV4or5(data);
                    if (t != DataTypeEnum.Unknown)
                    {
                        dt = t;
                        dts = Encoding.UTF8.GetString(data);
                    }
                }

                // A null td includes the case where plain settings were recognized, so decryption
                // is still attempted. Plain settings results stay unless the decrypted text is
                // itself recognized and overwrites them.
                if (td == null)
                {
                    // Decrypting & Decompressing file
                    byte[] v6 = null;
                    // The out buffer, not the return value, decides whether the decrypted path
                    // continues.
                    BravodexCodec.TryDecryptEnvelope(out v6, new MemoryStream(data), key);
                    if (v6 != null)
                    {
                        string v7 = BravodexCodec.GzipDecompress(v6);
                        if (DataIsV6(v7))  // v6
                        {
                            dt = DataTypeEnum.Data;
                            dts = v7;
                            td = TestData.ParseContent(v7, null, null);
                        }
                        else
                        {
                            var t = DataIsSettingsV4or5T(v7);
                            if (t != DataTypeEnum.Unknown)
                            {
                                dt = t;
                                dts = v7;
                            }
                        }
                    }
                }

                return new Tuple<DataTypeEnum, string, TestData>(dt, dts, td);
            });
        }

        /// <summary>
        /// Accepts text that starts with the data header marker and whose first line holds at least
        /// 50 commas.
        /// </summary>
        private static bool DataIsV4or5(byte[] b)
        {
            string s3 = Encoding.UTF8.GetString(b);

            if (!s3.StartsWith(StringTable.Lookup(14695)))
                return false;

            TextReader textReader = new StringReader(s3);
            if (textReader.ReadLine().Count(c => c == ',') < 50)
                return false;

            return true;
        }

        private static DataTypeEnum DataIsSettingsV4or5(byte[] b)
        {
            return DataIsSettingsV4or5T(Encoding.UTF8.GetString(b));
        }

        /// <summary>
        /// Same shape test as DataIsV4or5 but with a different header marker, applied to decrypted
        /// and decompressed text.
        /// </summary>
        private static bool DataIsV6(string s)
        {
            if (!s.StartsWith(StringTable.Lookup(14703)))
                return false;

            TextReader textReader = new StringReader(s);
            if (textReader.ReadLine().Count(c => c == ',') < 50)
                return false;

            return true;
        }

        /// <summary>
        /// Checks the V5 pattern first, one header plus two required markers, so text matching both
        /// patterns counts as SettingsV5. The V4 pattern accepts either of two headers but needs
        /// both of its markers present.
        /// </summary>
        private static DataTypeEnum DataIsSettingsV4or5T(string s)
        {
            if (s.StartsWith(StringTable.Lookup(14676)) && s.Contains(StringTable.Lookup(14669)) && s.Contains(StringTable.Lookup(14635)))
                return DataTypeEnum.SettingsV5;

            if (s.StartsWith(StringTable.Lookup(14598)) || s.StartsWith(StringTable.Lookup(14606)))
            {
                if (!s.Contains(StringTable.Lookup(14069)))
                    return DataTypeEnum.Unknown;
                if (!s.Contains(StringTable.Lookup(14076)))
                    return DataTypeEnum.Unknown;

                return DataTypeEnum.SettingsV4;
            }
            return DataTypeEnum.Unknown;
        }

        /// <summary>
        /// Function works out if the Timestamps for two sets of data are within the supplied range
        /// </summary>
        public static bool IsTimestampInRange(double ts0, double ts1, double range)
        {
            // The comparison is strict: ts0 10.0, ts1 10.5 and range 0.5 return false.
            if (Math.Abs(ts0 - ts1) < range)
                return true;
            return false;
        }

        /// <summary>
        /// Copies each entry's Length in list order into a new list.
        /// </summary>
        public static List<double> ToLengthList(this List<BravodexLengthAndZ> lengthZ)
        {
            List<double> res = new List<double>();
            foreach (var mlz in lengthZ)
            {
                res.Add(mlz.Length);
            }
            return res;
        }
    }
}
