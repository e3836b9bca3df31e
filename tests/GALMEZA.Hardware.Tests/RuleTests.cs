/*
 * Checks the rules and error paths beneath the host-application scenarios. These cover how a save
 * compares old and new descriptors and what the service factory refuses. They also cover how
 * malformed files, data values, nest lookups and out-of-range IO or sensor indexes are handled,
 * where lighting themes land, and where colour classification switches. Each test loads its own
 * devices file through the same shared Manager and helpers, then asserts on services, stub devices
 * and thrown exceptions.
 */
using GALMEZA.Settings.Descriptors;

namespace GALMEZA.Hardware.Tests;

/// <summary>The rules, branches and error paths the host-application tests rest on.</summary>
public class RuleTests
{
    [Fact]
    public void SaveKeepsUnchangedDevicesReopensChangedOnesAndSwapsServicesWhoseTypeCameOrWent()
    {
        // The two Venenos start on identical settings; then only Id 2 gets a new PC server port,
        // Rigel's list is emptied and a Leviathan is added, so one save exercises every case.
        var manager = Load(Device("Veneno", 1, Tcp, PcConn), Device("Veneno", 2, Tcp, PcConn), Device("Rigel", 1, Tcp));
        var veneno = Service<VenenoService>();
        var (kept, changed, rigel) = (veneno.DevCollection![0], veneno.DevCollection[1], Service<RigelService>().DevCollection![0]);
        ((VenenoDescriptor)manager.GetDeviceDescriptorsOrderedById(HardwareDeviceType.Veneno).Last()).PCServerData = new() { IPAddress = "127.0.0.1", Port = 6001 };
        manager.SetDeviceDescriptors(HardwareDeviceType.Rigel, Array.Empty<IEditableHardwareDescriptor>());
        var endpoint = new TcpConnectionDescriptor { IPAddress = "127.0.0.1", Port = 5000 };
        manager.SetDeviceDescriptors(HardwareDeviceType.Leviathan, new[] { new LeviathanDescriptor(endpoint, endpoint) { Id = 1, Enabled = true } });
        // After the save, the Veneno service and its unchanged device are the same instances and
        // no signal was sent. The changed device's old instance got the kill signal 83, and its
        // successor listens on 6001. The Rigel service is gone with its device disconnected, and
        // the new Leviathan is connected.
        manager.SaveAndReload();

        Assert.Same(veneno, Service<VenenoService>());
        Assert.Same(kept, veneno.DevCollection[0]);
        Assert.Empty(kept.SentSignals);
        Assert.Equal([83u], changed.SentSignals);
        Assert.Equal(6001, veneno.DevCollection[1].ServerPort);
        Assert.Null(manager.GetService<RigelService>());
        Assert.False(rigel.IsConnected);
        Assert.True(Service<LeviathanService>().DevCollection![0].IsConnected);
    }

    /// <summary>A service whose descriptor type is TDescriptor, for the factory to refuse.</summary>
    public class ServiceOver<TDescriptor> : DeviceServiceBase
    {
        /// <summary>
        /// Every member is empty or fixed except the descriptor type, so registering it exercises
        /// only the factory's check that it can build TDescriptor.
        /// </summary>
        public override int DevCount => 0;
        public override event EventHandler OnDeviceConnected { add { } remove { } }
        public override event EventHandler OnDeviceDisconnected { add { } remove { } }
        public override event EventHandler OnDeviceOpenError { add { } remove { } }
        public override event EventHandler OnDeviceCloseError { add { } remove { } }
        public override HardwareDeviceType DeviceType => HardwareDeviceType.Rigel;
        public override void OpenAllDevices() { }
        public override void KillDevices() { }
        public override void UpdateDevices(ICollection<int> devicesToPreserveIdSet) { }
        public override Type GetDeviceType() => typeof(RigelController);
        public override Type GetDescriptorType() => typeof(TDescriptor);
        public override IEnumerable<IDevice> GetDeviceList() => [];
    }

    /// <summary>A descriptor without the constructor from a serializable descriptor.</summary>
    public class DescriptorWithoutConstructor() : RigelDescriptor(new TcpConnectionDescriptor());

    [Fact]
    public void FactoryRefusesUnknownTypesAndServicesWhoseDescriptorItCannotBuild()
    {
        // Veneno32Pro and UnknownDevice have no registration, so type lookup, service creation and
        // descriptor creation all throw NotSupportedException.
        Assert.Throws<NotSupportedException>(() => HardwareServiceFactory.GetRegisteredType(HardwareDeviceType.Veneno32Pro));
        Assert.Throws<NotSupportedException>(() => HardwareServiceFactory.CreateRegisteredService(HardwareDeviceType.UnknownDevice));
        Assert.Throws<NotSupportedException>(() => HardwareServiceFactory.CreateRegisteredDescriptor(new HardwareSerializableDescriptor { DeviceType = HardwareDeviceType.Veneno32Pro }));
        // Register refuses a descriptor type that is not a descriptor (string) and one lacking the
        // constructor from a serializable descriptor; after both refusals Rigel still maps to
        // RigelService.
        Assert.Throws<InvalidOperationException>(() => HardwareServiceFactory.Register<ServiceOver<string>>(HardwareDeviceType.Rigel));
        Assert.Throws<InvalidOperationException>(() => HardwareServiceFactory.Register<ServiceOver<DescriptorWithoutConstructor>>(HardwareDeviceType.Rigel));
        Assert.Equal(typeof(RigelService), HardwareServiceFactory.GetRegisteredType(HardwareDeviceType.Rigel));
    }

    [Fact]
    public void LoadThrowsOnABadConnectionStringOrAMissingDataKey()
    {
        // The Rigel's connection string has no port, and the Veneno and Scanner carry data objects
        // the load refuses; each entry alone must fail the whole load with
        // InvalidOperationException.
        string[] refused =
        [
            Device("Rigel", 1, "TCP:127.0.0.1"),
            Device("Veneno", 1, Tcp, """{"pcConn":"127.0.0.1:5001","ioMap":""}"""),
            Device("Scanner", 1, "RS232:COM7:9600", """{"location":"Bottom"}"""),
        ];
        Assert.All(refused, device => Assert.Throws<InvalidOperationException>(() => Load(device)));
    }

    [Fact]
    public void GetDataValueConvertsWhatTheFileHoldsAndRefusesMissingKeys()
    {
        // Keys match regardless of case (Count finds count) and values are converted: the string
        // "42" to 42, a nested object to a dictionary. A missing key throws. GetDataValueOrDefault
        // returns the default both for a missing key and for "bottom", which is no int.
        Load(Device("Rigel", 1, Tcp, """{"count":"42","number":7,"share":0.25,"side":"bottom","limits":{"low":1}}"""));
        var descriptor = (RigelDescriptor)Manager.GetDeviceDescriptorsOrderedById(HardwareDeviceType.Rigel).Single();
        Assert.Equal(42, descriptor.GetDataValue<int>("Count"));
        Assert.Equal(7, descriptor.GetDataValue<int>("number"));
        Assert.Equal(0.25, descriptor.GetDataValue<double>("share"));
        Assert.Equal(1, descriptor.GetDataValue<Dictionary<string, int>>("limits")["low"]);
        Assert.Throws<InvalidOperationException>(() => descriptor.GetDataValue<int>("missing"));
        Assert.Equal(5, descriptor.GetDataValueOrDefault("missing", 5));
        Assert.Equal(5, descriptor.GetDataValueOrDefault("side", 5));
        descriptor.SetDataValue("count", 9);
        Assert.Equal(9, descriptor.GetDataValue<int>("count"));
    }

    [Fact]
    public void GetDeviceByNestWithoutNestsOrWithTwoDevicesOnANestAndUpdateDevicesWithAMissingId()
    {
        Load(Device("Rigel", 1, Tcp), Device("Rigel", 2, Tcp));
        var rigel = Service<RigelService>();
        // Without nests, nest 1 resolves to the device at index 1; UpdateDevices throws when the
        // set names Id 3, which is not loaded.
        Assert.Same(rigel.DevCollection![1], rigel.GetDeviceByNest(1));
        Assert.Throws<InvalidOperationException>(() => rigel.UpdateDevices([1, 3]));
        Load(Device("Rigel", 1, Tcp, nests: "[0]"), Device("Rigel", 2, Tcp, nests: "[0,1]"));
        // With nests [0] and [0,1], nest 0 is claimed twice and nest 2 by nobody, each refused
        // with its own message.
        Assert.Contains("Two or more", Assert.Throws<InvalidOperationException>(() => rigel.GetDeviceByNest(0)).Message);
        Assert.Contains("no device", Assert.Throws<InvalidOperationException>(() => rigel.GetDeviceByNest(2)).Message);
    }

    [Fact]
    public void IOOnAMissingControllerOrAnUndefinedIODeviceGivesMinusOneAndDoesNothing()
    {
        Load(EveryType);
        foreach (var io in Manager.Services.OfType<IIOControllerService>())
        {
            // DevCount is one past the last controller index; reads there give -1, and writes must
            // return without throwing.
            int past = ((IDeviceService)io).DevCount;
            Assert.Equal(-1, io.GetInputPort(IODeviceType.Terminal, past, 0));
            Assert.Equal(-1, io.GetOutputLatch(IODeviceType.Terminal, past, 0));
            io.SetOutputLatch(IODeviceType.Terminal, past, 0, 1);
            io.SetOutputBit(IODeviceType.Terminal, past, 0, 0, true);
        }
        // The test treats 9 as an undefined IO device type: on the three state-machine IO
        // services, index -1 and that type both read -1, and writes leave the output port at 0.
        var undefined = (IODeviceType)9;
        foreach (var io in new IIOControllerService[] { Service<VenenoProService>(), Service<JupiterService>(), Service<StateMachineControllerService>() })
        {
            var device = (StateMachineControllerBase)((IDeviceService)io).GetDeviceList().First()!;
            Assert.Equal(-1, io.GetInputPort(IODeviceType.Terminal, -1, 0));
            Assert.Equal(-1, io.GetOutputLatch(undefined, 0, 0));
            io.SetOutputLatch(undefined, 0, 0, 5);
            io.SetOutputBit(undefined, 0, 0, 1, true);
            Assert.Equal(0, device.GetOutputPort(undefined, 0));
        }
    }

    [Fact]
    public void LightingThemeGoesOnlyToTheTargetDeviceWhenItIsConnected()
    {
        string spectrum = """{"config":{}}""";
        Load(Device("VenenoPro", 1, Tcp, Lighting(), enabled: false), Device("VenenoPro", 2, Tcp, Lighting()),
            Device("Jupiter", 1, Tcp, Lighting(), enabled: false), Device("Jupiter", 2, Tcp, Lighting()),
            Device("StateMachineController", 1, Tcp, Lighting("Jupiter"), enabled: false), Device("StateMachineController", 2, Tcp, Lighting("Veneno32Pro")),
            Device("Spectrum", 1, "RS232:COM6:57600", spectrum, enabled: false), Device("Spectrum", 2, "RS232:COM6:57600", spectrum));
        // Each lighting service holds a disabled device at index 0 and an enabled one at index 1;
        // the theme sent to index 0 is dropped, and Fail becomes index 1's first preset.
        foreach (var lighting in Manager.Services.OfType<ILightingService>())
        {
            var presets = ((IDeviceService)lighting).GetDeviceList()
                .Select(d => d is SpectrumController s ? s.LightingPresets : ((StateMachineControllerBase)d!).LightingPresets).ToList();
            lighting.SetLightingTheme(0, ChromaPresetType.Pass, 0);
            lighting.SetLightingTheme(1, ChromaPresetType.Fail, 0);
            Assert.Empty(presets[0]);
            Assert.Equal(ChromaPresetType.Fail, presets[1][0]);
        }
    }

    [Fact]
    public void ChromaSenseClassifiesAtEachBoundaryAndOnTheRedArcThatWrapsPast360()
    {
        var chroma = LoadChromaSense(out _);
        ChromaColor Color(int red, int green, int blue, int intensity = 200) =>
            chroma.GetColor(new() { Red = red, Green = green, Blue = blue, Intensity = intensity }, out _);
        ChromaColor Legacy(int red, int green, int blue, int intensity = 200) =>
            chroma.GetColorLegacy(new() { Red = red, Green = green, Blue = blue, Intensity = intensity }, out _);

        // Intensity 10 is Off and 11 is Red; full red 255 reads White while 254 reads Red.
        Assert.Equal((ChromaColor.Off, ChromaColor.Red), (Color(150, 50, 0, intensity: 10), Color(150, 50, 0, intensity: 11)));
        Assert.Equal((ChromaColor.White, ChromaColor.Red), (Color(255, 0, 0), Color(254, 0, 0)));
        // In HSL, (150, 0, 50) has hue 360 − 60 × 50 / 150 = 340 and is Red, but (150, 0, 53) at
        // 338.8 is Undefined. Likewise (150, 50, 0) at 20 is Red and (150, 53, 0) at 21.2 is not.
        // The red arc therefore spans both sides of 0.
        Assert.Equal((ChromaColor.Red, ChromaColor.Undefined), (Color(150, 0, 50), Color(150, 0, 53)));
        Assert.Equal((ChromaColor.Red, ChromaColor.Undefined), (Color(150, 50, 0), Color(150, 53, 0)));
        // The legacy classifier has its own cases: intensity 10 is Off, (200, 100, 0) is White and
        // (200, 0, 60) is Red; a null reading throws.
        Assert.Equal((ChromaColor.Off, ChromaColor.White, ChromaColor.Red), (Legacy(200, 0, 60, intensity: 10), Legacy(200, 100, 0), Legacy(200, 0, 60)));
        Assert.Throws<InvalidOperationException>(() => chroma.GetColor(null, out _));
    }

    [Fact]
    public void ChromaSenseRefusesDevicesPatternsSensorsAndCalibrationCountsPastTheEnd()
    {
        var chroma = LoadChromaSense(out _);
        // Index 2 is past the end for devices, sensors and calibrations alike, and even one
        // calibration written to device 0 is refused.
        Assert.Throws<InvalidOperationException>(() => chroma.ReadAllSensors(2));
        Assert.Throws<InvalidOperationException>(() => chroma.GetReading(0, 2));
        Assert.Throws<InvalidOperationException>(() => chroma.ReadCalibration(0, 2));
        Assert.Throws<InvalidOperationException>(() => chroma.WriteCalibration(0, 2, new()));
        Assert.Throws<InvalidOperationException>(() => chroma.WriteCalibrations(0, [new()]));
        // Pattern 2 is past the patterns device 0 has, so both reads throw.
        chroma.CurrentPattern = 2;
        Assert.Throws<InvalidOperationException>(() => chroma.ReadAllSensors(0));
        Assert.Throws<InvalidOperationException>(() => chroma.GetReading(0, 0));
    }

    [Fact]
    public void LoadServicesRefusesAnEmptyPathAnotherExtensionOrAMissingFileAndKeepsItsFile()
    {
        var manager = Load();
        string loaded = manager.Filepath!;
        // An empty path and a .txt file give ArgumentException, a missing .json gives
        // FileNotFoundException, and after each the manager keeps the file it loaded.
        Assert.Throws<ArgumentException>(() => manager.LoadServices(""));
        Assert.Throws<ArgumentException>(() => manager.LoadServices(TempFile("devices.txt", "[]")));
        Assert.Throws<FileNotFoundException>(() => manager.LoadServices(Path.ChangeExtension(loaded, null) + "-missing.json"));
        Assert.Equal(loaded, manager.Filepath);
    }

    [Fact]
    public void ReloadAndSaveBeforeLoadServicesThrow()
    {
        var manager = NewManager();
        // Reload, ReloadDescriptors and SaveAndReload all need a prior LoadServices; Assert.Throws
        // takes them as method groups.
        Assert.Throws<InvalidOperationException>(manager.Reload);
        Assert.Throws<InvalidOperationException>(manager.ReloadDescriptors);
        Assert.Throws<InvalidOperationException>(manager.SaveAndReload);
    }
}
