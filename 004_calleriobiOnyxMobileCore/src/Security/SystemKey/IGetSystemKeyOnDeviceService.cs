using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Security.SystemKey
{
    /// <summary>
    /// Class provides a way to quickly get access to the system key mainly used by
    /// Legic decryption (Export, Update or Backup)
    /// </summary>
    public interface IGetSystemKeyOnDeviceService
    {
        /// <summary>
        /// Returns the preference key under which this system's key is stored, one per system id.
        /// </summary>
        string GetSysPreferenceKey(Guid systemId);
        /// <summary>
        /// Loads the system key stored for the given system.
        /// </summary>
        Task<SysKey> GetSystemKeyAsync(Guid systemId);
    }
}
