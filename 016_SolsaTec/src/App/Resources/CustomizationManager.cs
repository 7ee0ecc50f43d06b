/*
 * Supplies images and icons by key, preferring files from a customization directory and falling
 * back to LocalizedResources.ResourceManager. The lazily created singleton reads config.json from
 * that directory into Bean, then loads each Content entry whose file exists into a cache of weak
 * references, so a loaded object can be collected and is reread from disk on its next lookup.
 * ExtractCustomizationAsync replaces the whole directory with a zip's contents on a thread-pool
 * thread and reports success through a callback. Extraction itself leaves Bean and the cache
 * unchanged. ApplyConfig copies runtime settings into the current Bean.
 */
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using Pri.LongPath;
using SolsaTec.Common;
using log4net;
using ICSharpCode.SharpZipLib.Zip;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;
using Directory = Pri.LongPath.Directory;

namespace App.Resources
{
    internal sealed class CustomizationManager
    {
        private static readonly ILog logger =
            LogManager.GetLogger(typeof(CustomizationManager));

        /// <summary>
        /// singleton instance
        /// </summary>
        private static readonly Lazy<CustomizationManager>
            instance =
            new Lazy<CustomizationManager>(
                () => new CustomizationManager());
        /// <summary>
        /// Stays null when the constructor runs in design mode.
        /// </summary>
        private CustomizationBean _bean;
        
        /// <summary>
        /// cache
        /// </summary>
        private readonly Dictionary<String, WeakReference> _cache =
            new Dictionary<String, WeakReference>();

        private CustomizationManager()
        {
            // In design mode nothing is loaded: Bean stays null and the cache empty, so every
            // lookup goes straight to LocalizedResources.
            if (BasicUtils.IsDesignMode())
            {
                return;
            }
            // A default Bean keeps Bean non-null when config.json is missing or empty; its Content
            // is then null, and LoadCache returns at once.
            this.Bean = new CustomizationBean();
            this.LoadBean();
            // LoadCache reads Bean.Content, so it must run after LoadBean.
            this.LoadCache();
        }

        public static CustomizationManager Instance
        {
            get
            {
                return instance.Value;
            }
        }

        public CustomizationBean Bean
        {
            get { return this._bean; }
            private set { this._bean = value; }
        }

        private void LoadCache()
        {
            Dictionary<String, String> contentDict = this.Bean.Content;
            // With no content map nothing is cached, and every key resolves from
            // LocalizedResources.
            if (contentDict == null)
            {
                return;
            }
            foreach (String key in contentDict.Keys)
            {
                String filename = contentDict[key];
                if (String.IsNullOrEmpty(filename))
                {
                    continue;
                }
                String path = Path.Combine(
                    DirectoryUtils.RENLENIA_CUSTOMIZATIOM_DIR,
                    filename);
                // Only keys whose files exist get a cache entry; other keys are never looked up on
                // disk again by GetObject.
                if (File.Exists(path))
                {
                    WeakReference r = GetAndCacheObject(key);
                    this._cache.Add(key, r);
                }

            }
        }

        /// <summary>
        /// Example: for cached key "logo" whose image was collected, the file is reloaded and the
        /// entry replaced; if the file is now gone, Target is null and the resource manager's
        /// object for "logo" is returned instead.
        /// </summary>
        private Object GetObject(String key)
        {
            Object t = null;
            if (this._cache.ContainsKey(key))
            {
                t = this._cache[key].Target;
                if (t == null)
                {
                    // The entry is replaced, not removed, so a missing file keeps yielding a null
                    // target and the fallback below.
                    WeakReference r = GetAndCacheObject(key);
                    this._cache[key] = r;
                    t = r.Target;
                }
            }
            if (t == null)
            {
                t = LocalizedResources.ResourceManager.GetObject(key);
            }
            return t;
        }

        /// <summary>
        /// Loads the object for a key without storing it; callers put the returned reference into
        /// _cache. A missing file gives a reference with a null target.
        /// </summary>
        private WeakReference GetAndCacheObject(String key)
        {
            String filename = this.Bean.Content[key];
            
            String path = 
                Path.Combine(DirectoryUtils.RENLENIA_CUSTOMIZATIOM_DIR,
                filename);
            if (!File.Exists(path))
            {
                return new WeakReference(null);
            }
            WeakReference r;

            // The check ignores case: "App.ICO" gives ".ico" after ToLower.
            if (Path.GetExtension(path).ToLower().Equals(".ico"))
            {
                using (FileStream s = File.OpenRead(path))
                {
                    r = new WeakReference(new Icon(s));
                }
            }
            else
            {
                // The file is copied into memory so it is not kept locked while the image is alive.
                r = new WeakReference(Image.FromStream(new MemoryStream(File.ReadAllBytes(path))));
            }
            return r;
        }

        /// <summary>
        /// The as cast returns null when the key holds an icon, since an Icon is not an Image.
        /// </summary>
        public System.Drawing.Image GetImage(String key)
        {
            return GetObject(key) as Image;
        }

        public Icon GetIcon(String key)
        {
            return GetObject(key) as Icon;
        }

        /// <summary>
        /// When callback is null the work item returns before extracting, so no extraction happens.
        /// The callback runs on the thread-pool thread, not the caller's.
        /// </summary>
        public void ExtractCustomizationAsync(String zipPath, Action<bool> callback)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                if (callback == null)
                {
                    return;
                }
                callback(this.ExtractResourceZip(zipPath));
            });
        }

        /// <summary>
        /// Returns false on any exception, which is logged as a warning and not rethrown.
        /// </summary>
        private Boolean ExtractResourceZip(String filepath)
        {
            Boolean success = false;
            try
            {
                String dest = DirectoryUtils.RENLENIA_CUSTOMIZATIOM_DIR;
                // The zip is opened before the directory is deleted, so a missing or unreadable
                // zip fails without removing the existing customization.
                using (FileStream src = File.OpenRead(filepath))
                {
                    if (Directory.Exists(dest))
                    {
                        // The directory is removed recursively; if extraction then fails, it is
                        // left empty or partly filled.
                        Directory.Delete(dest, true);
                    }
                    Directory.CreateDirectory(dest);
                    FastZip fastZip = new FastZip();
                    // Null filters extract every entry, and existing files are overwritten without
                    // confirmation.
                    fastZip.ExtractZip(src, dest, FastZip.Overwrite.Always,
                        null, null, null, true, true);
                }
                success = true;
            }
            catch (Exception e)
            {
                logger.Warn("Ignored eception when extracting customization"
                    + " resource zip", e);
            }
            return success;
        }

        /// <summary>
        /// A missing or empty config.json keeps the current Bean. Otherwise the whole Bean is
        /// replaced, which drops DefaultSandboxName and CustomUid set by ApplyConfig, as those are
        /// not read from JSON. The cache is not rebuilt here.
        /// </summary>
        public void LoadBean()
        {
            String file = Path.Combine(
                DirectoryUtils.RENLENIA_CUSTOMIZATIOM_DIR,
                "config.json");
            if (!File.Exists(file))
            {
                return;
            }
            using (var reader = new StreamReader(file))
            {
                String config = reader.ReadToEnd();
                if (String.IsNullOrEmpty(config))
                {
                    return;
                }
                this.Bean = JsonUtils.DeserializeObject<CustomizationBean>(
                    config);
            }
        }

        public void ApplyConfig(EtpConfBean etpConfBean)
        {
            this.Bean.DefaultSandboxName = etpConfBean.defaultSandboxName;
            // With custom auth off CustomUid is set to null, and the Bean's getter then returns
            // LocalizedResources.EMAIL.
            this.Bean.CustomUid =
                etpConfBean.useCustomAuth ? etpConfBean.customUid : null;
        }
    }
}
