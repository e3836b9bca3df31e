/*
 * Describes an Aquarius RS-232 device. It adds one integer, HarrierVersion, which is kept in Data
 * under "harrierVersion" next to the connection that the base classes handle.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;


namespace GALMEZA.Hardware.Descriptors
{
    public class AquariusDescriptor : Rs232DeviceDescriptor
    {
        private static readonly string _harrierVersionKey = "harrierVersion";
        /// <summary>
        /// Returned when the key is absent or its value cannot be converted, so a stored descriptor
        /// without the key still loads with version 1.
        /// </summary>
        private static readonly int _harrierVersionDefaultValue = 1;

        private int _harrierVersion;

        public int HarrierVersion
        {
            get { return _harrierVersion; }
            set { SetProperty(ref _harrierVersion, value); }
        }

        public AquariusDescriptor(Rs232ConnectionDescriptor connection, int harrierVersion) : base(connection, HardwareDeviceType.Aquarius)
        {
            HarrierVersion = harrierVersion;
        }

        public AquariusDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            
        }

        public override void UpdateEditableData()
        {
            base.UpdateEditableData();
            // Reads after the base so the connection is already in place; the OrDefault read never
            // throws for a missing or malformed value.
            HarrierVersion = GetDataValueOrDefault(_harrierVersionKey, _harrierVersionDefaultValue);
        }

        public override void UpdateSerializableData()
        {
            base.UpdateSerializableData();
            // Puts the current value into Data; without this a save would carry whatever Data held
            // before.
            SetDataValue(_harrierVersionKey, HarrierVersion);
        }

    }
}
