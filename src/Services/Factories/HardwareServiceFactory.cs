/*
 * Keeps two static lookup tables keyed by HardwareDeviceType: one gives the service class, and the
 * other gives the descriptor class that service works with. The static constructor fills both
 * through Register before any member is used. Register creates a throwaway service instance only
 * to ask it for its descriptor type, checks that type, and then records both tables together.
 * CreateRegisteredService and CreateRegisteredDescriptor later build instances by reflection from
 * these tables, so only types that passed registration can be created.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Extensions;
using GALMEZA.Hardware.Services.Interfaces;
using GALMEZA.Hardware.Services.Services;
using Serilog;
using System.Runtime.Versioning;

namespace GALMEZA.Hardware.Services.Factories;

/// <summary>
/// Provide a singleton to register all known services per device type.
/// </summary>
[SupportedOSPlatform("windows")]
public static class HardwareServiceFactory
{
    /// <summary>
    /// Maps a device type to its service class and is read by GetRegisteredType and
    /// CreateRegisteredService.
    /// </summary>
    private static readonly Dictionary<HardwareDeviceType, Type> _hardwareServiceDic;
    /// <summary>
    /// Maps a device type to its descriptor class and is read by CreateRegisteredDescriptor.
    /// </summary>
    private static readonly Dictionary<HardwareDeviceType, Type> _hardwareDescriptorDic;

    static HardwareServiceFactory()
    {
        _hardwareServiceDic = [];
        _hardwareDescriptorDic = [];
        // Both tables must exist before this call, because each Register call writes into them.
        RegisterBaseServices();
    }

    [SupportedOSPlatform("windows")]
    private static void RegisterBaseServices()
    {
        // Each call instantiates a service, and an exception escaping the static constructor makes
        // the whole factory type unusable for the rest of the process.
        Register<VenenoService>(HardwareDeviceType.Veneno);
        Register<AquariusService>(HardwareDeviceType.Aquarius);
        Register<LeviathanService>(HardwareDeviceType.Leviathan);
        Register<ScannerService>(HardwareDeviceType.Scanner);
        Register<GenericUartService>(HardwareDeviceType.GenericUart);
        Register<VenenoProService>(HardwareDeviceType.VenenoPro);
        Register<JupiterService>(HardwareDeviceType.Jupiter);
        Register<RigelService>(HardwareDeviceType.Rigel);
        Register<SpectrumService>(HardwareDeviceType.Spectrum);
        Register<DarkWizardService>(HardwareDeviceType.DarkWizard);
        Register<VenenoModulesService>(HardwareDeviceType.VenenoModules);
        Register<ChromaSenseService>(HardwareDeviceType.ChromaSense);
        Register<HeliosService>(HardwareDeviceType.Helios);
        Register<AurigaService>(HardwareDeviceType.Auriga);
        Register<MantisService>(HardwareDeviceType.Mantis);
        Register<XocService>(HardwareDeviceType.XOC);
        Register<VisionLampService>(HardwareDeviceType.VisionLamp);
        Register<StateMachineControllerService>(HardwareDeviceType.StateMachineController);
    }

    /// <summary>
    /// Gets registered type
    /// </summary>
    /// <param name="deviceType">Type of device</param>
    /// <returns>Registered implementation of IDeviceService</returns>
    public static Type GetRegisteredType(HardwareDeviceType deviceType)
    {
        // Unregistered device types throw NotSupportedException rather than returning null.
        if (!_hardwareServiceDic.ContainsKey(deviceType))
        {
            throw new NotSupportedException($"Unknown service type ({deviceType})");
        }
        return _hardwareServiceDic[deviceType];
    }

    /// <summary>
    /// Register a service implementation to use with the Hardware Service Factory for the indicated device type.
    /// </summary>
    public static void Register<TDeviceService>(HardwareDeviceType deviceType) where TDeviceService : DeviceServiceBase, IDeviceService, new()
    {
        Type descriptorType;
        try
        {
            // The new() constraint allows this parameterless construction, and the instance is
            // dropped once its descriptor type is known.
            descriptorType = new TDeviceService().GetDescriptorType();
            ValidateDescriptorType(descriptorType);
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not get descriptor type from device type '{Type}'.", typeof(TDeviceService).Name);
            // Any error from construction, GetDescriptorType or validation is logged and turned
            // into an InvalidOperationException.
            throw new InvalidOperationException("Could not get descriptor type from device type '" + typeof(TDeviceService).Name);
        }

        // This is reached only after validation succeeded, so neither table is touched when
        // registration fails, and the descriptor entry is written before the service entry.
        _hardwareDescriptorDic.AddOrReplace(deviceType, descriptorType);
        _hardwareServiceDic.AddOrReplace(deviceType, typeof(TDeviceService));
    }

    private static void ValidateDescriptorType(Type descriptorType)
    {
        if (descriptorType is null)
        {
            throw new ArgumentNullException(nameof(descriptorType));
        }

        // This check means a descriptor built later for a registered type satisfies the as-cast in
        // CreateRegisteredDescriptor.
        if (!descriptorType.IsAssignableTo(typeof(IEditableHardwareDescriptor)))
        {
            throw new InvalidOperationException($"Descriptor type {descriptorType.Name} does not implement needed interface of type {nameof(IEditableHardwareDescriptor)}.");
        }

        // CreateRegisteredDescriptor invokes the constructor taking an
        // IHardwareSerializableDescriptor, so its presence is verified here at registration
        // instead of at creation time.
        if (descriptorType.GetConstructor([typeof(IHardwareSerializableDescriptor)]) is null)
        {
            throw new InvalidOperationException($"Descriptor type {descriptorType.Name} does not have needed constructor with an {nameof(IHardwareSerializableDescriptor)} type as a parameter.");
        }
    }

    /// <summary>
    /// Create a new service of the indicated type
    /// </summary>
    /// <param name="deviceType">Type of device to create a service of</param>
    /// <returns>Device Service instance</returns>
    public static IDeviceService? CreateRegisteredService(HardwareDeviceType deviceType)
    {
        if (!_hardwareServiceDic.ContainsKey(deviceType))
        {
            throw new NotSupportedException($"Unknown device type ({deviceType})");
        }

        // Empty type and argument lists are passed, matching the parameterless construction that
        // Register relies on, and a result that is not an IDeviceService comes back as null.
        object? objService = _hardwareServiceDic[deviceType].GetObject([], []);
        return objService as IDeviceService;
    }

    public static IEditableHardwareDescriptor? CreateRegisteredDescriptor(IHardwareSerializableDescriptor rawDevDesc)
    {
        if (rawDevDesc is null)
        {
            throw new ArgumentNullException(nameof(rawDevDesc));
        }
        if (!_hardwareDescriptorDic.ContainsKey(rawDevDesc.DeviceType))
        {
            throw new NotSupportedException($"Could not get editable HW descriptor. Unknown device type ({rawDevDesc.DeviceType}).");
        }

        // The raw descriptor's DeviceType picks the class, and the raw descriptor itself is passed
        // to the constructor checked in ValidateDescriptorType; the as-cast gives null if the
        // result is not editable.
        return _hardwareDescriptorDic[rawDevDesc.DeviceType].GetObject([typeof(IHardwareSerializableDescriptor)], [rawDevDesc]) as IEditableHardwareDescriptor;
    }
}
