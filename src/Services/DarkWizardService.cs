/*
 * Opens and closes DarkWizard USB boards for the DeviceService base and relays their plug events.
 * OpenDevice builds a board from the descriptor's name and address, subscribes to Inserted and
 * Removed, and connects only when the descriptor is enabled. Insertion and removal raise
 * OnDeviceConnected and OnDeviceDisconnected with DeviceConnectionEventArgs carrying the address.
 * A successful open raises OnDeviceConnected with DeviceOpenedEventArgs, so handlers of that event
 * can receive either argument type.
 */
using System;
using System.Runtime.Versioning;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Enums;
using GALMEZA.Hardware.Models;
using GALMEZA.Hardware.Services.Interfaces;
using GALMEZA.MVVM;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GALMEZA.Hardware.Services
{
    [SupportedOSPlatform ( "windows" )]
    public class DarkWizardService : DeviceService<DarkWizard, DarkWizardDescriptor>
    {
        #region INTERFACE IMPLEMENTATIONS
        public override HardwareDeviceType DeviceType => HardwareDeviceType.DarkWizard;
        #endregion INTERFACE IMPLEMENTATIONS

        #region PROPERTIES
        public override event EventHandler OnDeviceConnected;
        public override event EventHandler OnDeviceDisconnected;
        public override event EventHandler OnDeviceOpenError;
        /// <summary>
        /// The empty accessors discard subscriptions, so close errors are never raised by this
        /// service.
        /// </summary>
        public override event EventHandler OnDeviceCloseError { add { } remove { } }
        #endregion PROPERTIES

        #region CONSTRUCTOR
        public DarkWizardService () { }
        #endregion CONSTRUCTOR

        #region PRIVATE METHODS
        protected override DarkWizard OpenDevice ( DarkWizardDescriptor devDesc )
        {
            try
            {
                var dwDevice = new DarkWizard ()
                {
                    Name = devDesc.Name ?? string.Empty,
                    Address = ( int ) devDesc.Connection.Address
                };
                // Handlers are attached before the Enabled check, so disabled boards are
                // subscribed too.
                dwDevice.Removed += OnDarkWizardRemoved;

                dwDevice.Inserted += OnDarkWizardInserted;

                if ( devDesc.Enabled )
                {

                    dwDevice.Connect ();
                    OnDeviceConnected?.Invoke ( this, new DeviceOpenedEventArgs ( dwDevice ) );
                    Log.Information ( "DarkWizard[{LastIndex}] (Addr:{Address}) connected.", LastIndex, devDesc.Connection.Address.ToString ( "X4" ) );
                }
                return dwDevice;
            }
            catch ( Exception ex )
            {
                // Open failures are reported through this event and the log instead of being
                // thrown to the caller.
                OnDeviceOpenError?.Invoke ( this, new DeviceErrorEventArgs ( "Dark Wizard Open device error: " + ex.Message, ex ) );
                Log.Error ( ex, "Dark Wizard Open device error: {Message}", ex.Message );
                // This fallback board has no name, address or handlers, unlike the one built in
                // the try block.
                return new DarkWizard ();
            }
        }
        protected override void KillDevice ( DarkWizard dw )
        {
            try
            {
                dw.Disconnect (); 
            }
            catch ( Exception ex )
            {
                // A failed disconnect is logged, not rethrown.
                Log.Error ( ex, "Error killing dark wizard device with addr 0x{Address}.", dw.Address.ToString ( "X2" ) );
            }
        }
        private void OnDarkWizardInserted ( int address, UsbBoardType boardType )
        {
            OnDeviceConnected?.Invoke ( this, new DeviceConnectionEventArgs ( address ) );
            Log.Information ( "Dark wizard at address 0x{Address} was inserted!", address.ToString ( "X2" ) );
        }
        private void OnDarkWizardRemoved ( int address, UsbBoardType boardType )
        {
            OnDeviceDisconnected?.Invoke ( this, new DeviceConnectionEventArgs ( address ) );
            Log.Information ( "Dark wizard at address 0x{Address} was removed!", address.ToString ( "X2" ) );
        }
        #endregion PRIVATE METHODS
    }
}
