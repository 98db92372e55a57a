// Stands in for Xamarin.Essentials (DeviceInfo, Permissions, Platform): an Android phone simulated on this machine, with permissions granted.
using System;
using System.Threading.Tasks;
using Android.App;
using Plugin.CurrentActivity;

namespace Xamarin.Essentials
{
    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public override string ToString() => Name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => Environment.OSVersion.Version.ToString();
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public class LocationWhenInUse
        {
            public Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
        }
    }

    public static class Platform
    {
        /// <summary>The activity the Android stand-in's current-activity tracker holds.</summary>
        public static Activity CurrentActivity => CrossCurrentActivity.Current.Activity;
    }
}
