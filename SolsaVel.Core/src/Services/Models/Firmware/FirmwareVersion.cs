/*
 * Represents a device firmware version by its name string, with an optional SKU and image path.
 * Fixed instances stand for the unknown and corrupt states and for threshold versions. Equality
 * and ordering look only at Name, through the Versions helper; the SKU and image path take no
 * part. Unknown and Corrupt count as invalid, and the < and > operators rank them below every
 * valid version.
 */
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Utilities;
using System;

namespace SolsaVel.Core.Services.Models.Firmware
{
    public class FirmwareVersion : IComparable
    {
        /// <summary>
        /// IsValid and DisplayName detect the sentinels through ==, which compares names, so any
        /// instance named "Unknown" or "N/A" also counts as a sentinel.
        /// </summary>
        public static FirmwareVersion Unknown { get; } = new FirmwareVersion ("Unknown");

        public static FirmwareVersion Corrupt { get; } = new FirmwareVersion ("N/A");

        /// <summary>
        /// Fixed threshold versions, compared against other versions through the operators below.
        /// </summary>
        public static FirmwareVersion RotateSupportEnabled { get; } = new FirmwareVersion("1.28");

        public static FirmwareVersion DoubleTapSensitivityEnabled { get; } = new FirmwareVersion("1.23");

        public static FirmwareVersion FloatComputationSupported { get; } = new FirmwareVersion("1.16");

        public static FirmwareVersion M2ProChargingFix { get; } = new FirmwareVersion("2.20");

        public static FirmwareVersion MinVersionExclusive { get; } = new FirmwareVersion("1.10");

        public string Name { get; set; }

        public string FirmwareImagePath { get; set; }

        public BluetoothConstants.BravodexSku Sku { get; set; }

        public bool IsValid => this != Corrupt && this != Unknown;

        public string DisplayName
        {
            get
            {
                if (this == Unknown)
                    return Localisation.Firmware_Version_Unknown;

                if (this == Corrupt)
                    return Localisation.Firmware_Version_Corrupt;

                return Name;
            }
        }

        /// <summary>
        /// Sku defaults to BravodexOne when not given.
        /// </summary>
        public FirmwareVersion(
            string name,
            BluetoothConstants.BravodexSku sku = BluetoothConstants.BravodexSku.BravodexOne,
            string firmwareImagePath = default)
        {
            // Null or empty names are rejected because Equals, GetHashCode and ToString all use
            // Name without a null check.
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            Name = name;
            Sku = sku;
            FirmwareImagePath = firmwareImagePath;
        }

        public static bool operator == (FirmwareVersion obj1, FirmwareVersion obj2)
        {
            if (ReferenceEquals(obj1, obj2))
                return true;

            if (obj1 is null)
                return false;

            if (obj2 is null)
                return false;

            return obj1.Equals(obj2);
        }

        public static bool operator != (FirmwareVersion obj1, FirmwareVersion obj2) => !(obj1 == obj2);

        public static bool operator < (FirmwareVersion obj1, FirmwareVersion obj2)
        {
            if (obj1 is null)
                throw new ArgumentNullException(nameof(obj1));

            if (obj2 is null)
                throw new ArgumentNullException(nameof(obj2));

            // An invalid version ranks below a valid one, so Unknown < 1.10 is true. When both are
            // valid or both are invalid, the names decide.
            if (!obj1.IsValid && obj2.IsValid)
                return true;

            if (obj1.IsValid && !obj2.IsValid)
                return false;

            return Versions.IsGreaterThan (obj2.Name, obj1.Name);
        }

        /// <summary>
        /// These combine the strict operator with ==, and a null operand throws from &lt; or &gt;
        /// before == is reached.
        /// </summary>
        public static bool operator <= (FirmwareVersion obj1, FirmwareVersion obj2) => obj1 < obj2 || obj1 == obj2;

        public static bool operator >= (FirmwareVersion obj1, FirmwareVersion obj2) => obj1 > obj2 || obj1 == obj2;

        public static bool operator > (FirmwareVersion obj1, FirmwareVersion obj2)
        {
            if (obj1 is null)
                throw new ArgumentNullException(nameof(obj1));
            
            if (obj2 is null)
                throw new ArgumentNullException(nameof(obj2));
            
            if (!obj1.IsValid && obj2.IsValid)
                return false;
            
            if (obj1.IsValid && !obj2.IsValid)
                return true;

            return Versions.IsGreaterThan (obj1.Name, obj2.Name);
        }

        public override bool Equals(object obj) => Equals(obj as FirmwareVersion);

        public bool Equals(FirmwareVersion other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Two sentinel names match by exact string before any version comparison, so Corrupt
            // equals any instance named "N/A".
            if (Name.Equals(Corrupt.Name) && other.Name.Equals(Corrupt.Name))
                return true;

            if (Name.Equals(Unknown.Name) && other.Name.Equals(Unknown.Name))
                return true;

            return Versions.IsEqualTo (Name, other.Name);
        }

        public override int GetHashCode() => Name.GetHashCode();

        public override string ToString() => Name;

        /// <summary>
        /// A non-FirmwareVersion argument, including null, compares as 0. Unlike the operators,
        /// this method gives the sentinels no special rank and compares names directly.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is FirmwareVersion f)
                return Versions.DoCompareTo(Name, f.Name);

            return 0;
        }
    }
}
