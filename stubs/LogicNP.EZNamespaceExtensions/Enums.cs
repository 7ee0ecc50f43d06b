// Stand-in for part of the core of the LogicNP EZNamespaceExtensions library (commercial, not in the
// tree and not served): the public enums its own files (004) and 013 name. Values follow the shell's
// SFGAO_* attribute bits where the name says which one it is.
using System;

namespace LogicNP.EZNamespaceExtensions
{
    [Flags]
    public enum NSEItemAttributes
    {
        None = 0,
        CANCOPY = 0x00000001,
        CANMOVE = 0x00000002,
        CANLINK = 0x00000004,
        STORAGE = 0x00000008,
        CANRENAME = 0x00000010,
        CANDELETE = 0x00000020,
        HASPROPSHEET = 0x00000040,
        DROPTARGET = 0x00000100,
        GHOSTED = 0x00008000,
        STREAM = 0x00400000,
        STORAGEANCESTOR = 0x00800000,
        FILESYSANCESTOR = 0x10000000,
        BROWSABLE = 0x08000000,
        FOLDER = 0x20000000,
        FILESYSTEM = 0x40000000,
        HASSUBFOLDER = unchecked((int)0x80000000),

        /// <summary>The item refuses to be a sync target (no shell bit; a bit the shell leaves unused).</summary>
        NSEIATTR_BANSYNCTO = 0x00000200,

        NSEIATTR_COPYABLE = CANCOPY,
        NSEIATTR_MOVEABLE = CANMOVE,
        NSEIATTR_LINKABLE = CANLINK,
        NSEIATTR_STORAGE = STORAGE,
        NSEIATTR_RENAMEABLE = CANRENAME,
        NSEIATTR_DELETEABLE = CANDELETE,
        NSEIATTR_DROPTARGET = DROPTARGET,
        NSEIATTR_FILESYSANCESTOR = FILESYSANCESTOR,
        NSEIATTR_BROWSABLE = BROWSABLE,
        NSEIATTR_FOLDER = FOLDER,
        NSEIATTR_FILESYSTEM = FILESYSTEM,
        NSEIATTR_HASSUBFOLDER = HASSUBFOLDER,
        NSEITEM_CANCOPY = CANCOPY,
        NSEITEM_CANLINK = CANLINK,
        NSEITEM_DROPTARGET = DROPTARGET,
        NSEITEM_GHOSTED = GHOSTED,
        NSEITEM_CONTENTS = STREAM
    }

    /// <summary>Where the extension's root shows in Explorer.</summary>
    public enum NSETarget
    {
        MyComputer,
        Desktop,
        NetworkNeighborhood,
        ControlPanel,
        UserFiles,
        DRIVE_FIXED,
        DRIVE_MAPPED_NETWORK_DRIVE
    }

    /// <summary>In which views (folder pane, content pane) the root is shown.</summary>
    public enum NSEVisibility
    {
        Both,
        FolderPaneOnly,
        ContentPaneOnly
    }

    public enum ControlPanelCategory
    {
        None = -1,
        OtherControlPanelOptions = 0,
        AppearanceAndThemes = 1,
        PrintersAndOtherHardware = 2,
        NetworkAndInternetConnections = 3,
        SoundsSpeechAndAudioDevices = 4,
        PerformanceAndMaintenance = 5,
        DateTimeLanguageAndRegionalOptions = 6,
        AccessibilityOptions = 7,
        AddOrRemovePrograms = 8,
        UserAccounts = 9,
        SecurityCenter = 10
    }
}
