/*
 * Holds one GrowthBook object that answers feature-flag checks. At startup it is seeded from a
 * cached features.json, or from embedded features JSON when the cache is unusable, and
 * RefreshFeatures can later replace it with a copy fetched over HTTP. Every public check goes
 * through IsFeatureEnabled or GetFeatureValue, which first rebuild the user attributes (signed-in
 * user name, or a persisted random id) and then evaluate the flag. A ReaderWriterLockSlim guards
 * the shared object: replacing features or attributes takes the write lock, and evaluation takes
 * the read lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Downstream;
using GrowthBook;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SolsaTec.Upgrade;
using SyvoNor.Utils;
using Debug = System.Diagnostics.Debug;

namespace SolsaTec.Context
{
    public class GrowthBookContext
    {
        /// <summary>
        /// Keys looked up in the features dictionary; a tag absent from the loaded JSON is
        /// evaluated by the GrowthBook library, not by this class.
        /// </summary>
        private const string CLICK_HOUSE_FEATURE_TAG = "win-clickhouse";
        private const string CLICK_HOUSE_ACTIVITY_EVENT_FEATURE_TAG = "win-clickhouse-activity-event";
        private const string BADGE_TAG = "win-badge";
        private const string LIB_CURL_FEATURE_TAG = "win-libcurl";
        private const string SWITCH_NETWORK_FEATURE_TAG = "win-switch-network";
        
        // 是否开启文件夹重命名、移动的原子性操作
        private const string ATOMIC_DIR_MOVE_FEATURE_TAG = "atomic-dir-move";
        private const string FIRST_UPLOAD_POPUP_FEATURE_TAG = "win-first-upload-popup";
        /// <summary>
        /// Both cache files live in UserDataPathHelper.RENLENIA_DB_DIR and are read back on later
        /// runs.
        /// </summary>
        private const string CACHE_FEATURES_FILE_NAME = "features.json";
        private const string CACHE_ATTRIBUTES_FILE_NAME = "attributes.json";

        private static readonly ILog LOG = LogManager.GetLogger(typeof(GrowthBookContext));
        
        /// <summary>
        /// Lazy&lt;T&gt; with the default mode runs the constructor at most once even under
        /// concurrent first access, so the file reads and parsing happen once per process.
        /// </summary>
        private static readonly Lazy<GrowthBookContext> INSTANCE = new Lazy<GrowthBookContext>(() => new GrowthBookContext());
        /// <summary>
        /// Shared by every cache write, for both features and attributes.
        /// </summary>
        private static readonly Atomic CACHE_FILE_ATOMIC = new Atomic();
        // The features JSON on the web site (the site root as WebUrlHelper resolves it, ending in '/').
        private static string FEATURE_URL => WebUrlHelper.GetWebSiteRootURL() + "d/json/features";

        // Attribute carrying the signed-in user's name. The API class naming it is not in the tree;
        // the key is assumed (only targeting rules read it, and the stand-in evaluates none).
        private const string USERNAME_ATTRIBUTE = "username";

        /// <summary>
        /// The first read of Instance runs the constructor, including disk reads and possibly a
        /// background network fetch.
        /// </summary>
        public static GrowthBookContext Instance => INSTANCE.Value;

        /// <summary>
        /// Guards _growthBook's Features and Attributes. The default NoRecursion policy means
        /// PrepareAttributes (write lock) must never be called while a read lock is held; the
        /// evaluators call it before entering theirs.
        /// </summary>
        private readonly ReaderWriterLockSlim _readWriteLock = new ReaderWriterLockSlim();

        private readonly GrowthBook.GrowthBook _growthBook = new GrowthBook.GrowthBook(new GrowthBook.Context());

        /// <summary>
        /// Never throws: any failure while loading or parsing is logged, and the instance is still
        /// created.
        /// </summary>
        private GrowthBookContext()
        {
            try
            {
                // Empty string when the file is missing or an IOException occurs; other exceptions
                // reach the catch below.
                string features = FetchCachedFeatures();
                if (!IsValidJson(features))
                {
                    // When the cache is valid, no network refresh is started here.
                    features = FetchLocalFeatures();
                    // init features with read config first and attribute late
                    Task.Run(RefreshFeatures);
                }
                UnlockFeature(features);
            }
            catch (Exception e)
            {
                LOG.Warn(Strings.FEATURE_INIT_FAILED, e);
            }
            
        }

        /// <summary>
        /// The body is empty; reaching it through Instance is what forces construction.
        /// </summary>
        public void Init()
        {
        }

        public bool IsClickHouseOn()
        {
            return IsFeatureEnabled(CLICK_HOUSE_FEATURE_TAG);
        }

        public bool IsClickHouseActivityEventFeatureOn()
        {
            // Internal users get true before the FeatureFlags.IsDisabled check inside
            // IsFeatureEnabled is reached, so this returns true even when flags are globally
            // disabled.
            if (PrimitiveMethods.IsInternalUser(false))
            {
                return true;
            }
            
            return IsFeatureEnabled(CLICK_HOUSE_ACTIVITY_EVENT_FEATURE_TAG);
        }

        public bool IsLibCurlFeatureOn()
        {
            // Checks run in order: Windows 11 or later, then the config override, then the remote
            // flag; the first two can only force false.
            if (BasicUtils.IsWin11OrGreater)
            {
                // 错误日志太多，Win11不会用到LibCurl了，无论如何都是false
                return false;
            }
            
            if (NsConfig.Instance.ForceDisableLibCurl)
            {
                return false;
            }
            
            return IsFeatureEnabled(LIB_CURL_FEATURE_TAG);
        }
        
        public bool IsSwitchNetworkFeatureOn()
        {
            return IsFeatureEnabled(SWITCH_NETWORK_FEATURE_TAG);
        }
        
        public bool IsBadgeOn()
        {
            if (PrimitiveMethods.IsInternalUser(false))
            {
                // internal user always on
                return true;
            }
            
            return IsFeatureEnabled(BADGE_TAG);
        }

        public bool IsAtomicDirMoveFeatureOn()
        {
            return IsFeatureEnabled(ATOMIC_DIR_MOVE_FEATURE_TAG);
        }

        public UserGuidePopupType GetUserGuidePopupType()
        {
            // Unlike the internal-user shortcuts, the global disable yields NONE here rather than
            // the IMAGE default.
            if (FeatureFlags.IsDisabled)
                return UserGuidePopupType.NONE;
            
            // Defaults to IMAGE when the flag is missing or evaluation fails. Any other unknown
            // number also lands in the default branch, so a value of 7 shows IMAGE.
            int featureIndex = GetFeatureValue(FIRST_UPLOAD_POPUP_FEATURE_TAG, (int)UserGuidePopupType.IMAGE);
            switch (featureIndex)
            {
                case (int)UserGuidePopupType.NONE:
                    return UserGuidePopupType.NONE;
                case (int)UserGuidePopupType.TEXT:
                    return UserGuidePopupType.TEXT;
                default:
                    // 未知值默认开启图片模式
                    return UserGuidePopupType.IMAGE;
            }
        }

        /// <summary>
        /// Errors are logged and swallowed. When the fetch fails or returns invalid JSON, the
        /// features already loaded stay in place.
        /// </summary>
        public void RefreshFeatures()
        {
            try
            {
                string features = FetchBigStringFeature();
                if (IsValidJson(features))
                {
                    UnlockFeature(features);
                }
            }
            catch (Exception e)
            {
                LOG.Warn(Strings.FEATURE_INIT_FAILED, e);
            }
        }

        /// <summary>
        /// 解锁是否开启特性相关开关
        /// </summary>
        /// <param name="featureTag">特性标签</param>
        /// <returns>是否开启</returns>
        private bool IsFeatureEnabled(string featureTag)
        {
            // Global kill switch: every flag reads false and the GrowthBook object is not
            // consulted.
            if (FeatureFlags.IsDisabled)
            {
                return false;
            }

            // Refreshes attributes under the write lock, which is released before the read lock
            // below is taken.
            PrepareAttributes();
            
            _readWriteLock.EnterReadLock();
            try
            {
                // Any exception from evaluation is treated as the flag being off.
                bool isOn = _growthBook.IsOn(featureTag);
                return isOn;
            }
            catch (Exception e)
            {
                LOG.Warn("feature is on " + featureTag + " failed", e);
                return false;
            }
            finally
            {
                _readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Generic counterpart of IsFeatureEnabled. The kill switch and every failure both return
        /// defaultValue.
        /// </summary>
        private T GetFeatureValue<T>(string featureTag, T defaultValue)
        {
            if (FeatureFlags.IsDisabled)
            {
                return defaultValue;
            }
            
            PrepareAttributes();
            
            _readWriteLock.EnterReadLock();
            try
            {
                T value = _growthBook.GetFeatureValue(featureTag, defaultValue);
                return value;
            }
            catch (Exception e)
            {
                LOG.Warn("feature is on " + featureTag + " failed", e);
                return defaultValue;
            }
            finally
            {
                _readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Replaces the whole Features dictionary rather than merging. There is no catch here, so
        /// parse errors propagate to the constructor or RefreshFeatures, which log them.
        /// </summary>
        private void UnlockFeature(string content)
        {
            _readWriteLock.EnterWriteLock();
            try
            {
                FeaturesResponse growthBookFeatureResponse =
                    JsonUtils.DeserializeObject<FeaturesResponse>(content);
                _growthBook.Features = growthBookFeatureResponse.Features;
            }
            finally
            {
                _readWriteLock.ExitWriteLock();
            }
        }
        
        /// <summary>
        /// 从本地读取缓存的远程配置
        /// </summary>
        private string FetchCachedFeatures()
        {
            try
            {
                // Same directory that CacheFeatures writes to, so a successful fetch is picked up
                // on the next start.
                string file = Path.Combine(UserDataPathHelper.RENLENIA_DB_DIR, CACHE_FEATURES_FILE_NAME);
                if (!File.Exists(file))
                {
                    return string.Empty;
                }

                return File.ReadAllText(file, Encoding.UTF8);
            }
            catch (IOException e)
            {
                LOG.Warn("featfure.json cache file not found", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// 读取本地预置的配置文件
        /// </summary>
        private string FetchLocalFeatures()
        {
            try
            {
                // The embedded resource is decoded as UTF-8; this is the fallback when no usable
                // cache exists.
                return Encoding.UTF8.GetString(StringResources.GROWTHBOOK_FEATURES_JSON);
            }
            catch (Exception e)
            {
                LOG.Warn("no local features found failed", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// 从服务端拉取实验特性配置
        /// </summary>
        /// <returns>配置字符串</returns>
        private string FetchBigStringFeature()
        {
            try
            {
                if (FeatureFlags.IsDisabled)
                {
                    return string.Empty;
                }
                
                // Plain GET to the site's features endpoint. Error statuses usually surface as a
                // WebException, which the catch turns into an empty string.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(FEATURE_URL);
                request.Method = WebRequestMethods.Http.Get;
                using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response == null || response.StatusCode != HttpStatusCode.OK)
                {
                    return string.Empty;
                }

                using Stream responseStream = response.GetResponseStream();
                using StreamReader myStreamReader = new StreamReader(responseStream);
                string featureResponse = myStreamReader.ReadToEnd();
                // Only valid JSON is cached, but the text is returned either way, so
                // RefreshFeatures re-checks it before applying.
                if (IsValidJson(featureResponse))
                {
                    CacheFeatures(featureResponse);
                }
                    
                return featureResponse;
            }
            catch (Exception e)
            {
                LOG.Warn(Strings.GET_FEATURES_FAILED, e);
                return string.Empty;
            }
        }

        /// <summary>
        /// 缓存远程拉取到的配置文件
        /// </summary>
        private void CacheFeatures(string features)
        {
            // The directory is not created. When it is missing, nothing is cached and the next
            // start falls back to the embedded features.
            if (!Directory.Exists(UserDataPathHelper.RENLENIA_DB_DIR))
            {
                return;
            }
            
            string file = Path.Combine(UserDataPathHelper.RENLENIA_DB_DIR, CACHE_FEATURES_FILE_NAME);
            AtomicWriteFile(file, features);
        }
        
        /// <summary>
        /// Runs before every evaluation, so a sign-in takes effect on the next flag check. On
        /// failure the error is logged and the previous Attributes are kept.
        /// </summary>
        private void PrepareAttributes()
        {
            _readWriteLock.EnterWriteLock();
            try
            {
                string attributesJson = string.Empty;
                // A signed-in user is identified by user name; nothing is written to disk in this
                // branch.
                if (UserSession.IsInited)
                {
                    string userName = UserSession.CurrentUser().UserName;
                    attributesJson = WrapUserNameAsJsonBodyWithUuid(userName);
                }
                else
                {
                    attributesJson = FetchCachedAttributes();
                    if (!IsValidJson(attributesJson))
                    {
                        // With no usable cached file, a new random id is generated and saved. If
                        // the data directory is missing it cannot be saved, so each check before
                        // sign-in gets a fresh id.
                        attributesJson = CreateAttributesFile();
                    }
                }
                _growthBook.Attributes = JObject.Parse(attributesJson);
            }
            catch (Exception e)
            {
                LOG.Warn("attach user failed", e);
            }
            finally
            {
                _readWriteLock.ExitWriteLock();
            }
        }

        private string FetchCachedAttributes()
        {
            try
            {
                string file = Path.Combine(UserDataPathHelper.RENLENIA_DB_DIR, CACHE_ATTRIBUTES_FILE_NAME);
                if (!File.Exists(file))
                {
                    return string.Empty;
                }

                return File.ReadAllText(file, Encoding.UTF8);
            }
            catch (IOException e)
            {
                LOG.Warn("fetch attributes failed", e);
                return string.Empty;
            }
        }

        private string CreateAttributesFile()
        {
            // A random GUID stands in as the identity for a device that is not signed in, stored
            // under the same username key.
            string deviceId = Guid.NewGuid().ToString();
            string attributes = WrapUserNameAsJsonBodyWithUuid(deviceId);
            CacheAttributes(attributes);
            return attributes;
        }
        
        private string WrapUserNameAsJsonBodyWithUuid(string userName)
        {
            // A null or empty value is rejected before the JSON is built, which sends
            // PrepareAttributes into its catch.
            Preconditions.CheckArgument(!string.IsNullOrEmpty(userName));
            JObject json = new JObject();
            json.Add(USERNAME_ATTRIBUTE, userName);
            // Produces a one-property object such as {"username":"alice"}.
            return JsonUtils.SerializeObject(json);
        }
        
        private void CacheAttributes(string attributes)
        {
            if (!Directory.Exists(UserDataPathHelper.RENLENIA_DB_DIR))
            {
                return;
            }
            
            string file = Path.Combine(UserDataPathHelper.RENLENIA_DB_DIR, CACHE_ATTRIBUTES_FILE_NAME);
            AtomicWriteFile(file, attributes);
        }

        /// <summary>
        /// Hands the shared Atomic writer a callback that writes the UTF-8 bytes of content to the
        /// stream it is given.
        /// </summary>
        private void AtomicWriteFile(string filePath, string content)
        {
            CACHE_FILE_ATOMIC.Write(filePath, ob =>
            {
                var messageBytes = StringUtils.StringToUTF8Bytes(content);
                ob.Write(messageBytes, 0, messageBytes.Length);
            }, true);
        }

        private bool IsValidJson(string jsonString)
        {
            try
            {
                if (string.IsNullOrEmpty(jsonString))
                {
                    return false;
                }
                
                // Any JSON token counts, not just objects: "42" or "[]" return true, while empty,
                // null or malformed text returns false.
                var result = JToken.Parse(jsonString);
                return true;
            } catch {
                return false;
            }
        }
    }

    /// <summary>
    /// Shape of the features JSON, served by the endpoint or cached. Only Features is read in this
    /// class.
    /// </summary>
    public class FeaturesResponse
    {
        [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
        public int Status { get; set; }

        /// <summary>
        /// The initializer leaves an empty dictionary when the JSON has no "features" key.
        /// </summary>
        [JsonProperty("features")]
        public Dictionary<string, Feature> Features { get; set; } = new Dictionary<string, Feature>();

        [JsonProperty("encryptedFeatures", NullValueHandling = NullValueHandling.Ignore)]
        public string EncryptedFeatures { get; set; }

        [JsonProperty("dateUpdated", NullValueHandling = NullValueHandling.Ignore)]
        public string UpdateDate { get; set; }
    }
}
