/*
 * Applies a chroma preset theme to a lighting device, optionally for one nest.
 */
using GALMEZA.Hardware.Models;

namespace GALMEZA.Hardware.Services.Interfaces
{
    public interface ILightingService
    {
        void SetLightingTheme(int deviceIdx, ChromaPresetType themeType, int? nest = null);
    }
}
