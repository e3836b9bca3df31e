// The host application's part: start the library on the devices file in the application-data
// folder, then use the services that come up.
using GALMEZA.CommonModels.Enums;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Models;
using GALMEZA.Hardware.Services;
using GALMEZA.Hardware.Services.Interfaces;
using GALMEZA.Hardware.Startup;

// Must run before DeviceServiceManager.Instance is read, since the file path, service list and
// device counts printed next depend on it.
DeviceAppStartup.Initialize();

var manager = DeviceServiceManager.Instance;
Console.WriteLine($"Devices file: {manager.Filepath}");
foreach (var service in manager.Services)
    Console.WriteLine($"{service.DeviceType}: {service.DevCount} device(s)");

// The null-forgiving operator assumes a VenenoService is configured; if GetService returns null,
// the next call throws NullReferenceException.
var v32 = manager.GetService<VenenoService>()!;
v32.SetOutputLatch(IODeviceType.Terminal, 0, 1, 0x50);
// If SetOutputBit sets bit 2 of the latch written just before, the read below shows 0x54 (0x50 |
// 0x04).
v32.SetOutputBit(IODeviceType.Terminal, 0, 1, 2, true);
Console.WriteLine($"V32 terminal output latch 1: 0x{v32.GetOutputLatch(IODeviceType.Terminal, 0, 1):X2}");

// Takes whichever service first implements ILightingService, so the preset printed below from the
// VenenoProService's first device shows Pass only when that service is the one picked.
var lighting = manager.GetFirstAssignableService<ILightingService>()!;
lighting.SetLightingTheme(0, ChromaPresetType.Pass, 0);
Console.WriteLine($"V32 Pro nest 0 theme: {manager.GetService<VenenoProService>()!.DevCollection![0].LightingPresets[0]}");

var chroma = manager.GetService<ChromaSenseService>()!;
// Stand-in only: what the sensors see.
((Hyperion)chroma.DevCollection![0]).SeeLight([
    new ChromaValues { Index = 0, Red = 250, Green = 10, Blue = 10, Intensity = 200 },
    new ChromaValues { Index = 1, Red = 10, Green = 240, Blue = 20, Intensity = 200 },
    new ChromaValues { Index = 2, Red = 20, Green = 30, Blue = 250, Intensity = 200 },
    new ChromaValues { Index = 3, Red = 0, Green = 0, Blue = 0, Intensity = 5 }]);
// Reads the sensors of the service's first device; GetColor's out value is discarded and only the
// colour is printed.
foreach (var reading in chroma.ReadAllSensors(0))
    Console.WriteLine($"ChromaSense LED {reading.Index}: {chroma.GetColor(reading, out _)}");

var scanning = manager.GetFirstAssignableService<IScannerService>()!;
// Stand-in only: a barcode is held in front of the scanner.
scanning.Scanners[0].ShowCode("PCB-000042");
// The location printed and the read both refer to the first scanner in the service's device order,
// read with a timeout of 1000.
Console.WriteLine($"Scanner at {scanning.GetScannerLocations().First()} read: {await scanning.PerformReadAsync(0, 1000)}");

manager.StopServices();
// Counts the devices that still report IsConnected after the services are stopped.
Console.WriteLine($"Connected devices after stop: {manager.GetDeviceEnumerator().Count(d => d.IsConnected)}");
