/*
 * Works out this device's licence state and whether a newer app version exists, then reports the
 * installed version to the server. Awake registers the controller with LocationPointer and stores
 * the MAC address that identifies the device. StartLicenseAndVersionCheck then chains three
 * requests through LocationPointer.connectionTimeoutHandler, each started only inside the previous
 * one's callback. The licence and version results are written to DBManager and passed to
 * onComplete at the end of the chain.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using Main;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Control
{
    /// <summary>
    /// Checks this device's licence and the latest app version with the server, reports the
    /// installed version, and keeps the results in DBManager for the start screen.
    /// </summary>
    public class LicenseController : MonoBehaviour
    {
        /// <summary>A licence this many days or fewer from its expiry date is nearing expiry.</summary>
        private const int NearingExpiryDays = 30;

        private void Awake()
        {
            LocationPointer.licenseController = this;
            // The device is known to the server by its network MAC address, which the footer shows.
            DBManager.DeviceMacAddress = GetMacAddress();
            // Awake must run before StartLicenseAndVersionCheck, which sends DeviceMacAddress as
            // the device id; it is null when GetMacAddress finds no adapter.
            DBManager.MacAddressForPopup = DBManager.DeviceMacAddress;
        }

        public void StartLicenseAndVersionCheck(Action<DBManager.AppLicenseStatus, DBManager.AppVersionStatus> onComplete)
        {
            // Both statuses read Checking until the callbacks overwrite them, so anything reading
            // DBManager meanwhile sees a check in progress.
            DBManager.CurrentLicenseStatus = DBManager.AppLicenseStatus.Checking;
            DBManager.CurrentVersionStatus = DBManager.AppVersionStatus.Checking;
            LocationPointer.connectionTimeoutHandler.GetDeviceLicense(licenseReply =>
            {
                // A null licence reply counts as no connection, and ParseLicense turns it into
                // Error_NoConnection.
                DBManager.HasInternetConnection = licenseReply != null;
                DBManager.CurrentLicenseStatus = ParseLicense(licenseReply);
                // Without a reply the version check is skipped and marked failed, and onComplete
                // runs at once.
                if (licenseReply == null)
                {
                    DBManager.CurrentVersionStatus = DBManager.AppVersionStatus.Error_VersionCheckFailed;
                    onComplete(DBManager.CurrentLicenseStatus, DBManager.CurrentVersionStatus);
                    return;
                }
                LocationPointer.connectionTimeoutHandler.GetLatestAppVersion(versionReply =>
                {
                    DBManager.CurrentVersionStatus = ParseVersion(versionReply);
                    // The version status is already set here, so the device version update cannot
                    // change the statuses handed to onComplete.
                    LocationPointer.connectionTimeoutHandler.UpdateDeviceVersion(updateReply =>
                    {
                        // Only an exact "0" records the installed version as the one the server
                        // holds; any other reply leaves DeviceVersionFromDB as it was.
                        if (updateReply == "0")
                        {
                            DBManager.DeviceVersionFromDB = DBManager.AppCurrentVersion;
                        }
                        onComplete(DBManager.CurrentLicenseStatus, DBManager.CurrentVersionStatus);
                    }, DBManager.DeviceMacAddress, DBManager.AppCurrentVersion);
                });
            }, DBManager.DeviceMacAddress);
        }

        /// <summary>
        /// {"ok":true,"payload":{"expiry_date","institution_id","institution_name"}} is a licence;
        /// {"ok":false,...} means the server has none for this device.
        /// </summary>
        private static DBManager.AppLicenseStatus ParseLicense(string reply)
        {
            if (reply == null)
            {
                return DBManager.AppLicenseStatus.Error_NoConnection;
            }
            try
            {
                JObject json = JObject.Parse(reply);
                // A missing "ok" makes the bool cast throw, which the catch turns into
                // Error_LicenseCheckFailed, like any other unreadable reply.
                if (!(bool)json["ok"])
                {
                    return DBManager.AppLicenseStatus.Error_DeviceNotFound;
                }
                JToken payload = json["payload"];
                DateTime expiry = DateTime.ParseExact((string)payload["expiry_date"], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                // The institution is stored before the expiry test, so an expired licence still
                // sets it.
                DBManager.institutionID = (string)payload["institution_id"];
                DBManager.institutionName = (string)payload["institution_name"];
                if (expiry < DateTime.Today)
                {
                    return DBManager.AppLicenseStatus.Invalid_Expired;
                }
                // Both dates are midnights, so the difference is whole days: expiry today gives 0
                // and NearingExpiry, 30 days ahead also gives NearingExpiry, and 31 days ahead
                // gives Valid.
                return (expiry - DateTime.Today).TotalDays <= NearingExpiryDays
                    ? DBManager.AppLicenseStatus.Valid_NearingExpiry
                    : DBManager.AppLicenseStatus.Valid;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Licence reply not understood: " + e.Message);
                return DBManager.AppLicenseStatus.Error_LicenseCheckFailed;
            }
        }

        /// <summary>{"ok":true,"payload":{"version","download_link"}}, compared with AppCurrentVersion.</summary>
        private static DBManager.AppVersionStatus ParseVersion(string reply)
        {
            try
            {
                // A null reply makes JObject.Parse throw, so it also ends as
                // Error_VersionCheckFailed.
                JObject json = JObject.Parse(reply);
                if (!(bool)json["ok"])
                {
                    return DBManager.AppVersionStatus.Error_VersionCheckFailed;
                }
                DBManager.LatestVersionOnline = (string)json["payload"]["version"];
                DBManager.DownloadLink = (string)json["payload"]["download_link"];
                // Versions are compared as integers, so "12" beats "9"; a version that is not an
                // integer throws and yields Error_VersionCheckFailed.
                return int.Parse(DBManager.LatestVersionOnline) > int.Parse(DBManager.AppCurrentVersion)
                    ? DBManager.AppVersionStatus.UpdateAvailable
                    : DBManager.AppVersionStatus.UpToDate;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Version reply not understood: " + (reply ?? "none") + " " + e.Message);
                return DBManager.AppVersionStatus.Error_VersionCheckFailed;
            }
        }

        /// <summary>The MAC address of the first network interface that is up, as AA:BB:CC:DD:EE:FF.</summary>
        private static string GetMacAddress()
        {
            // The first interface in the system's order that is up, not loopback and has a 6-byte
            // address wins.
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up &&
                n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                n.GetPhysicalAddress().GetAddressBytes().Length == 6);
            if (adapter == null)
            {
                return null;
            }
            // Each byte becomes two uppercase hex digits, so 10 gives "0A".
            return string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }
    }
}
