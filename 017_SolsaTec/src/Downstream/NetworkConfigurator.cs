/*
 * Supplies branding images and icons from an extracted customization package, falling back to the
 * application's built-in resources. The lazily created single instance reads a JSON settings file
 * from the customization directory into Bean. It then loads every image named in Bean.Content
 * whose file exists and keeps it only through a weak reference. GetImage and GetIcon both go
 * through GetResource, which reloads an image from disk when the collector has freed it and
 * otherwise asks the resource manager for names it does not hold. SetCustomization replaces the
 * package on disk on a pool thread, while the running instance keeps its current Bean and cache.
 */
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using Newtonsoft.Json;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using MagicalPath = Pri.LongPath.Path;
using MagicalDirectory = Pri.LongPath.Directory;
using MagicalFile = Pri.LongPath.File;

namespace Downstream {
    internal sealed class NetworkConfigurator {
        static readonly ILog LOGGER = LogManager.GetLogger(typeof(NetworkConfigurator));
        #region Singleton
        /// <summary>
        /// Lazy with the default constructor builds the instance once even when several threads
        /// read Instance together; the constructor, with all its disk loading, runs on the first
        /// read.
        /// </summary>
        static readonly Lazy<NetworkConfigurator> customization = new Lazy<NetworkConfigurator>(() => new NetworkConfigurator());
        #endregion

        /// <summary>
        /// Maps a Content key to a weak reference to its loaded Icon or Image; only keys whose file
        /// existed at construction are present, so any other name goes straight to the built-in
        /// resources.
        /// </summary>
        readonly Dictionary<string, WeakReference> weakConfig = new Dictionary<string, WeakReference>();

        private NetworkConfigurator() {
            // Starts with an empty bean so Bean is not null when no JSON file exists or it is
            // empty; Content then stays null and no images are cached.
            Bean = new CustomizationBean();
            LoadCustomizationJson();
            // Must follow the JSON load, since it reads Bean.Content.
            CreateHardReference();
        }

        public static NetworkConfigurator Instance {
            get {
                return customization.Value;
            }
        }

        /// <summary>
        /// Replaces Bean wholesale with the deserialized object, so values set earlier on the old
        /// bean, such as those copied by the EtpConfBean overload, are dropped.
        /// </summary>
        public void LoadCustomizationJson() {
            var jsonPath = MagicalPath.Combine(DirectoryUtils.RENLENIA_CUSTOMIZATIOM_DIR, StringPool.GetString(58));

            if (!MagicalFile.Exists(jsonPath)) {
                return;
            }

            using (var sr = new StreamReader(jsonPath)) {
                var jsonContent = sr.ReadToEnd();
                // A zero-length file keeps the current Bean instead of being deserialized.
                if (string.IsNullOrEmpty(jsonContent)) {
                    return;
                }
                Bean = JsonUtils.DeserializeObject<CustomizationBean>(jsonContent);
            }
        }

        CustomizationBean bean;

        public CustomizationBean Bean {
            get {
                return bean;
            }
            private set {
                bean = value;
            }
        }

        private void CreateHardReference() {
            var contents = Bean.Content;
            if (contents == null) {
                return;
            }
            var keys = contents.Keys;
            foreach (var key in keys) {
                var filename = contents[key];
                if (string.IsNullOrEmpty(filename)) {
                    continue;
                }
                var imagePath = MagicalPath.Combine(DirectoryUtils.RENLENIA_CUSTOMIZATIOM_DIR, filename);
                if (!MagicalFile.Exists(imagePath)) {
                    continue;
                }
                var weakReference = LoadResourceFromCustomization(key);
                // Keys come from a dictionary and this runs once from the constructor, so Add
                // meets no duplicate here.
                weakConfig.Add(key, weakReference);
            }
        }

        /// <summary>
        /// Resolves a name in two steps: for a cached key whose image was collected, Target is
        /// null, so the file is read again and the new weak reference replaces the old one; if the
        /// file has since vanished, the reload yields a null target and the built-in resource of
        /// the same name is returned instead.
        /// </summary>
        private object GetResource(string resourceName) {
            object resource = null;
            if (weakConfig.ContainsKey(resourceName)) {
                resource = weakConfig[resourceName].Target;
                if (resource == null) {
                    var weakReference = LoadResourceFromCustomization(resourceName);
                    weakConfig[resourceName] = weakReference;
                    resource = weakReference.Target;
                }
            }

            if (resource == null) {
                resource = StringResources.ResourceManager.GetObject(resourceName);
            }

            return resource;
        }

        /// <summary>
        /// Callers pass only keys present in Content; a file deleted since startup gives an empty
        /// weak reference rather than an exception.
        /// </summary>
        private WeakReference LoadResourceFromCustomization(string resourceName) {
            var filename = Bean.Content[resourceName];
            var imagePath = MagicalPath.Combine(DirectoryUtils.RENLENIA_CUSTOMIZATIOM_DIR, filename);
            if (!MagicalFile.Exists(imagePath)) {
                return new WeakReference(null);
            }
            WeakReference weakReference;
            // Icons are read through a stream that is disposed after construction; other files are
            // copied into memory first, so no file stays open for the image's lifetime.
            if (MagicalPath.GetExtension(imagePath).ToLower().Equals(StringPool.GetString(161262))) {
                using (var fileStream = MagicalFile.OpenRead(imagePath)) {
                    weakReference = new WeakReference(new Icon(fileStream));
                }
            } else {
                weakReference = new WeakReference(Image.FromStream(new MemoryStream(MagicalFile.ReadAllBytes(imagePath))));
            }
            return weakReference;
        }

        /// <summary>
        /// The as cast returns null when the name resolves to an Icon, to nothing, or to any other
        /// non-Image object.
        /// </summary>
        public Image GetImage(string resourceName) {
            var img = GetResource(resourceName);
            return img as Image;
        }

        /// <summary>
        /// Likewise null when the resource found is an Image or anything else that is not an Icon.
        /// </summary>
        public Icon GetIcon(string resourceName) {
            var img = GetResource(resourceName);
            return img as Icon;
        }

        /// <summary>
        /// Returns at once; the callback gets the extraction result on a thread-pool thread, and a
        /// null callback is skipped while the extraction still runs.
        /// </summary>
        public void SetCustomization(string customizationZipPath, Action<bool> callback) {
            ThreadPool.QueueUserWorkItem(delegate {
                callback?.Invoke(SetupCustomization(customizationZipPath));
            });
        }

        /// <summary>
        /// Deletes the existing package before extracting, so a failed extraction leaves the
        /// directory partial or empty. Exceptions are logged and reported as failure. The loaded
        /// Bean and cache are not refreshed here.
        /// </summary>
        private bool SetupCustomization(string customizationZipPath) {
            bool succ = false;
            try {
                var targetPath = DirectoryUtils.RENLENIA_CUSTOMIZATIOM_DIR;
                // The package is opened before the old directory is deleted, so a missing or
                // unreadable zip throws here and the current customization stays in place.
                using (var stream = MagicalFile.OpenRead(customizationZipPath)) {
                    if (MagicalDirectory.Exists(targetPath)) {
                        MagicalDirectory.Delete(targetPath, true);
                    }
                    MagicalDirectory.CreateDirectory(targetPath);

                    // Overwrite.Always replaces clashing files without asking, as no confirm
                    // callback is given.
                    new FastZip().ExtractZip(stream, targetPath, FastZip.Overwrite.Always, null, null, null, true, true);
                }
                succ = true;
            } catch (Exception ex) {
                LOGGER.Warn(StringPool.GetString(213057), ex);
            }

            return succ;
        }

        /// <summary>
        /// Copies login settings onto the current Bean without touching disk; setting CustomUid to
        /// null makes the bean's getter fall back to StringResources.EMAIL.
        /// </summary>
        public void LoadCustomizationJson(EtpConfBean confBean) {
            Bean.DefaultSandboxName = confBean.defaultSandboxName;
            Bean.CustomUid = confBean.useCustomAuth ? confBean.customUid : null;
        }
    }
}
