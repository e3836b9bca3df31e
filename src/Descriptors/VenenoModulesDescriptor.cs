/*
 * Describes a Veneno module board addressed over USB. It stores a UsbBoardType in Data under
 * "boardType" next to the address connection.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Enums;

namespace GALMEZA.Hardware.Descriptors
{
    public class VenenoModulesDescriptor : AddressDeviceDescriptor
    {
        private static readonly string _usbBoardTypeKey = "boardType";

        /// <summary>
        /// Plain auto-property: unlike the other properties, it does not go through SetProperty.
        /// </summary>
        public UsbBoardType BoardType { get; set; }

        public VenenoModulesDescriptor(UsbAddrConnectionDescriptor connection, UsbBoardType boardType) : base(connection, HardwareDeviceType.VenenoModules)
        {
            BoardType = boardType;
        }

        public VenenoModulesDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            // Reads the connection and board type again after the base constructor already did
            // through the virtual call.
            UpdateEditableData();
        }

        public override void UpdateEditableData()
        {
            base.UpdateEditableData();
            // Required key: a missing "boardType" throws during load.
            BoardType = GetDataValue<UsbBoardType>(_usbBoardTypeKey);
        }

        public override void UpdateSerializableData()
        {
            base.UpdateSerializableData();
            SetDataValue(_usbBoardTypeKey, BoardType);
        }

    }
}
