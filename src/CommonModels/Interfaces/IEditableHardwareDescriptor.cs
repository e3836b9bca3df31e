namespace GALMEZA.CommonModels.Interfaces
{
    /// <summary>
    /// A device descriptor whose typed (editable) data is read from and written back to its
    /// serializable connection string and data.
    /// </summary>
    public interface IEditableHardwareDescriptor : IHardwareSerializableDescriptor
    {
        void UpdateEditableData();
        void UpdateSerializableData();
    }
}
