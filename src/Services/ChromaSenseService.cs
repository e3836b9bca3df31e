/*
 * Manages a set of Hyperion color sensors through the DeviceService base, keeps each sensor's
 * readings per light pattern, and sorts readings into named colors. OnOpeningAllDevices resets the
 * shared lists, and each OnAddingDevice appends one reading slot. OpenDevice then connects an
 * enabled sensor and loads its JSON config, which sets the sensor and pattern counts and adds one
 * empty list per pattern to that slot. The first config loaded after a reset also sets the
 * intensity boundaries and the hue table that every sensor's color lookup uses. ReadAllSensors
 * stores a fresh read under CurrentPattern, GetReading finds a stored read by LED index, and
 * GetColor or GetColorLegacy turn a reading into HSL and a ChromaColor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using GALMEZA.Extensions;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Enums;
using GALMEZA.Hardware.Interfaces;
using GALMEZA.Hardware.Models;
using GALMEZA.Mathematics;
using Serilog;

namespace GALMEZA.Hardware.Services
{
    /// <summary>
    /// Public methods index both DevCollection and ChromaReadingsLists with the same devIdx. They
    /// therefore assume that the device at position i was opened from the descriptor with Id i + 1.
    /// </summary>
    [SupportedOSPlatform ( "Windows" )]
    public class ChromaSenseService : DeviceService<IChromaSense, ChromaSenseDescriptor>
    {
        /// <summary>
        /// Set by the first InitializeChromaBoundaries call and cleared only in
        /// OnOpeningAllDevices, so within one open cycle the boundaries and hue table come from the
        /// first config read.
        /// </summary>
        private bool _chromaBoundariesInitialized;

        #region INTERFACE IMPLEMENTATIONS
        public override HardwareDeviceType DeviceType => HardwareDeviceType.ChromaSense;
        #endregion INTERFACE IMPLEMENTATIONS

        #region PROPERTIES
        /// <summary>
        /// Filled from the config's UserColors in file order. CheckLimitsFromHSL returns the first
        /// entry whose range holds the hue, so where ranges overlap the earlier entry wins.
        /// </summary>
        private List<HueLimit> HueLimits { get; set; }
        public override event EventHandler OnDeviceConnected;
        /// <summary>
        /// The empty accessors discard subscriptions, so this event and OnDeviceCloseError are
        /// never raised by this service.
        /// </summary>
        public override event EventHandler OnDeviceDisconnected { add { } remove { } }
        public override event EventHandler OnDeviceOpenError;
        public override event EventHandler OnDeviceCloseError { add { } remove { } }

        /// <summary>
        /// Pattern slot used by ReadAllSensors and GetReading. The setter does no check; both
        /// methods throw unless the value is below the device's NumberOfPatterns.
        /// </summary>
        public int CurrentPattern { get; set; }
        /// <summary>
        /// One entry per added descriptor, and each entry's Readings holds one list per pattern. A
        /// value is found by device index, then pattern, then LED Index.
        /// </summary>
        private List<ChromaReadings> ChromaReadingsLists { get; set; }
        /// <summary>
        /// A reading whose Intensity is at or below this value is classed as Off before any hue is
        /// computed.
        /// </summary>
        public double OffLimit { get; private set; }
        /// <summary>
        /// Luminance at or above this value is classed as White, ahead of the hue table.
        /// </summary>
        public double WhiteBoundary { get; private set; }
        public double IntensityBoundary { get; private set; }
        public double HighIntensityBoundary { get; private set; }
        public double LowIntensityBoundary { get; private set; }
        #endregion PROPERTIES    

        #region CONSTRUCTOR
        public ChromaSenseService () { }
        #endregion CONSTRUCTOR

        #region NOTIFICATIONS
        public override void OnOpeningAllDevices ()
        {
            // These lists are created only here, so this must run before OnAddingDevice and
            // OpenDevice, which would otherwise work on null lists.
            HueLimits = [];
            ChromaReadingsLists = [];
            CurrentPattern = 0;
            // Clearing the flag lets the next config read replace the boundaries and refill the
            // hue table after a reopen.
            _chromaBoundariesInitialized = false;
        }
        public override void OnAllDevicesOpened ()
        {
        }
        /// <summary>
        /// Adds one slot per descriptor, in the order added. OpenDevice reaches a slot as Id minus
        /// one, so descriptor Ids are expected to run 1, 2, 3 in adding order.
        /// </summary>
        public override void OnAddingDevice ( ChromaSenseDescriptor desc ) => ChromaReadingsLists.Add ( new ChromaReadings () );
        // The config file is read only when a sensor opens, so an update reopens every sensor.
        public override void UpdateDevices ( ICollection<int> devicesToPreserveIdSet ) => OpenAllDevices ();
        #endregion NOTIFICATIONS

        #region PRIVATE METHODS
        /// <summary>
        /// Returns the Hyperion in every case, even after a failure. Errors are raised through
        /// OnDeviceOpenError and logged rather than thrown, so the caller may get a device that is
        /// not connected or not configured. A disabled descriptor yields a named device with no
        /// connection, no event handlers and no pattern lists in its slot.
        /// </summary>
        protected override IChromaSense OpenDevice ( ChromaSenseDescriptor devDesc )
        {
            var chromaDevice = new Hyperion ();
            try
            {
                // Only USB descriptors get past this check; anything else fails before the name is
                // set.
                if ( devDesc.ConnectionObj is not UsbConnectionDescriptor )
                {
                    throw new InvalidOperationException ( $"Connection descriptor for device \"{devDesc.Name}\" is not a valid editable Usb connection descriptor." );
                }

                chromaDevice.Name = devDesc.Name;  
                if ( devDesc.Enabled )
                {
                    // Removing before adding keeps a single handler per event even if this object
                    // is subscribed a second time.
                    chromaDevice.OnInserted -= OnInserted;
                    chromaDevice.OnInserted += OnInserted;
                    chromaDevice.OnRemoved -= OnRemoved;
                    chromaDevice.OnRemoved += OnRemoved;

                    // A UsbConnectionDescriptor of any other subtype matches neither case, so no
                    // Connect call is made and the steps below still run.
                    switch ( devDesc.ConnectionObj )
                    {
                        case UsbAddrConnectionDescriptor addr: chromaDevice.Connect ( ( int ) addr.Address ); break;
                        case UsbSNConnectionDescriptor sn:     chromaDevice.Connect ( sn.SerialNumber ); break;
                    }
                    OnDeviceConnected?.Invoke ( this, new DeviceOpenedEventArgs ( chromaDevice ) );

                    // Descriptor Ids are 1-based: Id 1 uses slot 0, while Id 0 gives -1 and fails
                    // the check below.
                    var idx = devDesc.Id - 1;
                    if ( idx < 0 || idx >= ChromaReadingsLists.Count )
                    {
                        throw new InvalidOperationException ( $"Device Id is out of range if the Chroma Readings collection. Idx: {idx}, Count: {ChromaReadingsLists.Count}" );
                    }

                    Log.Information ( "ChromaSense[{LastIndex}] connected, reading config file.", idx );
                    // Scale and exposure are applied before the config read, so they are set even
                    // if the config file then fails to load.
                    chromaDevice.Scale = devDesc.Scale;
                    chromaDevice.Exposure = devDesc.Exposure;
                    // An exception here, such as a missing file, reaches the catch below after the
                    // device is connected and OnDeviceConnected has already fired.
                    ReadConfigurationFile ( devDesc.ConfigPath, idx, chromaDevice );
                }
                return chromaDevice;
            }
            catch ( Exception ex )
            {
                OnDeviceOpenError?.Invoke ( this, new DeviceErrorEventArgs ( $"ChromaSense Open device error", ex ) );
                Log.Error ( ex, "ChromaSense Open device error. {Message}", ex.Message );
                return chromaDevice;
            }
        }
        /// <summary>
        /// Handles a sensor being plugged back in. It finds the device in DevCollection whose
        /// serial number and address both match, then reconnects using that device's connection
        /// mode. Any final failure is logged by the outer catch and does not leave this handler.
        /// </summary>
        private void OnInserted ( string serialNumber, int address )
        {
            try
            {
                Log.Information ( "Chroma Sense with SN '{SerialNumber}' and address '0x{Address}' has been inserted.", serialNumber, address.ToString ( "X2" ) );
                var hyperion = DevCollection.FirstOrDefault ( x => x.SerialNumber == serialNumber && x.Address == address );
                if ( hyperion == null )
                {
                    Log.Error ( "Could not find chroma device with SN '{Serial}' and address '0x{Addr}'", serialNumber, address.ToString ( "X2" ) );
                    return;
                }

                Log.Information ( "Opening connection to Chroma Sense with SN '{SerialNumber}' and address '0x{Address}'.", serialNumber, address.ToString ( "X2" ) );
                // Counts retries, not attempts. The post-decrement passes at 3, 2 and 1 and fails
                // at 0, giving four Connect calls and up to 1.5 s of blocking sleep before giving
                // up.
                var nRetries = 3;
                while ( true )
                {
                    try
                    {
                        switch ( hyperion.ConnectionMode )
                        {
                            case ConnectionMode.UsbAddress:
                            // Any mode other than UsbSN, UsbAddress included, reconnects by
                            // address.
                            default:                       hyperion.Connect ( address ); break;
                            case ConnectionMode.UsbSN:     hyperion.Connect ( serialNumber ); break;
                        }
                        Log.Information ( "Connected to Chroma Sense with SN '{SerialNumber}' and address '0x{Address}'.", hyperion.SerialNumber, address.ToString ( "X2" ) );
                        break;
                    }
                    catch ( Exception ex )
                    {
                        if ( nRetries-- > 0 )
                        {
                            Log.Error ( "Could not reconnect to to Hyperion with SN '{Serial}' and address '0x{Address}'. Retrying... -> {Message}",
                                        serialNumber, address.ToString ( "X2" ), ex.Message );
                            Thread.Sleep ( 500 );
                        }
                        else
                        {
                            Log.Error ( ex, "Chroma Sense reconnect error: {Message}", ex.Message );
                            // Rethrown to the outer catch, which logs it, so the event source does
                            // not receive the exception.
                            throw;
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                Log.Error ( ex, "OnChromaSenseInserted error." );
            }
        }
        private void OnRemoved ( string serialNumber, int address )
        {
            Log.Warning ( "Chroma Sense with SN '{SerialNumber}' and address '0x{Address}' has been removed.", serialNumber, address.ToString ( "X2" ) );
        }
        /// <summary>
        /// Disconnect errors are logged and not rethrown, so this method does not throw on a failed
        /// disconnect.
        /// </summary>
        protected override void KillDevice ( IChromaSense chromaDevice )
        {
            try
            {
                chromaDevice.Disconnect ();
            }
            catch ( Exception ex )
            {
                Log.Error ( ex, "Error killing chroma device with address 0x{Address}.", chromaDevice.Address.ToString ( "X2" ) );
            }
        }
        /// <summary>
        /// The hwContext argument does not affect the result.
        /// </summary>
        public override int GetNumDevices ( int hwContext ) => DevCount;
        /// <summary>
        /// Logs and throws InvalidOperationException when devIdx is not below DevCount or when the
        /// device at that position is null. Every public method that takes devIdx calls this first.
        /// </summary>
        private void ValidateDeviceIndex ( int devIdx )
        {
            if ( devIdx >= DevCount )
            {
                Serilog.Log.Error ( "Chroma Sense device count is less than index specified. Index:{DevIdx}, count: {DevCount}", devIdx, DevCount );
                throw new InvalidOperationException ( $"Chroma Sense device count is less than index specified. Index:{devIdx}, count: {DevCount}" );
            }

            if ( DevCollection [ devIdx ] == null )
            {
                Serilog.Log.Error ( "Chroma Sense device at index {DevIdx} is null.", devIdx );
                throw new InvalidOperationException ( $"Chroma Sense device at index {devIdx} is null." );
            }
        }
        /// <summary>
        /// Needs an existing file and a non-null device. Copies the LED and pattern counts from the
        /// config onto the device, and lets the first config of the cycle set the shared
        /// boundaries. It then appends one empty list per pattern to the device's slot: with
        /// NumPatterns 3, Readings gains lists 0, 1 and 2 for ReadAllSensors to fill.
        /// </summary>
        private void ReadConfigurationFile ( string path, int devIdx, Hyperion? hyperion )
        {
            if ( !File.Exists ( path ) )
            {
                throw new ArgumentException ( $"Chroma Configuration file does not exist. File: {path}.", nameof ( path ) );
            }

            if ( hyperion == null )
            {
                throw new InvalidOperationException ( $"Hyperion device is null" );
            }

            var jsonConfig = ReadJSONConfigFile ( path );
            hyperion.SensorCount     = jsonConfig.LedsConfig.NumLeds;
            hyperion.NumberOfPatterns = jsonConfig.LedsConfig.NumPatterns;

            // From the json config: extract all neccesary information
            InitializeChromaBoundaries ( jsonConfig );

            // initialize chroma readings list
            for ( int i = 0; i < hyperion.NumberOfPatterns; i++ )
                ChromaReadingsLists [ devIdx ].Readings.Add ( [] );
        }
        /// <summary>
        /// Runs for every device but takes effect once per open cycle. The boundary and UserColors
        /// values of later configs are ignored until OnOpeningAllDevices clears the flag.
        /// </summary>
        private void InitializeChromaBoundaries ( ChromaSenseJsonConfig jsonConfig )
        {
            // This method is called once per device so..
            if ( _chromaBoundariesInitialized )
            {
                Serilog.Log.Debug ( "Chorma boundaries already set" );
                return;
            }

            _chromaBoundariesInitialized = true;
            OffLimit = jsonConfig.LedsConfig.OffBoundary;
            WhiteBoundary = jsonConfig.LedsConfig.WhiteBoundary;
            IntensityBoundary = jsonConfig.LedsConfig.IntensityBoundary;
            HighIntensityBoundary = jsonConfig.LedsConfig.HighIntensityBoundary;
            LowIntensityBoundary = jsonConfig.LedsConfig.LowIntensityBoundary;


            // Get the limits from the json file 
            foreach ( var user_color_item in jsonConfig.UserColors )
            {
                HueLimits.Add ( new HueLimit ( user_color_item.HighLimit, user_color_item.LowLimit, user_color_item.Name ) );
            }
        }
        #endregion PRIVATE METHODS

        #region PUBLIC METHODS
        /// <summary>
        /// Prints the entry count, then a tab-separated table of index, red, green, blue and
        /// intensity to the console.
        /// </summary>
        public static void ConsolePrintList ( List<ChromaValues> readings )
        {
            Console.WriteLine ( $"Printing {readings.Count} results" );
            Console.WriteLine ( $"Index\tR\tG\tB\tI" );
            foreach ( var result in readings )
            {
                Console.WriteLine ( $"{result.Index}\t{result.Red}\t{result.Green}\t{result.Blue}\t{result.Intensity}" );
            }
        }
        /// <summary>
        /// Empties every pattern list of every device but keeps the lists, so pattern indexes stay
        /// valid for later reads.
        /// </summary>
        public void ClearReadings ()
        {
            foreach ( var list in ChromaReadingsLists )
                foreach ( var pattern_readings in list.Readings )
                    pattern_readings.Clear ();
        }
        /// <summary>
        /// Same as the overload above, limited to one device and run after ValidateDeviceIndex.
        /// </summary>
        public void ClearReadings ( int devIdx )
        {
            ValidateDeviceIndex ( devIdx );
            foreach ( var pattern_readings in ChromaReadingsLists [ devIdx ].Readings )
                pattern_readings.Clear ();
        }
        /// <summary>
        /// Checks that CurrentPattern is below the device's pattern count and within its slot's
        /// lists. It then stores the device's fresh sensor read as that pattern's list and returns
        /// it.
        /// </summary>
        public List<ChromaValues> ReadAllSensors ( int devIdx )
        {
            ValidateDeviceIndex ( devIdx );
            if ( CurrentPattern >= DevCollection [ devIdx ].NumberOfPatterns )
            {
                Serilog.Log.Error ( "Current pattern index is greater or equal than number of total patterns. Idx {CurrentPattern}, pattern count {NumberOfPatterns}",
                                    CurrentPattern, DevCollection [ devIdx ].NumberOfPatterns );
                throw new InvalidOperationException ( $"Current pattern index is greater or equal than number of total patterns. Idx {CurrentPattern}, pattern count {DevCollection [ devIdx ].NumberOfPatterns}" );
            }
            if ( devIdx >= ChromaReadingsLists.Count )
            {
                Serilog.Log.Error ( "Device idx is greater than Chroma Reading List Count. DevIdx: {DevIdx}, Chroma Readings Count: {ChromaCount}",
                                    devIdx, ChromaReadingsLists.Count );
                throw new InvalidOperationException ( $"Device idx is greater than Chroma Reading List Count. DevIdx: {devIdx}, Chroma Readings Count: {ChromaReadingsLists.Count}" );
            }
            if ( CurrentPattern >= ChromaReadingsLists [ devIdx ].Readings.Count )
            {
                Serilog.Log.Error ( "Current Pattern Idx is greater than Readings List Count. Pattern: {CurrentPattern}, Readings Count: {ReadingsCount}",
                                    CurrentPattern, ChromaReadingsLists [ devIdx ].Readings.Count );
                throw new InvalidOperationException ( $"Current Pattern Idx is greater than Readings List Count. Pattern: {CurrentPattern}, Readings Count: {ChromaReadingsLists [ devIdx ].Readings.Count}" );
            }
            var resultsFetched = DevCollection [ devIdx ].ReadSensors ();
            // The earlier reading for this pattern is replaced, not appended to.
            ChromaReadingsLists [ devIdx ].Readings [ CurrentPattern ] = resultsFetched;
            Serilog.Log.Debug ( "Readings performed in nest {DevIdx} with current pattern {CurrentPattern}: {Count}",
                                devIdx, CurrentPattern, resultsFetched.Count );
            return ChromaReadingsLists [ devIdx ].Readings [ CurrentPattern ];
        }
        /// <summary>
        /// Checks the device, pattern and LED index, then returns the current pattern's stored
        /// reading whose Index equals ledIdx. It returns null if no such reading is stored, as
        /// before the first ReadAllSensors for that pattern or after ClearReadings.
        /// </summary>
        public ChromaValues? GetReading ( int devIdx, uint ledIdx )
        {
            ValidateDeviceIndex ( devIdx );
            if ( CurrentPattern >= DevCollection [ devIdx ].NumberOfPatterns )
            {
                Serilog.Log.Error ( "Current pattern index is greater or equal than number of total patterns. Idx {CurrentPattern}, pattern count {NumberOfPatterns}",
                                    CurrentPattern, DevCollection [ devIdx ].NumberOfPatterns );
                throw new InvalidOperationException ( $"Current pattern index is greater or equal than number of total patterns. Idx {CurrentPattern}, pattern count {DevCollection [ devIdx ].NumberOfPatterns}" );
            }
            if ( ledIdx >= DevCollection [ devIdx ].SensorCount )
            {
                Serilog.Log.Error ( "Current led index is greater or equal than sensor count. Idx {LedIdx}, sensor count {SensorCount}",
                                    ledIdx, DevCollection [ devIdx ].SensorCount );
                throw new InvalidOperationException ( $"Current led index is greater or equal than sensor count. Idx {ledIdx}, sensor count {DevCollection [ devIdx ].SensorCount}" );
            }
            return ChromaReadingsLists [ devIdx ].Readings [ CurrentPattern ].FirstOrDefault ( x => x.Index == ledIdx );
        }
        /// <summary>
        /// sensorIdx is zero-based; the error message reports it plus one.
        /// </summary>
        public ChromaValues ReadCalibration ( int devIdx, uint sensorIdx )
        {
            ValidateDeviceIndex ( devIdx );
            if ( sensorIdx >= DevCollection [ devIdx ].SensorCount )
            {
                Serilog.Log.Error ( "Sensor index {SensorIdx} trying to retrieve is out of range of the total sensor count {SensorCount}.",
                                    sensorIdx + 1, DevCollection [ devIdx ].SensorCount );
                throw new InvalidOperationException ( $"Sensor index {sensorIdx + 1} trying to retrieve is out of range of the total sensor count {DevCollection [ devIdx ].SensorCount}." );
            }
            return DevCollection [ devIdx ].ReadCalibration ( sensorIdx );
        }
        /// <summary>
        /// Stores offset on the device and reads calibrations from sensor offset up to SensorCount
        /// - 1, so the list starts at sensor offset. With SensorCount 8 and offset 2 it holds six
        /// entries, for sensors 2 through 7. WriteCalibrations later reads this stored offset.
        /// </summary>
        public List<ChromaValues> ReadCalibrations ( int devIdx, uint offset )
        {
            ValidateDeviceIndex ( devIdx );
            DevCollection [ devIdx ].Offset = offset;
            var result = new List<ChromaValues> ();
            for ( uint i = 0; i < DevCollection [ devIdx ].SensorCount - offset; i++ )
            {
                result.Add ( DevCollection [ devIdx ].ReadCalibration ( i + offset ) );
            }
            return result;
        }
        public void WriteCalibration ( int devIdx, uint sensorIdx, ChromaValues calibration )
        {
            ValidateDeviceIndex ( devIdx );
            if ( sensorIdx >= DevCollection [ devIdx ].SensorCount )
            {
                Serilog.Log.Error ( "Sensor index {SensorIdx} trying to write calibration is out of range of the total sensor count {SensorCount}.",
                                    sensorIdx + 1, DevCollection [ devIdx ].SensorCount );
                throw new InvalidOperationException ( $"Sensor index {sensorIdx + 1} trying to write calibration is out of range of the total sensor count {DevCollection [ devIdx ].SensorCount}." );
            }
            DevCollection [ devIdx ].WriteCalibration ( sensorIdx, calibration );
        }
        /// <summary>
        /// Needs at least SensorCount values but writes only the first SensorCount - Offset of
        /// them, using the Offset last stored on the device. With SensorCount 8 and Offset 2,
        /// entries 0 to 5 go to sensors 2 to 7 and the last two entries are not written, matching
        /// the layout ReadCalibrations returns.
        /// </summary>
        public void WriteCalibrations ( int devIdx, List<ChromaValues> calibrations )
        {
            ValidateDeviceIndex ( devIdx );
            if ( calibrations.Count < DevCollection [ devIdx ].SensorCount )
            {
                Serilog.Log.Error ( "Not enough calibration values to write. Cal values: {Count}, sensor count: {SensorCount}",
                                    calibrations.Count, DevCollection [ devIdx ].SensorCount );
                throw new InvalidOperationException ( $"Not enough calibration values to write. Cal values: {calibrations.Count}, sensor count: {DevCollection [ devIdx ].SensorCount}" );
            }
            var offset = DevCollection [ devIdx ].Offset;
            for ( uint i = 0; i < DevCollection [ devIdx ].SensorCount - offset; i++ )
            {
                DevCollection [ devIdx ].WriteCalibration ( i + offset, calibrations [ ( int ) i ] );
            }
        }
        /// <summary>
        /// Computes HSL by hand. The channels are scaled by their maximum, hue comes from an arccos
        /// of channel differences, and luminance is the channel mean over the maximum. Example: R
        /// 200, G 100, B 0 scale to 1, 0.5, 0, giving a1 1.5, a2 about 0.866, theta 30°, luminance
        /// 0.5 and saturation 1.
        /// </summary>
        public ChromaColor GetColorLegacy ( ChromaValues? reading, out HSL? hsl )
        {
            if ( reading == null )
            {
                Log.Error ( "Could not get color name, chroma reading is null." );
                throw new InvalidOperationException ( "Could not get color name, chroma reading is null." );
            }

            // Assigned before the Off check, so when Off is returned the out value is a default
            // HSL rather than null.
            hsl = new HSL ();
            if ( reading.Intensity <= OffLimit )
            {
                return ChromaColor.Off;
            }

            double sum = reading.Red + reading.Green + reading.Blue;
            double max = Math.Max ( Math.Max ( reading.Red, reading.Green ), reading.Blue );

            double norm_red = reading.Red / max;
            double norm_green = reading.Green / max;
            double norm_blue = reading.Blue / max;

            double norm_max = Math.Max ( Math.Max ( norm_red, norm_green ), norm_blue );
            double norm_min = Math.Min ( Math.Min ( norm_red, norm_green ), norm_blue );
            double rgb_range = norm_max - norm_min;

            double a1 = norm_red - norm_green + ( norm_red - norm_blue );
            double a2 = Math.Sqrt ( Math.Pow ( ( norm_red - norm_green ), 2 ) + ( norm_red - norm_blue ) * ( norm_green - norm_blue ) );
            double theta = Math.Acos ( a1 / 2 / a2 );

            // When blue exceeds green the angle becomes 360° minus theta, in the upper half of the
            // circle. For R 200, G 0, B 100, theta is 30° and the hue becomes 330°.
            double angle = ( reading.Blue <= reading.Green ? theta : 2 * Math.PI - theta ) * 180.0 / Math.PI;
            double luminance = sum / 3.0 / max;

            // Zero range, as for a gray reading, gives saturation 0 without doing the division.
            double saturation = rgb_range > 0 ? rgb_range / ( 1 - Math.Abs ( 2 * luminance - 1 ) ) : 0;

            Console.WriteLine ( $"HSL => H:{Math.Round ( angle, 4 )}, S:{Math.Round ( saturation, 4 )}, L:{Math.Round ( luminance, 4 )}" );
            hsl = new HSL { Hue = angle, Saturation = saturation, Luminance = luminance };

            // Rounds to four places in place. White is tested against the unrounded local
            // luminance, while the hue table is matched with the rounded hue.
            RoundValues ( hsl, 4 );
            if ( luminance >= WhiteBoundary ) return ChromaColor.White;
            return CheckLimitsFromHSL ( hsl );
        }
        /// <summary>
        /// Uses System.Drawing.Color for HSL: hue in degrees from 0 to 360, saturation and
        /// brightness from 0 to 1, none of them rounded. Intensity goes in as alpha, which these
        /// three methods ignore. For R 200, G 100, B 0 this gives hue 30, saturation 1 and
        /// brightness about 0.392, below the 0.5 that GetColorLegacy computes for the same reading,
        /// so WhiteBoundary can decide differently between the two.
        /// </summary>
        public ChromaColor GetColor ( ChromaValues? reading, out HSL? hsl )
        {
            if ( reading == null )
            {
                Log.Error ( "Could not get color name, chroma reading is null." );
                throw new InvalidOperationException ( "Could not get color name, chroma reading is null." );
            }

            hsl = new HSL ();
            if ( reading.Intensity <= OffLimit )
            {
                return ChromaColor.Off;
            }

            // FromArgb throws ArgumentException when any of the four values lies outside 0 to 255.
            var color = System.Drawing.Color.FromArgb ( reading.Intensity, reading.Red, reading.Green, reading.Blue );
            hsl = new HSL ()
            {
                Hue = color.GetHue (),
                Saturation = color.GetSaturation (),
                Luminance = color.GetBrightness ()
            };
            Console.WriteLine ( $"HSL => H:{Math.Round ( hsl.Hue, 4 )}, S:{Math.Round ( hsl.Saturation, 4 )}, L:{Math.Round ( hsl.Luminance, 4 )}" );

            if ( hsl.Luminance >= WhiteBoundary ) return ChromaColor.White;
            return CheckLimitsFromHSL ( hsl );
        }
        /// <summary>
        /// Walks HueLimits in order and returns the color named by the first range that holds the
        /// hue, matching names without regard to case. An unknown name, an empty table or no match
        /// gives Undefined.
        /// </summary>
        private ChromaColor CheckLimitsFromHSL ( HSL hsl )
        {
            // Find range in table Data according to theta
            for ( int i = 0; i < HueLimits.Count; i++ )
            {
                // If the color is within the range, store the color name, if not, store "Undefined"
                if ( GeometryUtilities.IsArcInRange ( hsl.Hue, HueLimits [ i ].LowLimit, HueLimits [ i ].HighLimit ) )
                    return HueLimits [ i ].ColorName.ToLower () switch
                    {
                        "red" => ChromaColor.Red,
                        "green" => ChromaColor.Green,
                        "blue" => ChromaColor.Blue,
                        "amber" => ChromaColor.Amber,
                        "white" => ChromaColor.White,
                        "off" => ChromaColor.Off,
                        "undefined" => ChromaColor.Undefined,
                        _ => ChromaColor.Undefined
                    };
            }
            return ChromaColor.Undefined;
        }
        /// <summary>
        /// Rejects a null or empty path, a missing file and empty contents, then deserializes with
        /// System.Text.Json. A parse error is logged and rethrown as InvalidOperationException with
        /// the original as inner exception, and a JSON null literal is rejected as well.
        /// </summary>
        private static ChromaSenseJsonConfig ReadJSONConfigFile ( string path )
        {
            if ( string.IsNullOrEmpty ( path ) )
                throw new ArgumentNullException ( nameof ( path ) );

            if ( !File.Exists ( path ) )
                throw new ArgumentException ( $"File with path '{path}' does not exist", nameof ( path ) );

            string input = string.Empty;
            using ( var fs = new FileStream ( path, FileMode.Open ) )
            {
                input = new StreamReader ( fs ).ReadToEnd ();
            }

            if ( string.IsNullOrEmpty ( input ) )
            {
                throw new InvalidOperationException ( "Json file is empty. File: " + path + "." );
            }
            ChromaSenseJsonConfig jsonConfig;
            try
            {
                // With the camelCase policy, a property such as NumLeds is matched to the JSON key
                // numLeds. Matching stays case-sensitive, so keys in other casing leave their
                // properties at default values.
                jsonConfig = JsonSerializer.Deserialize<ChromaSenseJsonConfig> ( input, new JsonSerializerOptions ()
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase // This line makes the names follow the following style: "thisPropertyName"
                } );
            }
            catch ( Exception ex )
            {
                Log.Error ( ex, "Could not deserialize JSON file '{Path}'. {Message}", path, ex.Message );
                throw new InvalidOperationException ( $"Could not deserialize JSON file '{path}'. {ex.Message}", ex );
            }

            if ( jsonConfig == null )
            {
                throw new InvalidOperationException ( "JSON config file returned null. File: " + path );
            }
            return jsonConfig;
        }
        /// <summary>
        /// Rounds the three components in place, so callers see the rounded values through the same
        /// object.
        /// </summary>
        private static void RoundValues ( HSL hsl, int digits )
        {
            if ( hsl == null )
                throw new ArgumentNullException ( nameof ( hsl ) );

            hsl.Hue = Math.Round ( hsl.Hue, digits );
            hsl.Saturation = Math.Round ( hsl.Saturation, digits );
            hsl.Luminance = Math.Round ( hsl.Luminance, digits );
        }

        #endregion PUBLIC METHODS
    }
}
