/*
 * Holds one module as read from the module_id, mac_address, serial_no and module_name keys. Its
 * other fields have no JSON attribute, so Newtonsoft maps them by property name. It derives a
 * display name and a pro flag from Name, and only IsSelected raises change notifications, so bound
 * views see selection changes but not edits to other properties.
 */
using System;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.Strings;
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Models
{
    public class BravodexModule : MvxNotifyPropertyChanged
    {
        [JsonProperty("module_id")]
        public int ID { get; set; }

        [JsonProperty("mac_address")]
        public string MacAddress { get; set; }

        [JsonProperty("serial_no")]
        public string SerialNumber { get; set; }

        [JsonProperty("module_name")]
        public string Name { get; set; }

        /// <summary>
        /// For a borrowed module the converted name is placed into the localised borrowed format,
        /// while other modules show the converted name alone. A null Name skips the conversion and
        /// yields null, or a format filled with null when the module is borrowed.
        /// </summary>
        public string DisplayName => IsBorrowed ? string.Format(Localisation.Common_Module_Displayname_Borrowed, Name?.ToBravodexDisplayName()) : Name?.ToBravodexDisplayName();

        /// <summary>
        /// Uses a prefix test on Name and falls back to false when Name is null.
        /// </summary>
        [JsonIgnore]
        public bool IsProModule => Name?.StartsWith("Bravodex2P") ?? false;

        public string Password { get; set; }

        public DateTime LastVerificationDate { get; set; }
        
        public Guid BleGuid { get; set; } = Guid.Empty;

        public bool IsBorrowed { get; set; }

        public int ModelID { get; set; }

        
        private bool _isSelected = false;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public FirmwareVersion LastKnownFirmwareVersion { get; set; }
    }
}
