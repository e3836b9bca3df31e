/*
 * Drives the device library the way a host application does: through the static startup step, the
 * shared Manager and the services it builds. Most tests first load a devices file assembled from
 * per-device JSON fragments. They then fetch a service by type and assert on its devices'
 * connection flags, endpoints, addresses and recorded state-machine signals. The startup test
 * alone changes process-wide state: HOME, XDG_CONFIG_HOME, Serilog's logger and a devices.json
 * beside the test binaries. Its finally block restores the two variables and deletes that file.
 */
using GALMEZA.Comm.Uart;
using GALMEZA.Hardware.Devices.Jupiter;
using GALMEZA.Hardware.Devices.VenenoPro;
using GALMEZA.Hardware.Startup;
using GALMEZA.Settings.Descriptors;
using Newtonsoft.Json.Linq;

namespace GALMEZA.Hardware.Tests;

/// <summary>One test per thing a host application does with the library, called the way the host calls it.</summary>
public class HostApplicationTests
{
    [Fact]
    public void StartTakesTheMutexAndLoadsTheDevicesFileItWritesOrCopies()
    {
        // HOME points at a fresh temporary folder and XDG_CONFIG_HOME is cleared, so the settings
        // folder the test expects is HOME/.config/GALMEZA; both variables are process-wide, hence
        // the restore in finally.
        string home = Directory.CreateTempSubdirectory("galmeza-home-").FullName;
        string? oldHome = Environment.GetEnvironmentVariable("HOME"), oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // The shipped file sits beside the test binaries, where the startup copies from when the
        // user's file is missing; it is written only later and deleted in finally.
        string shipped = Path.Combine(AppContext.BaseDirectory, "devices.json");
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        try
        {
            string folder = Path.Combine(home, ".config", "GALMEZA"), file = Path.Combine(folder, "devices.json");
            var logger = Serilog.Log.Logger;
            // With all four flags off, the startup creates no folder and keeps Serilog's global
            // logger; the saved reference lets the next call prove the logger was replaced.
            DeviceAppStartup.Initialize(new DeviceAppStartupSettings(false, false, false, false));
            Assert.False(Directory.Exists(folder));
            Assert.Same(logger, Serilog.Log.Logger);

            // The default call runs every step: a new logger, an empty JSON array written as the
            // devices file (nothing is shipped yet) and Manager pointed at that file.
            DeviceAppStartup.Initialize();
            Assert.NotSame(logger, Serilog.Log.Logger);
            Assert.Equal("[]", File.ReadAllText(file));
            Assert.Equal(file, Manager.Filepath);
            // The mutex taken by the previous call is still held by this process, so another start
            // that takes it is expected to fail.
            Assert.Throws<InvalidOperationException>(() => DeviceAppStartup.Initialize());

            // The application ships its own devices file: a missing one is copied from it, into a
            // missing folder when the settings step is off.
            Directory.Delete(folder, true);
            // The shipped file holds one Rigel; with takeMutex off, the mutex still held does not
            // block this start, and loading the copy connects the Rigel.
            File.WriteAllText(shipped, $"[{Device("Rigel", 1, Tcp)}]");
            DeviceAppStartup.Initialize(new DeviceAppStartupSettings(takeMutex: false, initializeLog: false, initializeSettings: false));
            Assert.Equal(File.ReadAllText(shipped), File.ReadAllText(file));
            Assert.True(Service<RigelService>().DevCollection![0].IsConnected);
        }
        finally
        {
            File.Delete(shipped);
            Environment.SetEnvironmentVariable("HOME", oldHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
        }
    }

    [Fact]
    public void LoadCreatesOneServicePerTypeOpensItsDevicesAndSkipsUnknownDevices()
    {
        // The UnknownDevice entry is skipped without failing the load, the two Rigels share one
        // RigelService, and three devices connect: two Rigels and the lamp.
        var manager = Load(Device("Rigel", 1, Tcp), Device("UnknownDevice", 1, Tcp), Device("Rigel", 2, Tcp), Device("VisionLamp", 1, "RS232:COM5:19200"));
        Assert.True(manager.IsInitialized);
        Assert.Equal([typeof(RigelService), typeof(VisionLampService)], manager.Services.Select(s => s.GetType()).OrderBy(t => t.Name));
        Assert.Equal(3, manager.GetDeviceEnumerator().Count(d => d.IsConnected));
    }

    [Fact]
    public void ReloadDropsEditsAndReadsTheFileAgain()
    {
        var manager = Load(Device("Rigel", 1, Tcp));
        ((RigelDescriptor)manager.GetDeviceDescriptorsOrderedById(HardwareDeviceType.Rigel).Single()).Name = "Edited";
        // Reload reads the file again, so the in-memory rename is lost and the name reverts to the
        // one the file holds.
        manager.Reload();
        Assert.Equal("Rigel 1", manager.GetDeviceDescriptorsOrderedById(HardwareDeviceType.Rigel).Single().Name);
        // The file is rewritten with a second Rigel; ReloadDescriptors picks it up, and ordering
        // by Id gives [1, 2].
        File.WriteAllText(manager.Filepath!, $"[{Device("Rigel", 1, Tcp)},{Device("Rigel", 2, Tcp)}]");
        manager.ReloadDescriptors();
        Assert.Equal([1, 2], manager.GetDeviceDescriptorsOrderedById(HardwareDeviceType.Rigel).Select(d => d.Id));
    }

    [Fact]
    public void SavedEditsAreWrittenToTheFileAndReachTheDevice()
    {
        var manager = Load(Device("Rigel", 1, Tcp), Device("Rigel", 2, Tcp));
        Assert.Equal(2, manager.GetHardwareDescriptors().Count);
        var edited = new RigelDescriptor(new TcpConnectionDescriptor { IPAddress = "127.0.0.2", Port = 6000 }) { Id = 2, Name = "Renamed", Enabled = true };
        manager.SetDeviceDescriptors(HardwareDeviceType.Rigel, manager.GetDeviceDescriptorsOrderedById(HardwareDeviceType.Rigel).Select(d => d.Id == 2 ? edited : d));
        manager.SaveAndReload();
        var saved = JArray.Parse(File.ReadAllText(manager.Filepath!))[1];
        Assert.Equal(("Renamed", "TCP:127.0.0.2:6000"), ((string?)saved["name"], (string?)saved["connectionStr"]));
        // The save also reaches the open device: the second Rigel has the new name and endpoint
        // and, being enabled, is connected again.
        var device = Service<RigelService>().DevCollection![1];
        Assert.Equal(("Renamed", "127.0.0.2", 6000, true), (device.Name, device.IP, device.Port, device.IsConnected));
    }

    [Fact]
    public void StopKillsEveryServiceAndStartGoesOnPastAFailingService()
    {
        var manager = Load(Device("Rigel", 1, Tcp), Device("Veneno", 1, Tcp, PcConn));
        var devices = manager.GetDeviceEnumerator().ToList();
        manager.StopServices();
        Assert.All(devices, d => Assert.False(d.IsConnected));
        // A Rigel with no connection opens no device, so its service fails to start.
        manager.SetDeviceDescriptors(HardwareDeviceType.Rigel, [new RigelDescriptor(devConn: null!) { Id = 1 }]);
        // StartServices goes on past the failing Rigel service: the Veneno connects while the
        // Rigel service holds no devices.
        manager.StartServices();
        Assert.True(Service<VenenoService>().DevCollection![0].IsConnected);
        Assert.Equal(0, Service<RigelService>().DevCount);
    }

    [Fact]
    public void ServicesAreFoundByTheirExactClassOrByAnInterface()
    {
        // Loading EveryType yields 18 services but EveryType.Length devices, one per fragment,
        // because one service can hold several devices (StateMachineControllerService holds a
        // VenenoPro and a Jupiter).
        var manager = Load(EveryType);
        Assert.IsType<VenenoService>(manager.GetService<VenenoService>());
        // GetService matches the exact class only, so an interface gives null;
        // GetFirstAssignableService accepts any assignable service.
        Assert.Null(manager.GetService<IScannerService>());
        Assert.IsType<ScannerService>(manager.GetFirstAssignableService<IScannerService>());
        Assert.IsAssignableFrom<ILightingService>(manager.GetFirstAssignableService<ILightingService>());
        Assert.Equal(18, manager.Services.Count());
        Assert.Equal(manager.Services, manager.GetServiceEnumerator());
        Assert.Equal(EveryType.Length, manager.GetDeviceEnumerator().Count());
    }

    [Fact]
    public void WithFileModeOffDescriptorsNeedNoFileAndLoadingIsRefused()
    {
        // A manager that has loaded nothing refuses descriptor queries while file mode is on.
        var manager = NewManager();
        Assert.Throws<InvalidOperationException>(() => manager.GetDeviceDescriptorsOrderedById(HardwareDeviceType.Rigel));
        // With file mode off, descriptors live only in memory: the Rigel set here comes back as
        // the same instance, and loading or saving a file is refused.
        manager.DisableFileMode();
        var rigel = new RigelDescriptor(new TcpConnectionDescriptor { IPAddress = "127.0.0.1", Port = 5000 }) { Id = 1 };
        manager.SetDeviceDescriptors(HardwareDeviceType.Rigel, new[] { rigel });
        Assert.Same(rigel, manager.GetDeviceDescriptorsOrderedById(HardwareDeviceType.Rigel).Single());
        string path = TempFile("devices.json", "[]");
        Assert.Throws<InvalidOperationException>(() => manager.LoadServices(path));
        Assert.Throws<InvalidOperationException>(() => manager.SaveAndReload());
        // Back in file mode, loading a file holding an empty array still leaves one descriptor, Id
        // 1, the Rigel set in memory.
        manager.EnableFileMode();
        manager.LoadServices(path);
        Assert.Equal(1, manager.GetHardwareDescriptors().Single().Id);
    }

    [Fact]
    public void EveryRegisteredTypeCreatesItsServiceAndItsDescriptor()
    {
        // Newtonsoft parses each fragment into the serializable descriptor, whose DeviceType picks
        // the registered service; the checks tie that class, its reported device type, its IDevice
        // class and the built descriptor's class together.
        foreach (var raw in JArray.Parse($"[{string.Join(",", EveryType)}]").ToObject<HardwareSerializableDescriptor[]>()!)
        {
            var service = (DeviceServiceBase)HardwareServiceFactory.CreateRegisteredService(raw.DeviceType)!;
            Assert.IsType(HardwareServiceFactory.GetRegisteredType(raw.DeviceType), service);
            Assert.Equal(raw.DeviceType, service.DeviceType);
            Assert.True(service.GetDeviceType().IsAssignableTo(typeof(IDevice)));
            Assert.IsType(service.GetDescriptorType(), HardwareServiceFactory.CreateRegisteredDescriptor(raw));
        }
    }

    [Fact]
    public void EveryDescriptorComesBackUnchangedFromLoadAndSave()
    {
        var manager = Load(EveryType);
        // The first save must match the input JSON structurally, with the saved text as the
        // failure message; the second must be byte-identical, so repeated saves are stable.
        manager.SaveAndReload();
        string saved = File.ReadAllText(manager.Filepath!);
        Assert.True(JToken.DeepEquals(JArray.Parse($"[{string.Join(",", EveryType)}]"), JArray.Parse(saved)), saved);
        manager.SaveAndReload();
        Assert.Equal(saved, File.ReadAllText(manager.Filepath!));
    }

    [Fact]
    public void DevicesOpenInIdOrderWithNameAndNestsAndAreFoundByNestAndIndex()
    {
        // Ids are listed 2 then 1, yet DevCollection is in Id order: index 0 is the disabled Rigel
        // 1, created with name and nests but not connected; index 1 is Rigel 2 on nest 1.
        Load(Device("Rigel", 2, Tcp, nests: "[1]"), Device("Rigel", 1, Tcp, nests: "[0]", enabled: false));
        var rigel = Service<RigelService>();
        var (disabled, enabled) = (rigel.DevCollection![0], rigel.DevCollection[1]);
        Assert.Equal(("Rigel 1", false, "Rigel 2"), (disabled.Name, disabled.IsConnected, enabled.Name));
        Assert.Equal([0], disabled.NestIndexes);
        Assert.Equal(2, rigel.DevCount);
        Assert.Same(enabled, Assert.Single(rigel.GetConnectedDevices()));
        Assert.Same(enabled, rigel.GetDeviceByNest(1));
        Assert.Equal(1, rigel.GetIndexOf(enabled));
        Assert.Equal(typeof(RigelController), rigel.GetDeviceType());
        // UpdateDevices keeps devices whose Ids are in the set: Id 2 stays the same instance while
        // Id 1 is rebuilt.
        rigel.UpdateDevices([2]);
        Assert.NotSame(disabled, rigel.DevCollection[0]);
        Assert.Same(enabled, rigel.DevCollection[1]);
        // The indexer rejects index 2 with an InvalidOperationException naming the device class.
        Assert.Contains("RigelController", Assert.Throws<InvalidOperationException>(() => rigel.DevCollection[2]).Message);
    }

    [Fact]
    public async Task VenenoControllerIOSignalsEventsAndKill()
    {
        Load(EveryType);
        var veneno = Service<VenenoService>();
        var device = veneno.DevCollection![0];
        Assert.Equal(("127.0.0.1", 5000, 5001), (device.IP, device.Port, device.ServerPort));
        await CheckIO(veneno, 0, device);
        veneno.FreezeSM();
        veneno.RestoreSM();
        Assert.Same(device, veneno.GetStateMachineDevice());
        veneno.KillDevices();
        // FreezeSM, RestoreSM and KillDevices send signals 81, 82 and 83 in that order, and the
        // kill also disconnects.
        Assert.Equal([81u, 82u, 83u], device.SentSignals);
        Assert.False(device.IsConnected);
    }

    [Fact]
    public async Task VenenoProControllerConfigurationIOLightingAndKill()
    {
        Load(EveryType);
        await CheckController(Service<VenenoProService>(), 0);
    }

    [Fact]
    public async Task JupiterControllerConfigurationIOLightingAndKill()
    {
        Load(EveryType);
        await CheckController(Service<JupiterService>(), 0);
    }

    [Fact]
    public async Task StateMachineControllerOpensTheModelItsDescriptorNames()
    {
        Load(EveryType);
        var service = Service<StateMachineControllerService>();
        var venenoPro = Assert.IsType<VenenoProController>(service.DevCollection![0]);
        var jupiter = Assert.IsType<JupiterController>(service.DevCollection[1]);
        // The VenenoPro connects with the default timeout -1, the Jupiter with 20 000;
        // CheckController then runs on index 1, the Jupiter.
        Assert.Equal((-1, 20_000), (venenoPro.ConnectTimeout, jupiter.ConnectTimeout));
        await CheckController(service, 1);
    }

    [Fact]
    public void XocReportsConnectAndDisconnectThroughTheServiceAndKillSends83()
    {
        Load(EveryType);
        var xoc = Service<XocService>();
        List<EventArgs> connected = [], disconnected = [];
        xoc.OnDeviceConnected += (_, e) => connected.Add(e);
        xoc.OnDeviceDisconnected += (_, e) => disconnected.Add(e);
        var old = xoc.DevCollection![0];
        // Handlers attach after loading, so only this reopen and the kill are seen; OpenAllDevices
        // puts a new device in slot 0 and raises a connect event with its IP and port.
        xoc.OpenAllDevices();
        var device = xoc.DevCollection[0];
        Assert.Equal(("127.0.0.1", 5000, "127.0.0.1", 5001), (device.IP, device.Port, device.ServerIP, device.ServerPort));
        Assert.Contains(connected, e => e is DeviceConnectionEventArgs { IP: "127.0.0.1", Port: 5000 });
        Assert.Same(device, xoc.GetStateMachineDevice());
        // By the end, the replaced instance and its successor have each received signal 83 once,
        // and two disconnect events for port 5000 were raised.
        xoc.KillDevices();
        Assert.Equal([83u], old.SentSignals);
        Assert.Equal([83u], device.SentSignals);
        Assert.Equal(2, disconnected.Count(e => e is DeviceConnectionEventArgs { Port: 5000 }));
    }

    [Fact]
    public void ChromaSenseOpensItsSensorsReadsThemAndClassifiesTheReadings()
    {
        var chroma = LoadChromaSense(out string config);
        // SaveAndReload runs first, so the settings checked below are those that survived a save:
        // one sensor opened by USB address 16, the other by serial number.
        Manager.SaveAndReload();
        var (byAddress, bySerial) = ((Hyperion)chroma.DevCollection![0], (Hyperion)chroma.DevCollection[1]);
        Assert.Equal((16, ConnectionMode.UsbAddress, 2, 1.5), (byAddress.Address, byAddress.ConnectionMode, byAddress.Scale, byAddress.Exposure));
        Assert.Equal(("HY000123", ConnectionMode.UsbSN, 2, 2), (bySerial.SerialNumber, bySerial.ConnectionMode, bySerial.SensorCount, bySerial.NumberOfPatterns));
        ChromaValues red = new() { Index = 0, Red = 150, Green = 50, Intensity = 200 }, green = new() { Index = 1, Green = 200, Blue = 20, Intensity = 200 };
        // SeeLight feeds the first device two readings; ReadAllSensors(0) returns both, and
        // GetReading(device, sensor) returns the very object fed in.
        byAddress.SeeLight([red, green]);
        chroma.CurrentPattern = 1;
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        ChromaSenseService.ConsolePrintList(chroma.ReadAllSensors(0));
        Console.SetOut(console);
        Assert.Contains("Printing 2 results", output.ToString());
        Assert.Same(green, chroma.GetReading(0, 1));
        // Red 150, green 50, blue 0 has HSL hue 60 × (50 − 0) / (150 − 0) = 20, inside the red
        // arc; the hue check is to 3 decimal places.
        Assert.Equal(ChromaColor.Red, chroma.GetColor(chroma.GetReading(0, 0), out var hsl));
        Assert.Equal(20, hsl!.Hue, 3);
        Assert.Equal(ChromaColor.Green, chroma.GetColorLegacy(green, out _));
        chroma.ClearReadings();
        Assert.Null(chroma.GetReading(0, 0));

        List<EventArgs> errors = [];
        chroma.OnDeviceOpenError += (_, e) => errors.Add(e);
        // With the config file deleted, reopening fails for both sensors and OnDeviceOpenError
        // fires once per device.
        File.Delete(config);
        chroma.OpenAllDevices();
        Assert.Equal(2, errors.Count);
    }

    [Fact]
    public void CalibrationsAreWrittenAndReadBack()
    {
        var chroma = LoadChromaSense(out _);
        ChromaValues first = new() { Index = 0, Red = 1 }, second = new() { Index = 1, Red = 2 }, replaced = new() { Index = 1, Red = 3 };
        // ReadCalibrations' second argument is the first index returned: from 0 both come back,
        // from 1 only the entry WriteCalibration replaced at index 1.
        chroma.WriteCalibrations(1, [first, second]);
        Assert.Equal([first, second], chroma.ReadCalibrations(1, 0));
        chroma.WriteCalibration(1, 1, replaced);
        Assert.Same(replaced, chroma.ReadCalibration(1, 1));
        Assert.Equal([replaced], chroma.ReadCalibrations(1, 1));
    }

    [Fact]
    public void AquariusOpensWithItsHarrierVersionAndCountsItsBoards()
    {
        Load(EveryType);
        var aquarius = Service<AquariusService>();
        var device = aquarius.DevCollection![0];
        Assert.Equal((2, "COM3", 115200, true), (device.HarrierVersion, device.COMport, device.Baudrate, device.IsConnected));
        Assert.Equal((300, 4, 300, 2), (device.HarrierSE.ACKTimeout, device.Falcon.MaxRetries, device.Milvus.ACKTimeout, device.Milvus.MaxRetries));
        // AttachBoards(3) sets the board count that both GetNumDevices(0) and the device's
        // NumDevices report.
        device.AttachBoards(3);
        Assert.Equal(3, aquarius.GetNumDevices(0));
        Assert.Equal(3u, device.NumDevices);
    }

    [Fact]
    public void UsbBoardsOpenByAddressReportInsertionAndCloseOnKill()
    {
        var manager = Load(EveryType);
        var wizards = Service<DarkWizardService>();
        var (auriga, wizard, helios) = (Service<AurigaService>().DevCollection![0], wizards.DevCollection![0], Service<HeliosService>().DevCollection![0]);
        var (mantis, modules) = (Service<MantisService>().DevCollection![0], Service<VenenoModulesService>().DevCollection![0]);
        // The five USB boards open at addresses 16 to 20, and the modules board keeps the
        // VenenoModule board type from its descriptor.
        Assert.Equal((16u, 17, 18u, 19u, 20u), (auriga.Address, wizard.Address, helios.Address, mantis.Address, modules.Address));
        Assert.Equal(GALMEZA.Hardware.Enums.UsbBoardType.VenenoModule, modules.BoardType);
        List<string> events = [];
        wizards.OnDeviceConnected += (_, e) => events.Add($"inserted {((DeviceConnectionEventArgs)e).Address}");
        wizards.OnDeviceDisconnected += (_, e) => events.Add($"removed {((DeviceConnectionEventArgs)e).Address}");
        // SetInserted raises the board's Removed or Inserted event, which the service passes on as
        // a disconnect or connect carrying address 17.
        wizard.SetInserted(false);
        wizard.SetInserted(true);
        Assert.Equal(["removed 17", "inserted 17"], events);
        IDevice[] boards = [auriga, wizard, helios, mantis, modules];
        Assert.All(boards, b => Assert.True(b.IsConnected));
        // Stopping disconnects every board and leaves the Auriga with all relays open.
        manager.StopServices();
        Assert.All(boards, b => Assert.False(b.IsConnected));
        Assert.True(auriga.AllRelaysOpen);
    }

    [Fact]
    public void SerialDevicesOpenOnTheirPortsAndSpectrumTakesLighting()
    {
        Load(EveryType);
        var (uart, lamp) = (Service<GenericUartService>().DevCollection![0], Service<VisionLampService>().DevCollection![0]);
        var spectrumService = Service<SpectrumService>();
        var spectrum = spectrumService.DevCollection![0];
        Assert.Equal(("COM4", 9600, ";", true), (uart.COMPort, uart.Baudrate, uart.Delimiter, uart.IsConnected));
        Assert.Equal(("COM5", 19200, true), (lamp.ComPort, lamp.Baudrate, lamp.IsConnected));
        Assert.Equal(("COM6", 57600, true, true), (spectrum.ComPort, spectrum.Baudrate, spectrum.IsConnected, spectrum.GammaCorrection));
        Assert.NotNull(spectrum.ChromaConfig);
        // The Spectrum takes lighting themes through the same check as the state-machine
        // controllers.
        CheckLighting(spectrumService, 0, spectrum.LightingPresets, 1);
    }

    [Fact]
    public void TcpDevicesConnectToTheirEndpoints()
    {
        Load(EveryType);
        var (rigel, leviathan) = (Service<RigelService>().DevCollection![0], Service<LeviathanService>().DevCollection![0]);
        // The Rigel connects with a 3000 timeout; the Leviathan gets a client endpoint on 5000 and
        // a server endpoint on 5001.
        Assert.Equal(("127.0.0.1", 5000, 3000, true), (rigel.IP, rigel.Port, rigel.ConnectTimeout, rigel.IsConnected));
        Assert.Equal(("127.0.0.1", 5000, "127.0.0.1", 5001, true), (leviathan.IP, leviathan.Port, leviathan.ServerIP, leviathan.ServerPort, leviathan.IsConnected));
    }

    [Fact]
    public async Task ScannerReadsTheCodeShownAndNothingByTheTimeout()
    {
        Load(EveryType);
        var scanners = Manager.GetFirstAssignableService<IScannerService>()!;
        var scanner = Assert.Single(scanners.Scanners);
        Assert.Equal([ScannerLocation.Bottom], scanners.GetScannerLocations());
        Assert.True(scanners.SetReadingState(true));
        Assert.True(scanners.GetReadingState());
        // The read starts before the code is shown, and ShowCode completes it with that code.
        var read = scanners.PerformReadAsync(0, 5000, "READ");
        scanner.ShowCode("ABC-123");
        Assert.Equal("ABC-123", await read);
        // With nothing shown, the 50 timeout ends the read with an empty string rather than an
        // exception; turning the scanner off ends a pending read the same way.
        Assert.Equal("", await scanners.PerformReadAsync(0, 50));
        read = scanners.PerformReadAsync(0, 5000);
        scanners.TurnOffScanner(0);
        Assert.Equal("", await read);
        using var cancel = new CancellationTokenSource(50);
        // Cancellation, unlike the timeout, throws; ThrowsAnyAsync also accepts
        // TaskCanceledException, which derives from OperationCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => scanners.PerformReadAsync(0, 5000, "", cancel.Token));
        Assert.True(scanners.IsDeviceOpen(0));
        // ReinitializeDevices replaces and disconnects the old scanner, and scanner 0 reports open
        // again.
        scanners.ReinitializeDevices();
        Assert.NotSame(scanner, scanners.Scanners[0]);
        Assert.False(scanner.IsConnected);
        Assert.True(scanners.IsDeviceOpen(0));
    }
}
