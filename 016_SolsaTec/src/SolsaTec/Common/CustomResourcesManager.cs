/*
 * Serves the application's images, icons, sync-folder defaults and server settings, swapping in
 * enterprise-customized files when a customization manifest exists and falling back to built-in
 * resources otherwise. The static constructor fills the built-in image and icon tables before it
 * creates the single shared instance, whose constructor reads the manifest. Lookups go through
 * per-kind caches that load a file on first request and hand back the cached object afterwards.
 * Reloading the manifest or disposing the instance disposes and clears those caches, so later
 * lookups read the files again. Static helpers unpack a customization zip into the customization
 * directory, either on the caller's thread or on the thread pool.
 */
using SolsaTec.Helpers;
using SyvoNor.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;

using SolsaTec.Properties;
namespace SolsaTec.Common {
  [JsonObject(MemberSerialization.OptIn)]
  internal class CustomResourcesManager : IDisposable {
    /// <summary>
    /// Enterprise overrides set by ApplyEtpConf; a null field means the built-in default is used.
    /// </summary>
    public class Bean {
      [JsonProperty]
      public String defaultSandboxName;
      [JsonProperty]
      public String customUid;

      public Bean() { }
    }
    public static String CustomResourceManifestFile {
      get { return DirectoryUtils.RENLENIA_CUSTOMIZATIOM_MANIFEST_FILE; }
    }

    /// <summary>
    /// Falls back to the built-in sync folder name while the bean's field is null, including before
    /// ApplyEtpConf has run.
    /// </summary>
    public String DefaultSandboxName {
      get { return GetResource(bean.defaultSandboxName, Resources.DEFAULT_SYNC_FOLDER_NAME); }
    }

    /// <summary>
    /// ApplyEtpConf stores null here unless custom authentication is enabled, so this then returns
    /// the built-in value.
    /// </summary>
    public String CustomUid {
      get { return GetResource(bean.customUid, Resources.EMAIL); }
    }

    public String ServerIp { get { return serverIp; } }
    public Boolean UseSSL { get { return useSSL; } }
    public String Token { get { return token; } }
    public String UserName { get { return userName; } }
    public String UserID { get { return userID; } }
    public String DefaultSyncPath { get { return defaultSyncPath; } }
    public String DefaultSandboxPath { get { return defaultSandboxPath; } }

    private static readonly ILog log = LogManager.GetLogger(typeof(CustomResourcesManager));

    /// <summary>
    /// Maps enum member names, as produced by ToString, to file paths relative to the customization
    /// directory; it stays empty when no manifest exists.
    /// </summary>
    private Dictionary<String, String> resourcesPath;
    private Dictionary<CustomResourcesName.CustomImageName, Image> customImgCache;
    private Dictionary<CustomResourcesName.CustomIconName, Icon> customIconCache;

    /// <summary>
    /// Built-in resources shared by every instance; Dispose never touches them.
    /// </summary>
    private static Dictionary<CustomResourcesName.CustomImageName, Image> DEFAULT_IMG_CACHE;
    private static Dictionary<CustomResourcesName.CustomIconName, Icon> DEFAULT_ICON_CACHE;
    private Boolean isEnableCustomResources;
    private Bean bean;
    private String serverIp;
    private Boolean useSSL;
    private String defaultSyncPath;
    private String defaultSandboxPath;
    private String token;
    private String userID;
    private String userName;

    /// <summary>
    /// Every enum name passed to GetImage or GetIcon needs an entry here, because those methods
    /// index these tables even when a custom file exists.
    /// </summary>
    private static void initDefaultCache() {
      DEFAULT_IMG_CACHE = new Dictionary<CustomResourcesName.CustomImageName, Image>();
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.Guide1, Resources.guide1);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.Guide2, Resources.guide2);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.Guide3, Resources.guide3);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.Guide4, Resources.guide4);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.Guide5, Resources.guide5);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.Scene1, Resources.scene1);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.Scene2, Resources.scene2);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.Scene3, Resources.scene3);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.Scene4, Resources.scene4);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.SendByEmail, Resources.send_by_email);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.SyncFolderNested, Resources.sync_folder_nested);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.SyncWithPc, Resources.sync_with_pc_pic);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.ViewFileHistory, Resources.view_file_history);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.GetShareLink, Resources.get_share_link);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.RestoreFilePic, Resources.resore_file_pic);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.WizardSideBar, Resources.RenleniaSideBar);
      DEFAULT_IMG_CACHE.Add(CustomResourcesName.CustomImageName.MainFormLogo, Resources.main_form_logo);

      DEFAULT_ICON_CACHE = new Dictionary<CustomResourcesName.CustomIconName, Icon>();
      DEFAULT_ICON_CACHE.Add(CustomResourcesName.CustomIconName.Logo, Resources.RENLENIA_ICON);
      DEFAULT_ICON_CACHE.Add(CustomResourcesName.CustomIconName.NotifyNormal, Resources.NOTIFY_ICON_NORMAL);
      DEFAULT_ICON_CACHE.Add(CustomResourcesName.CustomIconName.NotifyOffline, Resources.NOTIFY_ICON_OFFLINE);
      DEFAULT_ICON_CACHE.Add(CustomResourcesName.CustomIconName.NotifyPaused, Resources.NOTIFY_ICON_PAUSED);
      DEFAULT_ICON_CACHE.Add(CustomResourcesName.CustomIconName.NotifySynchronized, Resources.NOTIFY_ICON_SYNCHRONIZED);
      DEFAULT_ICON_CACHE.Add(CustomResourcesName.CustomIconName.NotifySynchronizing, Resources.NOTIFY_ICON_SYNCHRONIZING);
      DEFAULT_ICON_CACHE.Add(CustomResourcesName.CustomIconName.NotifyTrafficRateExhausted, Resources.NOTIFY_ICON_NOT_AVAILABLE);
    }


    /// <summary>
    /// Does nothing when the manifest was absent at construction time; otherwise it replaces the
    /// path map and every connection setting with the manifest's values.
    /// </summary>
    public void LoadManifest() {
      if (!isEnableCustomResources) { return; }
      var json = File.ReadAllText(CustomResourceManifestFile, Encoding.UTF8);
      var content = JsonUtils.DeserializeObject<CustomizationBean>(json);
      Preconditions.CheckNotNull(content, "read json failed: " + json);
      this.resourcesPath = content.Content;
      this.serverIp = content.ServerIP;
      this.defaultSandboxPath = content.DefaultSandboxPath;
      this.defaultSyncPath = content.DefaultSyncPath;
      this.useSSL = content.UseSSL;
      this.token = content.Token;
      this.userName = content.UserName;
      this.userID = content.UserID;
      // Drops resources loaded from the previous path map so they are not served after the paths
      // change.
      OnResourcesChanged();
    }

    void OnResourcesChanged() {
      this.Dispose();
    }

    /// <summary>
    /// 返回企业定制的资源，未定制时返回默认值
    /// </summary>
    T GetResource<T>(T etpValue, T defaultValue) where T : class {
      if (etpValue != null) {
        return etpValue;
      }
      return defaultValue;
    }

    delegate T FileResCreator<out T>(string path);

    Icon CreateIconFromFile(String path) {
      return new Icon(path);
    }

    /// <summary>
    /// A name without a manifest entry yields null from the cache lookup, so the built-in icon is
    /// returned.
    /// </summary>
    public Icon GetIcon(CustomResourcesName.CustomIconName name) {
      var etpIcon = GetResFromCache(name, customIconCache, this.CreateIconFromFile);
      return GetResource(etpIcon, DEFAULT_ICON_CACHE[name]);
    }

    public Image GetImage(CustomResourcesName.CustomImageName name) {
      var etpImage = GetResFromCache(name, customImgCache, Image.FromFile);
      return GetResource(etpImage, DEFAULT_IMG_CACHE[name]);
    }

    /// <summary>
    /// For example, CustomIconName.NotifyPaused is looked up as the manifest key "NotifyPaused"; a
    /// hit loads the file once and caches it until the next Dispose.
    /// </summary>
    private TRes GetResFromCache<TKey, TRes>(TKey key, Dictionary<TKey, TRes> cache, FileResCreator<TRes> creator)
      where TRes : class {
      TRes res = default(TRes);
      if (cache.TryGetValue(key, out res)) {
        return res;
      }
      var etpResPath = String.Empty;
      if (!resourcesPath.TryGetValue(key.ToString(), out etpResPath)) {
        // 企业定制清单里未指定，使用默认资源
        return null;
      }
      var fullResPath = GetFullResPath(etpResPath);
      // A manifest entry whose file is missing fails this check instead of falling back to the
      // default.
      Preconditions.CheckState(File.Exists(fullResPath), "why file don't exists, path: " + fullResPath);
      res = creator(fullResPath);
      cache.Add(key, res);
      return res;
    }

    private string GetFullResPath(string resPath) {
      return Path.Combine(DirectoryUtils.RENLENIA_CUSTOMIZATIOM_DIR, resPath);
    }

    public CustomResourcesManager() {
      resourcesPath = new Dictionary<String, String>();
      customImgCache = new Dictionary<CustomResourcesName.CustomImageName, Image>();
      customIconCache = new Dictionary<CustomResourcesName.CustomIconName, Icon>();
      isEnableCustomResources = File.Exists(CustomResourceManifestFile);
      LoadManifest();
    }


    ~CustomResourcesManager() {
      this.Dispose();
    }

    /// <summary>
    /// Replaces the whole bean under a lock, so the two fields change together rather than one at a
    /// time.
    /// </summary>
    public void ApplyEtpConf(EtpConfBean bean) {
      lock (this) {
        this.bean = new Bean();
        this.bean.defaultSandboxName = bean.defaultSandboxName;
        this.bean.customUid = bean.useCustomAuth ? bean.customUid : null;
      }
    }

    /// <summary>
    /// The callback, if given, runs on a thread-pool thread with the result of the synchronous
    /// unpack.
    /// </summary>
    public static void UnZipCustomResourcePackageAsync(String filepath, Action<bool> completed) {
      ThreadPool.QueueUserWorkItem(_ => {
        bool success = UnZipCustomResourcePackageSync(filepath);
        if (completed != null) {
          completed(success);
        }
      });
    }

    /// <summary>
    /// IO, access and zip errors are logged and reported as false; other exceptions propagate to
    /// the caller.
    /// </summary>
    public static Boolean UnZipCustomResourcePackageSync(String filePath) {
      bool success = false;
      try {
        using (var fs = File.Open(filePath, FileMode.Open, FileAccess.Read)) {
          success = UnZip(fs, DirectoryUtils.RENLENIA_CUSTOMIZATIOM_DIR);
        }
      } catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ZipException) {
        log.Info("unzip custom resources package failed", e);
      }
      return success;
    }

    /// <summary>
    /// Returns false without touching the disk if the stream is null or unreadable.
    /// </summary>
    static Boolean UnZip(Stream stream, String destDir) {
      if (stream == null || !stream.CanRead) {
        return false;
      }
      // Deletes the whole existing customization directory first, so files from an earlier package
      // do not survive the new one.
      if (Directory.Exists(destDir)) {
        Directory.Delete(destDir, true);
      }
      Directory.CreateDirectory(destDir);
      FastZip fastZip = new FastZip();
      fastZip.ExtractZip(stream, destDir, FastZip.Overwrite.Always, null, null, null, true, true);
      return true;
    }

    private static readonly CustomResourcesManager instance;

    /// <summary>
    /// The default tables must exist before the instance is built, because its lookups index them.
    /// </summary>
    static CustomResourcesManager() {
      initDefaultCache();
      instance = new CustomResourcesManager();
      // Gives the properties a non-null bean, whose null fields select the defaults until
      // ApplyEtpConf replaces it.
      instance.bean = new Bean();
    }

    public static CustomResourcesManager Instance {
      get { return instance; }
    }

    /// <summary>
    /// Frees only the custom images and icons loaded from files. The cleared caches let the same
    /// instance reload those files when they are next requested.
    /// </summary>
    public void Dispose() {
      foreach (var img in customImgCache.Values) {
        img.Dispose();
      }
      customImgCache.Clear();
      foreach (var icon in customIconCache.Values) {
        icon.Dispose();
      }
      customIconCache.Clear();
    }
  }
}
