/*
 * Holds hardware descriptors grouped by device type and reports which ones are unchanged since the
 * last file load. LoadDescriptors parses a JSON array file, keeps the raw array, deserializes it
 * with the shared serializer, and turns each entry of known type into a registered descriptor
 * through HardwareServiceFactory. In file mode, the accessors throw until a file has been loaded,
 * and GetDescriptorChanges returns null instead; disabling file mode removes that check. Change
 * detection serializes the current descriptors again and compares each one with the raw file entry
 * that has the same id and type.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Services.Factories;
using GALMEZA.Settings.Descriptors;
using GALMEZA.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Versioning;

namespace GALMEZA.Hardware.Services;

internal class HardwareDescriptorManager
{
    /// <summary>
    /// The whole dictionary is replaced on each load, while SetDeviceDescriptors edits its lists in
    /// place.
    /// </summary>
    public Dictionary<HardwareDeviceType, List<IEditableHardwareDescriptor>> DescriptorsDic { get; private set; }
    private readonly JsonSerializer _globalSerializer;
    /// <summary>
    /// Set only by LoadDescriptors and never reset, so switching file mode back on does not require
    /// another load.
    /// </summary>
    private bool _fileInitialized;
    private bool _inFileMode;

    /// <summary>
    /// The raw array from the last load is the baseline for change detection; while it is null an
    /// empty array is used instead.
    /// </summary>
    private JArray? _lastLoadedJDevices;

    public HardwareDescriptorManager(JsonSerializer serializer)
    {
        _inFileMode = true;
        _globalSerializer = serializer ??
            throw new ArgumentNullException(nameof(serializer));

        DescriptorsDic = [];
    }

    [SupportedOSPlatform("windows")]
    public void LoadDescriptors(string filepath)
    {
        if(!_inFileMode)
        {
            throw new InvalidOperationException("File mode is not enabled.");
        }

        // The path is validated, with ".json" as the expected extension, before the file is read.
        FilePathUtilities.ValidateFilepath(filepath, ".json");

        var fileContents = File.ReadAllText(filepath);

        // Parse throws if the root of the file is not a JSON array.
        var allDevices = JArray.Parse(fileContents);
        if(allDevices is null)
        {
            throw new InvalidOperationException("Could not get a JSON node from file with path \"" + filepath + "\".");
        }

        // Stored before deserialization, so a later exception in this method leaves the new
        // baseline next to the old descriptors and flag.
        _lastLoadedJDevices = allDevices;

        var hardwareDescriptors = allDevices.ToObject<IEnumerable<HardwareSerializableDescriptor>>(_globalSerializer);

        DescriptorsDic = GetDeviceDescriptorDic(hardwareDescriptors);

        _fileInitialized = true;
    }

    public void EnableFileMode()
    {
        _inFileMode = true;
    }

    public void DisableFileMode()
    {
        _inFileMode = false;
    }

    /// <summary>
    /// Returns null rather than throwing when no file has been loaded in file mode; outside file
    /// mode with no load, the baseline is empty, so every type gets an empty unchanged set.
    /// </summary>
    public HardwareDescriptorChanges? GetDescriptorChanges()
    {
        if(_inFileMode && !_fileInitialized)
        {
            return null;
        }

        var allDescriptors = GetAllDescriptors();

        var changes = GetDescriptorChanges(allDescriptors, _lastLoadedJDevices ?? new JArray(), _globalSerializer);

        return changes;
    }

    public IEnumerable<IEditableHardwareDescriptor> GetAllDescriptors()
    {
        if(_inFileMode && !_fileInitialized)
        {
            throw new InvalidOperationException("Hardware descriptor manager is not properly initialized.");
        }

        // SelectMany is lazy over the live lists, so changes made before enumeration are visible
        // to callers.
        var allDevices = DescriptorsDic.Values
            .SelectMany(s => s);

        return allDevices;
    }

    public IEnumerable<IEditableHardwareDescriptor> GetDeviceDescriptorsOrderedById(HardwareDeviceType deviceType)
    {
        if(_inFileMode && !_fileInitialized)
        {
            throw new InvalidOperationException("Hardware descriptor manager is not properly initialized.");
        }

        if(!DescriptorsDic.ContainsKey(deviceType))
        {
            return Enumerable.Empty<IEditableHardwareDescriptor>();
        }

        // ToList returns a snapshot sorted by Id; equal ids keep their stored order because
        // OrderBy is stable.
        var orderedDevices = DescriptorsDic[deviceType]
            .OrderBy(d => d.Id)
            .ToList();

        return orderedDevices;
    }

    public void SetDeviceDescriptors<THwDescriptor>(HardwareDeviceType type, IEnumerable<THwDescriptor> descriptors) where THwDescriptor : IEditableHardwareDescriptor
    {
        if(_inFileMode && !_fileInitialized)
        {
            throw new InvalidOperationException("Hardware descriptor manager is not properly initialized.");
        }

        if(descriptors is null)
        {
            throw new ArgumentNullException(nameof(descriptors));
        }

        // An existing list is cleared and refilled rather than replaced, so it stays the same list
        // object.
        if(DescriptorsDic.ContainsKey(type))
        {
            DescriptorsDic[type].Clear();
        }
        else
        {
            DescriptorsDic.Add(type, []);
        }

        foreach(var descriptor in descriptors)
        {
            // Ids are not checked here, so duplicates are kept.
            DescriptorsDic[type].Add(descriptor);
        }
    }

    public IEnumerable<HardwareDeviceType> GetAvailableDeviceTypes()
    {
        if(_inFileMode && !_fileInitialized)
        {
            throw new InvalidOperationException("Hardware descriptor manager is not properly initialized.");
        }

        return DescriptorsDic.Keys;
    }

    /// <summary>
    /// Gets a dictionary of the ids of devices, grouped by device type, whose
    /// current descriptor is identical to the serialized descriptor token [JToken]
    /// that has the same device type and id.
    ///
    /// Lookup of devices descriptors is done by their device type and unique id.
    /// </summary>
    /// <param name="currentData">List of descriptors that represent the current devices.</param>
    /// <returns>HardwareDescriptorChanges struct containing a Dictionary of HardwareDeviceTypes->list of ids of devices that are unchanged.</returns>
    private static HardwareDescriptorChanges GetDescriptorChanges(IEnumerable<IEditableHardwareDescriptor> currentData,
                                                                  JArray oldJsonData,
                                                                  JsonSerializer globalSerializer)
    {
        if(currentData is null)
        {
            throw new ArgumentNullException(nameof(currentData));
        }

        if(oldJsonData is null)
        {
            throw new ArgumentNullException(nameof(oldJsonData));
        }

        if(globalSerializer is null)
        {
            throw new ArgumentNullException(nameof(globalSerializer));
        }

        // Maps each device type to the ids whose descriptors are unchanged since the load.
        Dictionary<HardwareDeviceType, HashSet<int>> changes = [];


        var oldHardwareKeyDic = GetHardwareKeyDicFromReadJTokens(oldJsonData);
        var newHardwareKeyDic = GetHardwareKeyDicFromLoadedData(currentData, globalSerializer);


        // Every current type gets a key, even one with no unchanged ids; types that appear only in
        // the old file get none.
        foreach(var (key, loadedToken) in newHardwareKeyDic)
        {
            if(!changes.ContainsKey(key.Type))
            {
                changes[key.Type] = [];
            }

            // E.g. a current Auriga with id 2 whose serialized token deep-equals the file's Auriga
            // id 2 entry adds 2 to the Auriga set; any differing value or a missing old entry
            // leaves it out.
            if(oldHardwareKeyDic.TryGetValue(key, out var oldJToken) &&
                JToken.DeepEquals(loadedToken, oldJToken))
            {
                changes[key.Type].Add(key.Id);
            }
        }

        var descriptorChanges = new HardwareDescriptorChanges(changes);
        return descriptorChanges;
    }


    [SupportedOSPlatform("windows")]
    private static Dictionary<HardwareDeviceType, List<IEditableHardwareDescriptor>> GetDeviceDescriptorDic(IEnumerable<HardwareSerializableDescriptor> rawDescriptorList)
    {
        var descDic = new Dictionary<HardwareDeviceType, List<IEditableHardwareDescriptor>>();

        // A single null entry rejects the whole list before anything is registered.
        if(rawDescriptorList.Any(r => r is null))
        {
            throw new ArgumentException("At least one custom descriptor in collection is null.", nameof(rawDescriptorList));
        }

        foreach(var deviceDescriptor in rawDescriptorList)
        {
            // Entries of unknown type are logged and left out, so they have no dictionary key.
            if(deviceDescriptor.DeviceType == HardwareDeviceType.UnknownDevice)
            {
                Log.Error("Device '{Name}' has an unknown device type, it wont be registered", deviceDescriptor.Name);
                continue;
            }

            if(!descDic.ContainsKey(deviceDescriptor.DeviceType))
            {
                descDic.Add(deviceDescriptor.DeviceType, []);
            }

            // Turns the raw deserialized entry into the registered descriptor type that the device
            // services expect.
            var registeredDescriptor = HardwareServiceFactory.CreateRegisteredDescriptor(deviceDescriptor);
            descDic[deviceDescriptor.DeviceType].Add(registeredDescriptor);
        }

        return descDic;
    }

    private static Dictionary<HardwareDescriptorKey, JToken> GetHardwareKeyDicFromLoadedData(IEnumerable<IEditableHardwareDescriptor> loadedEditableDescriptors, JsonSerializer globalSerializer)
    {
        if(loadedEditableDescriptors is null)
        {
            throw new ArgumentNullException(nameof(loadedEditableDescriptors));
        }

        if(globalSerializer is null)
        {
            throw new ArgumentNullException(nameof(globalSerializer));
        }

        var descriptorsTokenDic = new Dictionary<HardwareDescriptorKey, JToken>();

        foreach(var editableDescriptor in loadedEditableDescriptors)
        {
            var key = new HardwareDescriptorKey(editableDescriptor.Id, editableDescriptor.DeviceType);
            // Wrapped in HardwareSerializableDescriptor so that the token has the same shape as
            // the file entries, which were read as that type.
            var jToken = JToken.FromObject(new HardwareSerializableDescriptor(editableDescriptor), globalSerializer);
            // Add throws ArgumentException if two current descriptors share both id and type.
            descriptorsTokenDic.Add(key, jToken);
        }

        return descriptorsTokenDic;
    }

    private static Dictionary<HardwareDescriptorKey, JToken> GetHardwareKeyDicFromReadJTokens(JArray hwTokenArray)
    {
        if(hwTokenArray is null)
        {
            throw new ArgumentNullException(nameof(hwTokenArray));
        }

        var descriptorsTokenDic = new Dictionary<HardwareDescriptorKey, JToken>();

        foreach(var rawDevice in hwTokenArray)
        {
            // Entries with no "id" property, or with a null one, are skipped and so never count as
            // unchanged.
            if(rawDevice["id"] is not { } id ||
                id.ToObject<int?>() is not int deviceId)
            {
                continue;
            }

            // The same applies to "type": without a usable device type the entry is ignored.
            if(rawDevice["type"] is not { } rawType ||
                rawType.ToObject<HardwareDeviceType?>() is not HardwareDeviceType deviceType)
            {
                continue;
            }

            // Add throws if the file holds two entries with the same id and type.
            descriptorsTokenDic.Add(new HardwareDescriptorKey(deviceId, deviceType), rawDevice);
        }

        return descriptorsTokenDic;
    }
}
