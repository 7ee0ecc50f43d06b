namespace SolsaTec.Common
{
    /// <summary>
    /// Names of the images and icons an enterprise customization package may replace; the
    /// package manifest uses the member names as keys.
    /// </summary>
    public static class CustomResourcesName
    {
        public enum CustomImageName
        {
            MainFormLogo,
            WizardSideBar,
            Guide1,
            Guide2,
            Guide3,
            Guide4,
            Guide5,
            Scene1,
            Scene2,
            Scene3,
            Scene4,
            SendByEmail,
            SyncFolderNested,
            SyncWithPc,
            ViewFileHistory,
            GetShareLink,
            RestoreFilePic
        }

        public enum CustomIconName
        {
            Logo,
            NotifyNormal,
            NotifyOffline,
            NotifyPaused,
            NotifySynchronized,
            NotifySynchronizing,
            NotifyTrafficRateExhausted
        }
    }
}
