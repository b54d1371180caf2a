/*
 * Describes a mounted device by drive letter and provider name, and reads its volume label and
 * device type from the current user's Explorer MountPoints2 registry entries. The private
 * Properties getter fills a two-entry cache on first use, and later reads return that cache
 * unchanged. ProviderName must therefore be set before VolumeLabel or Type is first read.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace norvenor.DesktopApp.ShellExtension
{
    /// <summary>
    /// This class represents a device connected to the
    /// desktop that is not a local machine drive.
    /// </summary>
    internal class RemoteDevice
    {
        #region Public Properties

        /// <summary>
        /// Created lazily by Properties. Once it is non-null it is not rebuilt, even if
        /// ProviderName changes later.
        /// </summary>
        private Dictionary<string, string> _props;
        public string DriveLetter { get; set; }
        public string ProviderName { get; set; }

        public string VolumeLabel
        {
            get
            {
                return this.Properties["VolumeLabel"];
            }
        }

        public DeviceType Type
        {
            get
            {
                // The value comes from the cache, where both keys are seeded with empty strings
                // and later filled through Convert.ToString, so it is a string and not null.
                var deviceType = this.Properties["DeviceType"];

                if (deviceType is object)
                {
                    // Matching is case-sensitive, so "Yoda" or an empty string falls through to
                    // Unknown.
                    switch (deviceType)
                    {
                        case "monarch":
                            {
                                return DeviceType.Monarch;
                            }

                        case "pelican":
                            {
                                return DeviceType.Pelican;
                            }

                        case "yoda":
                            {
                                return DeviceType.Yoda;
                            }

                        case "yodaplus":
                            {
                                return DeviceType.YodaPlus;
                            }

                        case "wdcloud":
                            {
                                return DeviceType.WDCloud;
                            }
                    }
                }

                return DeviceType.Unknown;
            }
        }

        #endregion

        #region Private Properties

        private Dictionary<string, string> Properties
        {
            get
            {
                if (_props is object)
                {
                    return _props;
                }
                else
                {
                    _props = new Dictionary<string, string>()
                    {
                        {
                            "VolumeLabel",
                            ""
                        },
                        {
                            "DeviceType",
                            ""
                        }
                    };

                    // With no provider name there is no registry key to read, so both entries stay
                    // as empty strings.
                    if (string.IsNullOrEmpty(ProviderName))
                    {
                        return _props;
                    }

                    // Backslashes become '#' in the subkey name, so provider "\\server\share"
                    // looks up "##server#share".
                    var key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2\" + ProviderName.Replace(@"\", "#");
                    // Opened read-only. A missing key leaves both cached values empty.
                    var regKey = Registry.CurrentUser.OpenSubKey(key, false);

                    if (regKey is null)
                    {
                        return _props;
                    }

                    // Convert.ToString gives an empty string for an absent value, so both entries
                    // stay non-null.
                    _props["VolumeLabel"] = Convert.ToString(regKey.GetValue("_LabelFromReg"));
                    _props["DeviceType"] = Convert.ToString(regKey.GetValue("_IconFromReg"));
                    regKey.Close();
                    return _props;
                }
            }
        }

        #endregion
    }
}
