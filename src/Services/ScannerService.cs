/*
 * Serves serial barcode scanners. The base class builds one Scanner per descriptor through
 * OpenDevice and stops them through KillDevice, and the public methods reach a scanner by its
 * index in DevCollection. OpenDevice sets the name, location and COM port settings and connects
 * only enabled entries. An open failure is reported and logged, and the unconnected scanner is
 * still returned. The reading state is a flag kept here for callers and is not used by the other
 * members.
 */
using GALMEZA.CommonModels;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Services.Interfaces;
using Serilog;

namespace GALMEZA.Hardware.Services
{
    public class ScannerService : DeviceService<Scanner, ScannerDescriptor>, IScannerService
    {
        public override HardwareDeviceType DeviceType => HardwareDeviceType.Scanner;

        public override event EventHandler? OnDeviceConnected;
        public override event EventHandler? OnDeviceDisconnected
        {
            add { }
            remove { }
        }
        public override event EventHandler? OnDeviceOpenError;
        public override event EventHandler? OnDeviceCloseError
        {
            add { }
            remove { }
        }

        private bool _readingState;

        /// <summary>
        /// If DevCollection is null, this returns null despite the non-nullable type.
        /// </summary>
        public IList<Scanner> Scanners => DevCollection!;

        public ScannerService() { }

        protected override Scanner OpenDevice(ScannerDescriptor devDesc)
        {
            var device = new Scanner();
            try
            {
                device.Name = devDesc.Name ?? string.Empty;
                device.Location = devDesc.Location;

                var conn = devDesc.Connection;
                device.SetPortProperties(conn.COMPort, conn.Baudrate);
                if (devDesc.Enabled)
                {
                    device.Connect();
                    OnDeviceConnected?.Invoke(this, new DeviceOpenedEventArgs(device));
                    Log.Information("Scanner[{LastIndex}] (Port: {Port}, Baudrate: {Baudrate}) connected.", LastIndex, device.ComPort, device.Baudrate);
                }
                return device;
            }
            catch (Exception ex)
            {
                OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs($"Scanner Open device error: {ex.Message}", ex));
                Log.Error(ex, "Scanner Open device error: {Message}", ex.Message);
                return device;
            }
        }

        protected override void KillDevice(Scanner scanner)
        {
            try
            {
                scanner.Disconnect();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not close scanner in port {Port}", scanner.ComPort);
            }
        }

        public IEnumerable<ScannerLocation> GetScannerLocations()
        {
            // The sequence is lazy and follows the collection order, so position n matches index n
            // for PerformReadAsync and the other methods that take an index.
            return DevCollection!.Select(scanner => scanner.Location);
        }

        public bool GetReadingState() => _readingState;

        /// <summary>
        /// Returns the value just stored, which is always the argument.
        /// </summary>
        public bool SetReadingState(bool state)
        {
            _readingState = state;
            return _readingState;
        }

        /// <summary>
        /// An index outside the collection throws from the indexer; a null token becomes
        /// CancellationToken.None.
        /// </summary>
        public Task<string> PerformReadAsync(int idx, int timeout, string scannerCmd = "", CancellationToken? cancellationToken = null)
        {
            return DevCollection![idx].ReadAsync(scannerCmd, timeout, cancellationToken ?? CancellationToken.None);
        }

        public void TurnOffScanner(int idx)
        {
            DevCollection![idx].TurnOff();
        }

        public bool IsDeviceOpen(int idx) => DevCollection![idx].IsConnected;

        public void ReinitializeDevices()
        {
            // OpenAllDevices kills the open devices before it opens them again.
            OpenAllDevices();
        }
    }
}
