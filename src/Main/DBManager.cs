/*
 * Holds session-wide state as static fields: the logged-in clinician, the device, connectivity
 * flags, and the outcome of license and version checks. Other classes read these directly, as
 * ClinicianOverview does for the name fields and ButtonController for the offline flag. LogOut
 * sets the clinician, status and version fields back to null, false or Unchecked, but leaves the
 * MAC addresses, institution data and connectivity flags unchanged.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Main
{
    public static class DBManager
    {
        public enum AppLicenseStatus
        {
            Unchecked,
            Checking,
            Valid,
            Valid_NearingExpiry,
            Invalid_Expired,
            Invalid_FullyExpired,
            Error_NoConnection,
            Error_LicenseCheckFailed,
            Error_DeviceNotFound,
        }

        public enum AppVersionStatus
        {
            Unchecked,                  // Status not yet determined.
            Checking,                   // Version check in progress.
            UpToDate,                   // Application version is current.
            UpdateAvailable,            // A newer application version is available.
            Error_VersionCheckFailed    // Failed to get version information.
        }

        public static string username;
        public static string clinicianID;
        public static string name;
        public static string surname;
        public static string institutionID;
        public static string institutionName;

        public static string DeviceVersionFromDB { get; set; }

        public static string MacAddressForPopup;
        public static string DeviceMacAddress;

        public static Institution completeInstitutionData;

        /// <summary>
        /// When true, ButtonController sends navigation aimed at the therapy-program menu to the
        /// scenarios menu instead; LogOut does not reset it.
        /// </summary>
        public static bool IsOfflineModeActive { get; set; } = false;

        public static bool HasInternetConnection { get; set; } = true;

        public static bool isServiceRequested { get; set; } = false;

        public const string AppCurrentVersion = "301";

        /// <summary>
        /// True exactly while username is non-null, so assigning username marks the session as
        /// logged in and LogOut ends it.
        /// </summary>
        public static bool loggedIn
        {
            get
            {
                return username != null;
            }

        }

        public static AppLicenseStatus CurrentLicenseStatus { get; set; } = AppLicenseStatus.Unchecked;

        public static AppVersionStatus CurrentVersionStatus { get; set; } = AppVersionStatus.Unchecked;

        public static string LatestVersionOnline { get; set; }

        public static string DownloadLink { get; set; }

        public static void LogOut()
        {
            username = null;
            clinicianID = null;
            name = null;
            surname = null;
            institutionID = null;
            institutionName = null;
            isServiceRequested = false;
            CurrentLicenseStatus = DBManager.AppLicenseStatus.Unchecked; // Reset to a neutral state
            CurrentVersionStatus = DBManager.AppVersionStatus.Unchecked;
            DeviceVersionFromDB = null;
            LatestVersionOnline = null;
            DownloadLink = null;
        }

    }
}
