global using GALMEZA.CommonModels.Connection;
global using GALMEZA.CommonModels.Enums;
global using GALMEZA.CommonModels.Interfaces;
global using GALMEZA.Hardware.Descriptors;
global using GALMEZA.Hardware.Devices;
global using GALMEZA.Hardware.Models;
global using GALMEZA.Hardware.Services;
global using GALMEZA.Hardware.Services.Factories;
global using GALMEZA.Hardware.Services.Interfaces;
global using GALMEZA.Hardware.Services.Services;
global using static GALMEZA.Hardware.Tests.Station;
using Newtonsoft.Json;

// The manager and the factory are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALMEZA.Hardware.Tests;

/// <summary>
/// The host application's part: a devices file written into a temp folder and loaded through the
/// process-wide manager (a load replaces whatever an earlier test loaded), and the checks that
/// several services share.
/// </summary>
public static class Station
{
    public const string Tcp = "TCP:127.0.0.1:5000";
    public const string PcConn = """{"pcConn":"TCP:127.0.0.1:5001","ioMap":""}""";

    public static DeviceServiceManager Manager => DeviceServiceManager.Instance;

    public static T Service<T>() where T : class => Manager.GetService<T>()!;

    public static string Device(string type, int id, string connection, string data = "{}", string? nests = null, bool enabled = true) =>
        $$"""{"id":{{id}},"type":"{{type}}","name":"{{type}} {{id}}","enabled":{{(enabled ? "true" : "false")}},"connectionStr":"{{connection}}","data":{{data}}{{(nests is null ? "" : ",\"nestIndexes\":" + nests)}}}""";

    /// <summary>The data of a controller with lighting, in the form the manager writes it.</summary>
    public static string Lighting(string? controllerModel = null) =>
        $$"""{"pcConn":"TCP:127.0.0.1:5001","ioMap":"","config":{"brightness":80},"enableGammaCorrection":true{{(controllerModel is null ? "" : $",\"controllerModel\":\"{controllerModel}\"")}}}""";

    /// <summary>One device of every registered type (two state-machine controllers, one per model).</summary>
    public static readonly string[] EveryType =
    [
        Device("Veneno", 1, Tcp, PcConn),
        Device("VenenoPro", 1, Tcp, Lighting()),
        Device("Jupiter", 1, Tcp, Lighting()),
        Device("StateMachineController", 1, Tcp, Lighting("Veneno32Pro")),
        Device("StateMachineController", 2, Tcp, Lighting("Jupiter")),
        Device("XOC", 1, Tcp, PcConn),
        Device("Leviathan", 1, Tcp, """{"pcConn":"TCP:127.0.0.1:5001"}"""),
        Device("Rigel", 1, Tcp),
        Device("Aquarius", 1, "RS232:COM3:115200", """{"harrierVersion":2}"""),
        Device("GenericUart", 1, "RS232:COM4:9600", """{"delimiter":";"}"""),
        Device("VisionLamp", 1, "RS232:COM5:19200"),
        Device("Spectrum", 1, "RS232:COM6:57600", """{"config":{"brightness":80},"enableGammaCorrection":true}"""),
        Device("Scanner", 1, "RS232:COM7:9600", """{"location":"Bottom","nestIndex":1}"""),
        Device("ChromaSense", 1, "USBSN:HY000123", """{"scale":2,"exposure":1.5,"configPath":"none.json"}""", enabled: false),
        Device("Auriga", 1, "USBADDR:16"),
        Device("DarkWizard", 1, "USBADDR:17"),
        Device("Helios", 1, "USBADDR:18"),
        Device("Mantis", 1, "USBADDR:19"),
        Device("VenenoModules", 1, "USBADDR:20", """{"boardType":"VenenoModule"}"""),
    ];

    public static string TempFile(string name, string text)
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory("galmeza-").FullName, name);
        File.WriteAllText(path, text);
        return path;
    }

    public static DeviceServiceManager Load(params string[] devices)
    {
        Manager.EnableFileMode();
        Manager.LoadServices(TempFile("devices.json", $"[{string.Join(",", devices)}]"));
        return Manager;
    }

    /// <summary>A manager of its own, never loaded (the process-wide one may have been).</summary>
    public static DeviceServiceManager NewManager() => (DeviceServiceManager)Activator.CreateInstance(typeof(DeviceServiceManager), nonPublic: true)!;

    /// <summary>Two sensors, by USB address and by serial number, on a config of 2 LEDs and 2 patterns.</summary>
    public static ChromaSenseService LoadChromaSense(out string config)
    {
        config = TempFile("chromasense.json", """
            {"ledsConfig":{"numLeds":2,"numPatterns":2,"offBoundary":10,"whiteBoundary":0.5},
             "userColors":[{"name":"Red","lowLimit":340,"highLimit":20},{"name":"Green","lowLimit":90,"highLimit":150}]}
            """);
        string data = $$"""{"scale":2,"exposure":1.5,"configPath":{{JsonConvert.ToString(config)}}}""";
        Load(Device("ChromaSense", 1, "USBADDR:16", data), Device("ChromaSense", 2, "USBSN:HY000123", data));
        return Service<ChromaSenseService>();
    }

    /// <summary>Output latch and bit written and read back, an input read, input changes delivered once, and only while events are on.</summary>
    public static async Task CheckIO(IIOControllerService io, int index, VenenoDeviceBase device)
    {
        io.SetOutputLatch(IODeviceType.Terminal, index, 3, 0x0F);
        io.SetOutputBit(IODeviceType.Terminal, index, 3, 4, true);
        Assert.Equal(0x1F, io.GetOutputLatch(IODeviceType.Terminal, index, 3));
        List<(IODeviceType, int, int)> changes = [];
        HardwareDeviceEvent callback = (type, address, value) => changes.Add((type, address, value));
        await io.EnableHardwareEventsAsync(true, callback);
        await io.EnableHardwareEventsAsync(true, callback);
        device.SetInput(IODeviceType.LineScanCamera, 2, 7);
        await io.EnableHardwareEventsAsync(false, callback);
        device.SetInput(IODeviceType.LineScanCamera, 2, 9);
        Assert.Equal([(IODeviceType.LineScanCamera, 2, 7)], changes);
        Assert.Equal(9, io.GetInputPort(IODeviceType.LineScanCamera, index, 2));
    }

    /// <summary>A theme replaces the nest's earlier one; a device index past the end applies nothing.</summary>
    public static void CheckLighting(ILightingService lighting, int index, IReadOnlyDictionary<int, ChromaPresetType> presets, int deviceCount)
    {
        lighting.SetLightingTheme(index, ChromaPresetType.Busy, 1);
        lighting.SetLightingTheme(index, ChromaPresetType.Pass, 1);
        lighting.SetLightingTheme(deviceCount, ChromaPresetType.Fail, 1);
        Assert.Equal(KeyValuePair.Create(1, ChromaPresetType.Pass), Assert.Single(presets));
    }

    /// <summary>A V32 Pro or Jupiter controller: configuration, I/O, lighting, state-machine device and kill.</summary>
    public static async Task CheckController(IDeviceService service, int index)
    {
        var device = (StateMachineControllerBase)service.GetDeviceList().ElementAt(index)!;
        Assert.NotNull(device.ChromaConfig);
        Assert.True(device.GammaCorrection);
        await CheckIO((IIOControllerService)service, index, device);
        CheckLighting((ILightingService)service, index, device.LightingPresets, service.DevCount);
        Assert.Same(service.GetDeviceList().First(), ((IStateMachineService)service).GetStateMachineDevice());
        service.KillDevices();
        Assert.Equal([83u], device.SentSignals);
        Assert.False(device.IsConnected);
    }
}
