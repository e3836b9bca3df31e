/*
 * Generic base that turns a device type's descriptors into a live collection of devices.
 * OpenAllDevices and UpdateDevices both go through OpenAllDevicesBase, which first kills the
 * current devices except those to keep, then walks the descriptors in Id order. It reuses a kept
 * device or calls the subclass OpenDevice, and records each device's descriptor Id in
 * DescriptorIndexDic. Virtual hooks run around the kill and open phases. UpdateDevices maps
 * descriptor ids back to live devices through that dictionary, so it must stay in step with
 * DevCollection.
 */
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Services.Interfaces;
using Serilog;

namespace GALMEZA.Hardware.Services;

public abstract class DeviceService<TDevice, TDescriptor> : DeviceServiceBase, IDeviceService<TDevice>
    where TDevice : class, IDevice
    where TDescriptor : class, IEditableHardwareDescriptor
{
    /// <summary>
    /// Assigned through SetProperty, so observers are notified when the whole collection is
    /// replaced.
    /// </summary>
    protected ObservableDeviceCollection<TDevice>? _devCollection;

    protected abstract TDevice? OpenDevice(TDescriptor device);

    protected abstract void KillDevice(TDevice device);

    /// <summary>
    /// Filled in OpenAllDevicesBase and cleared together with DevCollection; UpdateDevices throws
    /// if any live device is missing here.
    /// </summary>
    public Dictionary<TDevice, int> DescriptorIndexDic { get; set; }

    public override int DevCount => DevCollection?.Count ?? 0;

    /// <summary>
    /// E.g. three devices give 2, while one device and an empty collection both give 0.
    /// </summary>
    public int LastIndex => DevCollection is null || DevCollection.Count == 0 ? 0 : DevCollection.Count - 1;

    public ObservableDeviceCollection<TDevice>? DevCollection
    {
        get => _devCollection;
        set => SetProperty(ref _devCollection, value);
    }

    public DeviceService()
    {
        // Both start empty, so DevCollection is non-null after construction.
        this.DevCollection = [];
        this.DescriptorIndexDic = [];
    }

    public override void OpenAllDevices()
    {
        OpenAllDevicesBase();
    }

    public virtual void OnOpeningAllDevices()
    {

    }

    public virtual void OnAllDevicesOpened()
    {

    }

    public virtual void OnAddingDevice(TDescriptor desc)
    {
    }

    public virtual void OnDeviceAdded(TDevice device)
    {
    }

    public override void KillDevices()
    {
        KillDevicesBase();
    }

    public virtual void OnKillingAllDevices()
    {

    }

    public virtual void OnAllDevicesKilled()
    {

    }

    /// <summary>
    /// Devices in the set are skipped but still removed from the collection and dictionary, and
    /// OpenAllDevicesBase adds them back.
    /// </summary>
    private void KillDevicesBase(HashSet<TDevice>? alreadyLoadedDevices = null)
    {
        OnKillingAllDevices();

        var devList = GetDeviceList();

        Log.Verbose("Service device list: {@List}", devList);

        int nKilled = 0;
        foreach(TDevice device in GetDeviceList())
        {
            if(alreadyLoadedDevices != null && alreadyLoadedDevices.Contains(device))
            {
                Log.Verbose("Skip kill device: {Name}", device.Name);
                continue;
            }

            nKilled++;

            Log.Verbose("Killing device: {Name}", device.Name);

            this.KillDevice(device);
        }

        // Read before Clear, so the all-killed hook runs only when nothing was skipped: 3 devices
        // with 1 kept gives 2 ≠ 3, so the hook is skipped.
        int devCount = this.DevCount;

        DevCollection!.Clear();
        DescriptorIndexDic.Clear();

        if(nKilled == devCount)
        {
            OnAllDevicesKilled();
        }
    }

    /// <summary>
    /// Each requested descriptor id must match exactly one live device; otherwise it throws before
    /// anything is killed or opened.
    /// </summary>
    public override void UpdateDevices(ICollection<int> devicesToPreserveIdSet)
    {
        if(devicesToPreserveIdSet is null)
        {
            throw new ArgumentNullException(nameof(devicesToPreserveIdSet));
        }

        var devicesToPreserveDic = new Dictionary<int, TDevice>();
        // An empty set leaves the dictionary empty but non-null, so every device is killed and
        // reopened as in OpenAllDevices.
        if(devicesToPreserveIdSet.Any())
        {
            foreach(var device in DevCollection!)
            {
                // Every live device needs an entry, even one that will not be kept.
                if(!DescriptorIndexDic.TryGetValue(device, out var id))
                {
                    throw new InvalidOperationException($"Could not find descriptor index for device '{device.Name}' of type '{device.DeviceType}'.");
                }

                if(devicesToPreserveIdSet.Contains(id))
                {
                    devicesToPreserveDic.Add(id, device);
                }
            }

            // E.g. ids {1, 4} requested with only id 1 live gives 1 ≠ 2 and throws.
            if(devicesToPreserveDic.Count != devicesToPreserveIdSet.Count)
            {
                throw new InvalidOperationException($"Could not retrieve all the desired devices of type '{DeviceType}' to preserve during service devices update. Expected: {devicesToPreserveIdSet.Count}. Actual:  {devicesToPreserveDic.Count}");
            }
        }

        OpenAllDevicesBase(devicesToPreserveDic);
    }

    private void OpenAllDevicesBase(Dictionary<int, TDevice>? devicesToPreserveDic = null)
    {
        // Null means keep nothing; the set gives KillDevicesBase fast lookups for the devices to
        // skip.
        var devicesToPreserveSet = devicesToPreserveDic is not null
            ? devicesToPreserveDic.Values.ToHashSet()
            : null;

        KillDevicesBase(devicesToPreserveSet);

        OnOpeningAllDevices();

        var descriptors = GetDeviceDescriptorsOrderedById();

        foreach(var descriptor in descriptors)
        {
            OnAddingDevice(descriptor);
            TDevice? device = GetOrLoadDevice(descriptor, devicesToPreserveDic);
            // Throwing here stops the loop: devices already added stay, and OnAllDevicesOpened is
            // not called.
            if(device is null)
            {
                Log.Error("unable to load device with descriptor: {@Descriptor}", descriptor);
                throw new InvalidOperationException($"unable to load device with descriptor: {descriptor}");
            }

            DevCollection!.Add(device);

            // Add throws if the same device is already a key.
            DescriptorIndexDic.Add(device, descriptor.Id);

            OnDeviceAdded(device);
        }

        OnAllDevicesOpened();

        Log.Debug("{Device} total devices count: {DevCount}", typeof(TDevice).Name, DevCount);
    }

    private TDevice? GetOrLoadDevice(TDescriptor devDesc, Dictionary<int, TDevice>? alreadyLoadedDevices = null)
    {
        // A kept device is returned as is, so its Name and NestIndexes are not refreshed from the
        // current descriptor.
        if(alreadyLoadedDevices is not null &&
            alreadyLoadedDevices.TryGetValue(devDesc.Id, out var device))
        {
            Log.Debug(
                "Device of type '{DeviceType}', name '{Name}', id {Id} is preserved. No kill/open actions needed.",
                devDesc.DeviceType, devDesc.Name, devDesc.Id);

            return device;
        }

        var dev = OpenDevice(devDesc);
        if(dev is null)
        {
            return null;
        }

        // A null name or nest list becomes empty, so later nest lookups need not check for null.
        dev.Name = devDesc.Name ?? string.Empty;
        dev.NestIndexes = devDesc.NestIndexes ?? [];

        return dev;
    }

    public override IEnumerable<IDevice> GetDeviceList()
    {
        var devList = DevCollection as IEnumerable<IDevice>;
        return devList ?? Enumerable.Empty<IDevice>();
    }

    public IEnumerable<TDevice> GetConnectedDevices()
    {
        // Where is lazy, so each enumeration checks IsConnected as it is at that moment.
        var devList = DevCollection?.Where(dev => dev.IsConnected);

        devList ??= Enumerable.Empty<TDevice>();

        return devList;
    }

    /// <summary>
    /// If no device lists nest indexes, the nest is a plain position in the collection; otherwise
    /// exactly one device must list it. Error messages show nest + 1, e.g. nest 2 is reported as
    /// '3'.
    /// </summary>
    public TDevice? GetDeviceByNest(int nest)
    {
        // This query is lazy and is evaluated again by Any, Where and Count.
        var dispatchers = DevCollection!.Where(s => s.NestIndexes is not null && s.NestIndexes.Any());
        if(!dispatchers.Any())
        {
            return DevCollection[nest];
        }

        var devicesInNest = dispatchers.Where(s => s.NestIndexes!.Contains(nest));
        var count = devicesInNest.Count();
        if(count == 0)
        {
            throw new InvalidOperationException($"There is no device of type '{typeof(TDevice).Name}' associated with the nest '{nest + 1}'.");
        }

        if(count > 1)
        {
            throw new InvalidOperationException($"Two or more devices of type '{typeof(TDevice).Name}' are associated with the nest '{nest + 1}'.");
        }

        return devicesInNest.First();
    }

    public int GetIndexOf(TDevice device)
    {
        return DevCollection!.IndexOf(device);
    }

    public IEnumerable<TDescriptor> GetDeviceDescriptorsOrderedById()
    {
        // Calls the IDeviceService member and casts each element; Cast throws InvalidCastException
        // during enumeration if an element is not TDescriptor.
        return ((IDeviceService)this).GetDeviceDescriptorsOrderedById().Cast<TDescriptor>();
    }

    public void SetDeviceDescriptors(IEnumerable<TDescriptor> devicesDescriptors)
    {
        ((IDeviceService)this).SetDeviceDescriptors(devicesDescriptors.Cast<IEditableHardwareDescriptor>());
    }

    public override Type GetDeviceType() => typeof(TDevice);

    public override Type GetDescriptorType() => typeof(TDescriptor);
}
