/*
 * Compares version strings as System.Version values after ParseVersions normalizes them. When
 * either string fails to parse, the boolean checks return false and DoCompareTo returns 0, so an
 * unparseable pair counts as equal to DoCompareTo but not to IsEqualTo.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Numerics;

namespace SolsaVel.Core
{
    public static class Versions
    {
        public static bool IsGreaterThan(this string referenceVersion, string comparisonVersion)
        {
            if (!ParseVersions(referenceVersion, comparisonVersion, out var firstVersion, out var secondVersion))
                return false;

            return firstVersion > secondVersion;
        }

        public static bool IsGreaterThanOrEqualTo(this string referenceVersion, string comparisonVersion)
        {
            if (!ParseVersions(referenceVersion, comparisonVersion, out var firstVersion, out var secondVersion))
                return false;

            return firstVersion >= secondVersion;
        }

        public static bool IsEqualTo(this string referenceVersion, string comparisonVersion)
        {
            if (!ParseVersions(referenceVersion, comparisonVersion, out var firstVersion, out var secondVersion))
                return false;

            return firstVersion == secondVersion;
        }

        public static int DoCompareTo(this string referenceVersion, string comparisonVersion)
        {
            if (!ParseVersions(referenceVersion, comparisonVersion, out var firstVersion, out var secondVersion))
                return 0;

            return firstVersion.CompareTo(secondVersion);
        }

        /// <summary>
        /// A bare integer such as "3" gets ".0" added because Version.TryParse needs at least two
        /// parts. "1.2" and "1.2.0" stay distinct, because the missing build part counts as lower,
        /// so "1.2" compares below "1.2.0".
        /// </summary>
        private static bool ParseVersions(string referenceVersion, string comparisonVersion, out Version firstVersion,
            out Version secondVersion)
        {
            var version1 = referenceVersion;
            var version2 = comparisonVersion;

            if (int.TryParse(version1, out _))
                version1 += ".0";

            if (int.TryParse(version2, out _))
                version2 += ".0";

            var parsed = Version.TryParse(version1, out firstVersion);

            // The non-short-circuit &= runs both parses, so both out values are always assigned.
            parsed &= Version.TryParse(version2, out secondVersion);

            return parsed;
        }
    }
}
