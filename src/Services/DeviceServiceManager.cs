/*
 * Keeps a single process-wide manager that reads hardware descriptors from a JSON file, creates
 * one device service per device type found there, and starts, stops or reconfigures those
 * services. On load, every service is restarted and any new device type gets a newly created
 * service. On save, the edited descriptors are written back to the file, the change set is taken,
 * and the descriptors are reloaded. Existing services are then given only the unmodified device
 * ids, while services whose type has disappeared are killed and removed. LoadServices must run
 * before Reload, SaveAndReload or ReloadDescriptors, because those throw until IsInitialized is
 * true.
 */
using GALMEZA.CommonModels;
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using Newtonsoft.Json;
using Serilog;
using System.Runtime.Versioning;

namespace GALMEZA.Hardware.Services
{
    public class DeviceServiceManager : BindableBase, Interfaces.IDeviceServiceManager, Settings.Interfaces.IRegistrableSettingManager
    {
        private const string _fileExpFormat = ".json";

        #region Fields
        /// <summary>
        /// Lock used only for the second, locked null check when the singleton is first created.
        /// </summary>
        private readonly static object _lock = new();
        private static DeviceServiceManager? _instance = null;
        #endregion

        #region Constants 
        private const int _styleIndentationLevel = 4;
        private const Formatting _styleFormatting = Formatting.Indented;
        #endregion

        #region Static members
        /// <summary>
        /// Shared by the descriptor manager and SaveDevicesToFile, so reading and writing use the
        /// same camelCase, enum-as-string, null-omitting format.
        /// </summary>
        private static JsonSerializer _globalSerializer;
        private static ICollection<JsonConverter> _converters;
        #endregion

        /// <summary>
        /// Keyed by each service's concrete runtime type, which is what GetService&lt;T&gt; looks
        /// up, so T must be that exact class.
        /// </summary>
        private readonly Dictionary<Type, Interfaces.IDeviceService> _servicesDic;
        private readonly HardwareDescriptorManager _deviceDescriptorsManager;

        public string? Filepath { get; private set; }
        public bool IsInitialized { get; private set; }
        public IEnumerable<Interfaces.IDeviceService> Services => _servicesDic?.Values.AsEnumerable() ?? Enumerable.Empty<Interfaces.IDeviceService>();

        /// <summary>
        /// Double-checked locking: the unlocked check skips the lock once created, and the locked
        /// check stops two threads that both saw null from each building an instance.
        /// </summary>
        public static DeviceServiceManager Instance
        {
            get 
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new DeviceServiceManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private DeviceServiceManager()
        {
            _servicesDic = new();

            // Must run before the descriptor manager is built, since that constructor receives
            // _globalSerializer.
            InitializeFormattingData();

            _deviceDescriptorsManager = new(_globalSerializer);
            IsInitialized = false;

            // The instance registers itself with the settings manager as soon as it is built,
            // before any file path is known.
            Settings.Manager.SettingsManager.Instance.Register(this);
        }

        private static void InitializeFormattingData()
        {
            // StringEnumConverter writes enum names unchanged (DefaultNamingStrategy), and
            // allowIntegerValues lets numeric enum values still be read.
            _converters = new List<JsonConverter>()
            {
                new Newtonsoft.Json.Converters.StringEnumConverter(
                    new Newtonsoft.Json.Serialization.DefaultNamingStrategy(),
                    allowIntegerValues: true
                )
            };

            _globalSerializer = new()
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
            };

            foreach (JsonConverter converter in _converters)
                _globalSerializer.Converters.Add(converter);
        }

        #region IRegistrableSettingManager implementation
        public void EnableFileMode() => _deviceDescriptorsManager.EnableFileMode();

        public void DisableFileMode() => _deviceDescriptorsManager.DisableFileMode();

        /// <summary>
        /// Flattens the per-type descriptor lists into one new list; adding to or removing from it
        /// does not change the manager's dictionary.
        /// </summary>
        public List<CommonModels.Interfaces.IEditableHardwareDescriptor> GetHardwareDescriptors()
        { 
            List<CommonModels.Interfaces.IEditableHardwareDescriptor> descriptors = [];
            foreach (List<CommonModels.Interfaces.IEditableHardwareDescriptor> descriptorsList in _deviceDescriptorsManager.DescriptorsDic.Values)
                descriptors.AddRange(descriptorsList);
            return descriptors;
        }

        /// <summary>
        /// Reload the devices descriptors from the file. 
        /// The settings file is not saved and any changes made will be lost.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public void Reload() => ReloadDescriptors();

        /// <summary>
        /// Save the devices descriptors to the file and restart the services.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public void SaveAndReload()
        {
            // The file is written first, so the reload inside RestartServices reads the just-saved
            // descriptors back.
            SaveSettings();
            RestartServices(false);
        }
        #endregion

        /// <summary>
        /// Load the services from the file and initialize the manager.
        /// </summary>
        /// <param name="path"></param>
        [SupportedOSPlatform("windows")]
        public void LoadServices(string path)
        {
            Utilities.FilePathUtilities.ValidateFilepath(path, _fileExpFormat);
            // Filepath and IsInitialized are set before RestartServices, which throws unless
            // IsInitialized is true.
            Filepath = path;

            IsInitialized = true;

            // true makes every existing service restart fully instead of receiving a change set.
            RestartServices(true);
        }

        /// <summary>
        /// Reload the devices descriptors from the file.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        [SupportedOSPlatform("windows")]
        public void ReloadDescriptors()
        {
            if (!IsInitialized)
                throw new InvalidOperationException("File path is not initialized.");

            _deviceDescriptorsManager.LoadDescriptors(Filepath!);
        }

        private void SaveSettings()
        {
            if (!IsInitialized)
                throw new InvalidOperationException("File path is not initialized.");

            var devices = _deviceDescriptorsManager.GetAllDescriptors();

            //Update the serializable data of all devices
            foreach (var dev in devices)
            {
                // Serializable data is refreshed on each descriptor before SaveDevicesToFile
                // builds HardwareSerializableDescriptor wrappers from them.
                dev.UpdateSerializableData();
            }

            SaveDevicesToFile(Filepath!, devices);
        }

        public IEnumerable<Interfaces.IDeviceService> GetServiceEnumerator() => _servicesDic.Values.AsEnumerable();

        public IEnumerable<CommonModels.Interfaces.IDevice> GetDeviceEnumerator() =>
            GetServiceEnumerator().SelectMany(ds => ds.GetDeviceList());

        /// <summary>
        /// Exact type match only; a base class or interface as T returns null even if a registered
        /// service implements it.
        /// </summary>
        public T? GetService<T>() where T : class =>
            _servicesDic.ContainsKey(typeof(T)) ? _servicesDic[typeof(T)] as T : null;

        /// <summary>
        /// If several services match T, the one returned depends on the dictionary's enumeration
        /// order.
        /// </summary>
        public T? GetFirstAssignableService<T>() where T : class // Not recommended for obtaining more than 1 type
        {
            if (_servicesDic == null || _servicesDic.Count == 0) 
                return null;

            foreach (var service in _servicesDic.Values)
                if (service is T castedService)
                    return castedService;

            return null;
        }

        public void StartServices()
        {
            // Each service is opened in its own try block, so one failure is logged and the
            // remaining services still start.
            foreach (var deviceService in _servicesDic.Values)
            {
                try
                {
                    deviceService.OpenAllDevices();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error found while starting service");
                }
            }
        }

        public void StopServices()
        {
            foreach (var deviceService in _servicesDic.Values)
            {
                try
                {
                    // Times each KillDevices call so slow shutdowns show in the verbose log;
                    // errors are caught per service as in StartServices.
                    var watch = System.Diagnostics.Stopwatch.StartNew();

                    deviceService.KillDevices();

                    watch.Stop();
                    Log.Verbose("Killed service: {Service} in {Time} ms", deviceService.DeviceType, watch.Elapsed.TotalMilliseconds);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error found while stopping service");
                }                                   
            }
        }

        [SupportedOSPlatform("windows")]
        private void RestartServices(bool isInitialization)
        {
            if (!IsInitialized)
                throw new InvalidOperationException("File path is not initialized.");

            if (isInitialization)
            {
                ReloadDescriptors();
                RestartAllServices(null);
            }
            else
            {
                // Changes are taken before ReloadDescriptors, so they describe the in-memory
                // descriptors from before the file is read again.
                var changes = _deviceDescriptorsManager.GetDescriptorChanges();
                ReloadDescriptors();
                RestartAllServices(changes);
            }
        }

        [SupportedOSPlatform("windows")]
        private void RestartAllServices(HardwareDescriptorChanges? changes = null)
        {
            // Indexed by DeviceType so descriptor types can be matched to running services;
            // ToDictionary throws if two services report the same DeviceType.
            Dictionary<HardwareDeviceType, Interfaces.IDeviceService> CurrentHwServicesDic = _servicesDic.ToDictionary(k => k.Value.DeviceType, k => k.Value);
            HashSet<Interfaces.IDeviceService> DeletedServices = new(_servicesDic.Values.ToHashSet());
            HashSet<Interfaces.IDeviceService> ExistingServices = [];
            List<HardwareDeviceType> NewDevTypes = [];

            // Example: running services for types A and B, descriptors for B and C. The result is
            // Deleted {A}, Existing {B}, NewDevTypes [C].
            foreach (var hwDescriptorType in _deviceDescriptorsManager.GetAvailableDeviceTypes())
            {
                if (!CurrentHwServicesDic.TryGetValue(hwDescriptorType, out var service))
                    NewDevTypes.Add(hwDescriptorType);
                else
                {
                    DeletedServices.Remove(service); // Set subtraction
                    ExistingServices.Add(service);
                }
            }

            Log.Verbose("Service Manager Deleted Services: {Deleted}", DeletedServices);
            Log.Verbose("Service Manager Exising Services: {Existing}", ExistingServices);
            Log.Verbose("Service Manager NewDevTypes     : {Types}", NewDevTypes);

            foreach (Interfaces.IDeviceService service in DeletedServices)
            {
                Type serviceType = service.GetType();
                service.KillDevices();
                // Removal uses GetType(), the same key AddService stored, so a failure here means
                // the dictionary no longer holds that service under its type.
                if (!_servicesDic.Remove(serviceType))
                    throw new InvalidOperationException("Could not remove service of type " + serviceType.Name + ".");
            }

            foreach (Interfaces.IDeviceService service in ExistingServices)
            {
                // A null change set comes from initialization: each remaining service is fully
                // killed and reopened.
                if (changes is null)
                {
                    service.KillDevices();
                    service.OpenAllDevices();
                }
                else
                {
                    // If the service exists, update it to the current descriptors setup
                    if (!changes.UnmodifiedDescriptors.TryGetValue(service.DeviceType, out var unmodifiedIds))
                        throw new InvalidOperationException($"Could not find preservable devices ids for service '{service.DeviceType}'.");

                    // The service receives the ids of its descriptors that did not change, for use
                    // in its own device update.
                    service.UpdateDevices(unmodifiedIds);
                }
            }

            foreach (HardwareDeviceType type in NewDevTypes)
            {
                // AddService returns null when creation fails, so unsupported or failing types are
                // skipped without aborting the rest.
                Interfaces.IDeviceService? newService = AddService(type);
                newService?.OpenAllDevices();
            }
        }

        private static void SaveDevicesToFile(string filepath, IEnumerable<CommonModels.Interfaces.IEditableHardwareDescriptor> devices)
        {
            // Select is lazy, so the wrappers are built while the serializer enumerates them
            // inside the writer.
            var devicesSerialization = devices.Select(dev => new Settings.Descriptors.HardwareSerializableDescriptor(dev));

            // File.CreateText overwrites any existing file, so the saved list fully replaces the
            // previous contents.
            using (StreamWriter file = File.CreateText(filepath))
            using (JsonTextWriter writer = new(file))
            {
                writer.Formatting = _styleFormatting;
                writer.Indentation = _styleIndentationLevel;

                _globalSerializer.Serialize(writer, devicesSerialization);
            }
        }

        public IEnumerable<CommonModels.Interfaces.IEditableHardwareDescriptor> GetDeviceDescriptorsOrderedById(HardwareDeviceType deviceType) => 
            _deviceDescriptorsManager.GetDeviceDescriptorsOrderedById(deviceType);
        
        public void SetDeviceDescriptors<THwDescriptor>(HardwareDeviceType type, IEnumerable<THwDescriptor> descriptors) where THwDescriptor : CommonModels.Interfaces.IEditableHardwareDescriptor =>
            _deviceDescriptorsManager.SetDeviceDescriptors(type, descriptors);
        
        #region Private methods
        [SupportedOSPlatform("windows")]
        private Interfaces.IDeviceService? AddService(HardwareDeviceType deviceType)
        {
            try
            {
                // The factory decides which service class serves the type; the result is stored
                // under its concrete type so GetService<T> can find it.
                Interfaces.IDeviceService deviceService = Factories.HardwareServiceFactory.CreateRegisteredService(deviceType);
                _servicesDic.Add(deviceService.GetType(), deviceService);
                return deviceService;
            }
            catch (NotSupportedException)
            {
                Log.Warning("Skipping service {DeviceType} since is not supported", deviceType);
            }
            catch (InvalidCastException iException)
            {
                Log.Error(iException, "Cannot process connection info.");
            }
            catch (Exception e)
            {
                Log.Error(e, "An error occurred adding service.");
            }

            return null;
        }
        #endregion
    }

    /// <summary>
    /// As a record, two keys with the same Id and Type compare equal.
    /// </summary>
    internal record HardwareDescriptorKey(int Id, HardwareDeviceType Type);

    /// <summary>
    /// Maps each device type to the ids of its descriptors that stayed unmodified;
    /// RestartAllServices requires an entry for every service that survives a reload.
    /// </summary>
    internal record HardwareDescriptorChanges(Dictionary<HardwareDeviceType, HashSet<int>> UnmodifiedDescriptors);
}
