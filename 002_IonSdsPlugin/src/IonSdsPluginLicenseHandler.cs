using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.License;
using VideoOS.Platform.Messaging;

namespace IonSdsPlugin
{
    /// <summary>
    /// Field being used in custom data in the License information
    /// </summary>
    class IonSdsPluginCustomFields
    {
        /// <summary>
        /// License feature set level from the license information
        /// </summary>
        public const string FeatureSetLevel = "featuresetlevel";

        /// <summary>
        /// License trial date from the license information
        /// </summary>
        public const string Generated = "generated";

        /// <summary>
        /// License owner string from the license information
        /// </summary>
        public const string GeneratedBy = "generatedby";
    }

    /// <summary>
    /// Class to handle the Plugin licensing
    /// </summary>
    class IonSdsPluginLicenseHandler
    {
        /// <summary>
        /// Get the server license from the registered plugin
        /// </summary> 
        private static LicenseInformation _myServerLicense = null;
        /// <summary>
        /// Get the server current activated license
        /// </summary> 
        private static LicenseInformation _activatedServerLicense = null;
        /// <summary>
        /// Environment manager license receiver handler (subscriber)
        /// </summary> 
        private static object _newLicenseHandler;
        /// <summary>
        /// Flag to record if the license handling has been initialized
        /// </summary> 
        private static bool _initialized;

        #region Public Methods
        /// <summary>
        /// Initializes the plugin license handler
        /// </summary>
        internal static void Init()
        {
            // The receiver is registered before the licences are read, so a later licence change
            // reaches NewLicense.
            _newLicenseHandler = EnvironmentManager.Instance.RegisterReceiver(NewLicense, new MessageIdFilter(MessageId.System.LicenseChangedIndication));
            _activatedServerLicense = EnvironmentManager.Instance.LicenseManager.GetLicense(IonSdsPluginDefinition.IonSdsPluginPluginId, IonSdsPluginDefinition.IonSdsPluginLicenseId);
            _myServerLicense = EnvironmentManager.Instance.LicenseManager.ReservedLicenseManager.GetLicenseInformation(IonSdsPluginDefinition.IonSdsPluginPluginId, IonSdsPluginDefinition.IonSdsPluginLicenseId);

            if (_activatedServerLicense != null)
            {
                EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, string.Format("Activated License - Name={0} Count={1} Expire={2} Custom={3} Trial={4}", _activatedServerLicense.Name, _activatedServerLicense.Counter, _activatedServerLicense.Expire, _activatedServerLicense.CustomData, _activatedServerLicense.TrialMode));
            }
            else
            {
                EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, "No activated license.");
            }

            if (_myServerLicense != null)
            {
                EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, string.Format("Server License - Name={0} Count={1} Expire={2} Custom={3} Trial={4}", _myServerLicense.Name, _myServerLicense.Counter, _myServerLicense.Expire, _myServerLicense.CustomData, _myServerLicense.TrialMode));
            }
            else
            {
                EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, "No Server license.");
            }

            // Fallback order: reserved licence, then activated licence, then a fresh trial
            // counting the current child items for the trial period.
            if (_myServerLicense == null)
            {
                if (_activatedServerLicense != null)
                {
                    // Set the current server license to be the activated license
                    _myServerLicense = _activatedServerLicense;
                }
                else
                {
                    // Create the default trial countdown license information
                    List<Item> handItems = Configuration.Instance.GetItemsByKindSorted(IonSdsPluginDefinition.IonSdsPluginKind)[0].GetChildrenSorted();

                    _myServerLicense = new LicenseInformation()
                    {
                        PluginId = IonSdsPluginDefinition.IonSdsPluginPluginId,
                        Name = IonSdsPluginDefinition.IonSdsPluginLicenseName,
                        LicenseType = IonSdsPluginDefinition.IonSdsPluginLicenseId,
                        Counter = handItems.Count,
                        CounterMethod = LicenseInformation.CounterMethodEnum.Count,
                        Expire = DateTime.UtcNow.AddDays(IonSdsPluginDefinition.IonSdsPluginTrialLicenseDays),
                        CustomData = string.Format("{0}=1;{1}={2}", IonSdsPluginCustomFields.FeatureSetLevel, IonSdsPluginCustomFields.Generated, DateTime.UtcNow),
                        TrialMode = true,
                        ItemIdentifications = new Collection<LicenseItem>()
                    };
                    EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, string.Format("New Trial License - Name={0} Count={1} Expire={2} Custom={3} Trial={4}", _myServerLicense.Name, _myServerLicense.Counter, _myServerLicense.Expire, _myServerLicense.CustomData, _myServerLicense.TrialMode));
                }

                // Server environment
                if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Service)
                {
                    // Only the service process persists the reserved licence; other environments
                    // keep it in memory.
                    EnvironmentManager.Instance.LicenseManager.ReservedLicenseManager.SaveLicenseInformation(_myServerLicense);
                }
            }

            // The flag is set before GetCustomDataFields is called below, because that method
            // calls Init whenever the flag is false and would otherwise recurse.
            _initialized = true;

            // Server environment
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Service)
            {
                Dictionary<string, string> fields = GetCustomDataFields();
                if (fields.ContainsKey(IonSdsPluginCustomFields.Generated))
                {
                    DateTime currentTime = DateTime.Parse(fields[IonSdsPluginCustomFields.Generated]);
                    // If the current time is in the past, apply it to the license
                    // The system prevents licenses generated time from going into the future
                    // but this may be required if the machine has a wrong current time
                    if (currentTime > DateTime.UtcNow)
                    {
                        // This keeps the remaining span but rebases it on the current clock. For
                        // example, if generated is 10 days ahead of now and expire is generated
                        // plus 30 days, the new expire is now plus 30 days.
                        _myServerLicense.Expire = DateTime.UtcNow + (_myServerLicense.Expire - currentTime);
                        // The custom data is rewritten with feature level 1 and the new generated
                        // time, and any other custom fields are dropped.
                        _myServerLicense.CustomData = string.Format("{0}=1;{1}={2}", IonSdsPluginCustomFields.FeatureSetLevel, IonSdsPluginCustomFields.Generated, DateTime.UtcNow);
                        EnvironmentManager.Instance.LicenseManager.ReservedLicenseManager.SaveLicenseInformation(_myServerLicense);
                    }
                }
            }
        }

        /// <summary>
        /// Closes the plugin license handler
        /// </summary>
        internal static void Close()
        {
            EnvironmentManager.Instance.UnRegisterReceiver(_newLicenseHandler);
        }

        /// <summary>
        /// The license information has changed
        /// </summary>
        /// <param name="message"></param>
        /// <param name="s"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        static private object NewLicense(Message message, FQID s, FQID r)
        {
            LicenseInformation licenseInformation = EnvironmentManager.Instance.LicenseManager.GetLicense(IonSdsPluginDefinition.IonSdsPluginPluginId, IonSdsPluginDefinition.IonSdsPluginLicenseId);
            if (licenseInformation != null)
            {
                EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, string.Format("NewLicense - Name={0} Count={1} Expire={2} Custom={3} Trial={4}", licenseInformation.Name, licenseInformation.Counter, licenseInformation.Expire, licenseInformation.CustomData, licenseInformation.TrialMode));
                List<Item> handItems = Configuration.Instance.GetItemsByKindSorted(IonSdsPluginDefinition.IonSdsPluginKind)[0].GetChildrenSorted();

                // We are receiving a Software License Changed, Copy the information and update if required
                _activatedServerLicense = licenseInformation.Clone();
                // These are two separate clones, so trimming the counter below leaves the
                // activated count untouched.
                _myServerLicense = licenseInformation.Clone();
                // Prevent any oversell in the system, if a item were removed and a new license were received
                if (_myServerLicense.Counter > handItems.Count)
                {
                    // For example, a licence for 20 with 12 items stored saves a count of 12.
                    _myServerLicense.Counter = handItems.Count;
                    EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, string.Format("Server License - Count={0}", _myServerLicense.Counter));
                }
                EnvironmentManager.Instance.LicenseManager.ReservedLicenseManager.SaveLicenseInformation(_myServerLicense);
            }
            else
            {
                EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, "NewLicense - No license found for the plugin.");
            }
            // The message is consumed here, and no reply object is returned.
            return null;
        }

        /// <summary>
        /// Returns the collection of license information
        /// </summary>
        /// <returns>Collection of license information</returns>
        internal static Collection<LicenseInformation> GetLicenseInformations()
        {
            if (!_initialized)
                Init();

            // Callers receive a clone, so changing it does not alter the held licence.
            return new Collection<LicenseInformation>()
            {
                _myServerLicense.Clone()
            };
        }

        /// <summary>
        /// Tests if the current license information is still valid
        /// </summary>
        /// <returns>True if the license is still valid</returns>
        internal static bool IsCurrent()
        {
            if (!_initialized)
                Init();

            // The expiry instant itself still counts as current.
            if (DateTime.UtcNow <= _myServerLicense.Expire)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests if the current license information is still valid in grace period
        /// </summary>
        /// <returns>True if the license is still valid in grace period</returns>
        internal static bool IsInGracePeriod()
        {
            if (!_initialized)
                Init();

            if (DateTime.UtcNow > _myServerLicense.Expire)
            {
                // The grace period lasts as many days as the trial, starting at expiry. For
                // example, expiry on day 0 gives grace until day 30 inclusive.
                if (DateTime.UtcNow <= _myServerLicense.Expire.AddDays(IonSdsPluginDefinition.IonSdsPluginTrialLicenseDays))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests if the grace period of the current license information has expired
        /// </summary>
        /// <returns>True if the grace period has expired</returns>
        internal static bool IsGracePeriodExpired()
        {
            if (!_initialized)
                Init();

            // This is the complement of the two checks above: true only after expiry plus the
            // trial days.
            if (DateTime.UtcNow > _myServerLicense.Expire.AddDays(IonSdsPluginDefinition.IonSdsPluginTrialLicenseDays))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get the maximum activated hand counts
        /// </summary>
        /// <returns>Maximum activated hand counts</returns>
        internal static int GetMaxActivatedCount()
        {
            if (!_initialized)
                Init();
            // Trial or License already expired
            if (_activatedServerLicense == null && _myServerLicense != null && _myServerLicense.TrialMode)
            {
                return IonSdsPluginDefinition.IonSdsPluginTrialLicenseCount;
            }

            if (_activatedServerLicense != null)
            {
                return _activatedServerLicense.Counter;
            }

            // No license found
            return IonSdsPluginDefinition.IonSdsPluginTrialLicenseCount;
        }

        /// <summary>
        /// Update the counter based on the current active hands count
        /// </summary>
        internal static void UpdateCounter()
        {
            if (!_initialized)
                Init();
            // Server environment
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Service)
            {
                List<Item> handItems = Configuration.Instance.GetItemsByKindSorted(IonSdsPluginDefinition.IonSdsPluginKind)[0].GetChildrenSorted();

                // Counter reflect the active card so it cannot be higher than the maximum active card allowed by license
                if (_activatedServerLicense != null)
                {
                    // For example, 15 items against an activated count of 10 records 10.
                    _myServerLicense.Counter = Math.Min(handItems.Count, _activatedServerLicense.Counter);
                }
                else
                {
                    _myServerLicense.Counter = handItems.Count;
                }

                EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, string.Format("UpdateCounter - Count={0}", _myServerLicense.Counter));
                EnvironmentManager.Instance.LicenseManager.ReservedLicenseManager.SaveLicenseInformation(_myServerLicense);
            }
        }

        /// <summary>
        /// Returns the license custom data fields
        /// </summary>
        /// <returns>Dictionary of key values</returns>
        internal static Dictionary<string, string> GetCustomDataFields()
        {
            if (!_initialized)
                Init();
            // Parse each semi-colon separated fields
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Keys and values are lowercased, so lookups must use the lowercase constants. Empty
            // segments such as ";;" are skipped.
            foreach (string datas in _myServerLicense.CustomData.ToLower().Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = datas.Split('=');
                // A segment like "a=b=c" is logged and ignored. A repeated key makes Add throw an
                // ArgumentException.
                switch (fields.Length)
                {
                    // Missing value
                    case 1:
                        result.Add(fields[0], "");
                        break;
                    // key and value
                    case 2:
                        result.Add(fields[0], fields[1]);
                        break;
                    default:
                        EnvironmentManager.Instance.Log(true, IonSdsPluginDefinition.IonSdsPluginName, "Malformed license custom data field: " + datas);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Implements a local feature activation mask based on the Custom Data field in the license
        /// Use the GetCustomDataFields method to retreive the field to use for the mask
        /// </summary>
        /// <param name="feature">Feature to test for licensing</param>
        /// <returns>Flag indicating if the current feature is licensed</returns>
        internal static bool IsFeatureActive(IonSdsPluginFeature feature)
        {
            if (!_initialized)
                Init();

            // Features not listed keep 999, so they are active only when the licensed level is at
            // least 999.
            int featureValue = 999;
            switch (feature)
            {
                case IonSdsPluginFeature.Licensing:
                    featureValue = 0;
                    break;

                case IonSdsPluginFeature.CopyViewToSds:
                    featureValue = 1;
                    break;
            }

            // Level 1 applies when the field is absent, when its value fails to convert, or when
            // parsing the custom data throws.
            int maxValue = 1;
            try
            {
                Dictionary<string, string> datas = GetCustomDataFields();
                if (datas.ContainsKey(IonSdsPluginCustomFields.FeatureSetLevel))
                    maxValue = Convert.ToInt32(datas[IonSdsPluginCustomFields.FeatureSetLevel]);
            }
            catch (Exception e)
            {
                EnvironmentManager.Instance.Log(true, IonSdsPluginDefinition.IonSdsPluginName, "Invalid format in the license custom data.");
                EnvironmentManager.Instance.Log(true, IonSdsPluginDefinition.IonSdsPluginName, e.ToString());
            }

            // For example, with level 1 both Licensing (0) and CopyViewToSds (1) are active, and
            // with level 0 only Licensing is.
            return featureValue <= maxValue;
        }
        #endregion
    }
}
