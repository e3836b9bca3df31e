/*
 * ObservableCollection whose indexer hides the base one to add an upper-bound check that throws
 * InvalidOperationException naming the device type, index and count.
 */
using System;
using System.Collections.ObjectModel;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Devices;
using GALMEZA.Utilities;

namespace GALMEZA.Hardware.Services
{
	public class ObservableDeviceCollection<TDevice> : ObservableCollection<TDevice> where TDevice : class, IDevice
    {
        /// <summary>
        /// Declared with new, so the check applies only through this type. A negative index passes
        /// the check and is left to the base indexer.
        /// </summary>
        public new TDevice this [ int index ] { get { ValidateIndex ( index ); return base[ index ]; } set { ValidateIndex ( index ); base [ index ] = value; } }

        private void ValidateIndex ( int index )
        {
            if ( index >= Count )
            {
                throw new InvalidOperationException ( $"There is no device of type '{typeof ( TDevice ).Name}' with index {index}. Count: {Count}." );
            }
        }
    }
}
