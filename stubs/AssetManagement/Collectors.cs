// Stand-in for the maker's ElteLix.AssetManagement library (not available): the names of the
// collected data keys and the enumerations of the Printer MIB (RFC 3805) and the Host Resources
// MIB (RFC 2790) that collected values carry.
namespace ElteLix.AssetManagement.Collectors
{
    public static class AssetDataNames
    {
        public const string IPAddress = "Asset.IPAddress";
        public const string Hostname = "Asset.Hostname";
        public const string ReadTime = "Asset.ReadTime";
        public const string ProfileName = "ProfileName";
    }
}

namespace ElteLix.AssetManagement.Collectors.AssetDataEnums
{
    using System;

    /// <summary>hrPrinterStatus (RFC 2790).</summary>
    public enum PrinterStatus
    {
        Other = 1,
        Unknown = 2,
        Idle = 3,
        Printing = 4,
        Warmup = 5,
    }

    /// <summary>hrDeviceStatus (RFC 2790).</summary>
    public enum DeviceStatus
    {
        Unknown = 1,
        Running = 2,
        Warning = 3,
        Testing = 4,
        Down = 5,
    }

    /// <summary>
    /// hrPrinterDetectedErrorState (RFC 2790): bit 0 is the most significant bit of the first
    /// octet, read here as a two-octet big-endian number.
    /// </summary>
    [Flags]
    public enum PrinterDetectedErrorState : long
    {
        None = 0,
        LowPaper = 0x8000,
        NoPaper = 0x4000,
        LowToner = 0x2000,
        NoToner = 0x1000,
        DoorOpen = 0x0800,
        Jammed = 0x0400,
        Offline = 0x0200,
        ServiceRequested = 0x0100,
        InputTrayMissing = 0x0080,
        OutputTrayMissing = 0x0040,
        MarkerSupplyMissing = 0x0020,
        OutputNearFull = 0x0010,
        OutputFull = 0x0008,
        InputTrayEmpty = 0x0004,
        OverduePreventMaint = 0x0002,
    }

    /// <summary>PrtAlertSeverityLevelTC (RFC 3805).</summary>
    public enum AlertSeverityLevel
    {
        Other = 1,
        CriticalBinaryChangeEvent = 3,
        WarningUnaryChangeEvent = 4,
        WarningBinaryChangeEvent = 5,
    }

    /// <summary>PrtAlertGroupTC (RFC 3805).</summary>
    public enum AlertGroup
    {
        Other = 1,
        HostResourcesMIBStorageTable = 3,
        HostResourcesMIBDeviceTable = 4,
        GeneralPrinter = 5,
        Cover = 6,
        Localization = 7,
        Input = 8,
        Output = 9,
        Marker = 10,
        MarkerSupplies = 11,
        MarkerColorant = 12,
        MediaPath = 13,
        Channel = 14,
        Interpreter = 15,
        ConsoleDisplayBuffer = 16,
        ConsoleLights = 17,
        Alert = 18,
        FinDevice = 30,
        FinSupply = 31,
        FinSupplyMediaInput = 32,
        FinAttribute = 33,
    }

    /// <summary>PrtAlertCodeTC (RFC 3805).</summary>
    public enum AlertCode
    {
        Other = 1,
        Unknown = 2,
        CoverOpen = 3,
        CoverClosed = 4,
        InterlockOpen = 5,
        InterlockClosed = 6,
        ConfigurationChange = 7,
        Jam = 8,
        SubunitMissing = 9,
        SubunitLifeAlmostOver = 10,
        SubunitLifeOver = 11,
        SubunitAlmostEmpty = 12,
        SubunitEmpty = 13,
        SubunitAlmostFull = 14,
        SubunitFull = 15,
        SubunitNearLimit = 16,
        SubunitAtLimit = 17,
        SubunitOpened = 18,
        SubunitClosed = 19,
        SubunitTurnedOn = 20,
        SubunitTurnedOff = 21,
        SubunitOffline = 22,
        SubunitPowerSaver = 23,
        SubunitWarmingUp = 24,
        SubunitAdded = 25,
        SubunitRemoved = 26,
        SubunitResourceAdded = 27,
        SubunitResourceRemoved = 28,
        SubunitRecoverableFailure = 29,
        SubunitUnrecoverableFailure = 30,
        SubunitRecoverableStorageError = 31,
        SubunitUnrecoverableStorageError = 32,
        SubunitMotorFailure = 33,
        SubunitMemoryExhausted = 34,
        SubunitUnderTemperature = 35,
        SubunitOverTemperature = 36,
        SubunitTimingFailure = 37,
        SubunitThermistorFailure = 38,
        DoorOpen = 501,
        DoorClosed = 502,
        PowerUp = 503,
        PowerDown = 504,
        PrinterNMSReset = 505,
        PrinterManualReset = 506,
        PrinterReadyToPrint = 507,
        InputMediaTrayMissing = 801,
        InputMediaSizeChange = 802,
        InputMediaWeightChange = 803,
        InputMediaTypeChange = 804,
        InputMediaColorChange = 805,
        InputMediaFormPartsChange = 806,
        InputMediaSupplyLow = 807,
        InputMediaSupplyEmpty = 808,
        InputMediaChangeRequest = 809,
        InputManualInputRequest = 810,
        InputTrayPositionFailure = 811,
        InputTrayElevationFailure = 812,
        InputCannotFeedSizeSelected = 813,
        OutputMediaTrayMissing = 901,
        OutputMediaTrayAlmostFull = 902,
        OutputMediaTrayFull = 903,
        OutputMailboxSelectFailure = 904,
        MarkerFuserUnderTemperature = 1001,
        MarkerFuserOverTemperature = 1002,
        MarkerFuserTimingFailure = 1003,
        MarkerFuserThermistorFailure = 1004,
        MarkerAdjustingPrintQuality = 1005,
        MarkerTonerEmpty = 1101,
        MarkerInkEmpty = 1102,
        MarkerPrintRibbonEmpty = 1103,
        MarkerTonerAlmostEmpty = 1104,
        MarkerInkAlmostEmpty = 1105,
        MarkerPrintRibbonAlmostEmpty = 1106,
        MarkerWasteTonerReceptacleAlmostFull = 1107,
        MarkerWasteInkReceptacleAlmostFull = 1108,
        MarkerWasteTonerReceptacleFull = 1109,
        MarkerWasteInkReceptacleFull = 1110,
        MarkerOpcLifeAlmostOver = 1111,
        MarkerOpcLifeOver = 1112,
        MarkerDeveloperAlmostEmpty = 1113,
        MarkerDeveloperEmpty = 1114,
        MarkerTonerCartridgeMissing = 1115,
        MediaPathMediaTrayMissing = 1301,
        MediaPathMediaTrayAlmostFull = 1302,
        MediaPathMediaTrayFull = 1303,
        MediaPathCannotDuplexMediaSelected = 1304,
        InterpreterMemoryIncrease = 1501,
        InterpreterMemoryDecrease = 1502,
        InterpreterCartridgeAdded = 1503,
        InterpreterCartridgeDeleted = 1504,
        InterpreterResourceAdded = 1505,
        InterpreterResourceDeleted = 1506,
        InterpreterResourceUnavailable = 1507,
        InterpreterComplexPageEncountered = 1509,
        AlertRemovalOfBinaryChangeEntry = 1801,
    }
}
