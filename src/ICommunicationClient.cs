/*
 * Declares the operations a client performs against a device: network and Wi-Fi setup, version and
 * status queries, custom settings, disk space, sounds, scripts and reboots. Most members return
 * tasks to await, while the members from AbortOperations onward return no task.
 */
using Lleap.Simulator.Update.Library;

using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Threading.Tasks;

namespace ObbeNor
{
    public interface ICommunicationClient
    {        
        Task<string> GetPlatform();

        Task<bool> SetNetworkConfiguration(string profile);

        Task<bool> SetNetworkEAPUserData(string profile, string xml);

        Task<List<Dictionary<string, string>>> GetAvailableWifiNetworks();

        Task<string> GetNetworkConfiguration();

        Task<string> GetWin10SOMStatus();

        Task<string> GetSOMImageVersion();

        Task<string> GetSimSWInstallationVersion();

        Task<bool> CheckPhysicalVerification();

        Task<bool> SetRemoteAccess(string pass);

        Task<bool> PlaySound(string path);

        Task<RunScriptResponseDto> RunScript(string script, int timeout);

        Task<Dictionary<string, string>> GetSimulatorCustomSettings();

        Task<bool> IsDiskFilterOn();

        Task<bool> SetSimulatorCustomSettings(Dictionary<string, string> map);

        Task CommitAndReboot();

        /// <summary>
        /// A null result lets an implementation report no percentage, so callers must check for
        /// null before using the number.
        /// </summary>
        Task<int?> GetAvailableDiskSpaceSystemDrivePercentage();

        Task<int?> GetAvailableDiskSpaceConfigDrivePercentage();

        Task<int?> GetAvailableDiskSpaceDataDrivePercentage();

        /// <summary>
        /// From here on no member returns a task, so callers cannot await completion or observe a
        /// failure through one.
        /// </summary>
        void AbortOperations();

        void KillServerApp();

        void SetRebootCommitFlag();

        bool IsEWFActive();

        void EWFCommit();

        void ConnectToWifiProfile(string profile);

        void PlayDings(int count);

        void RebootBaseBoard();

        void RebootSOM();

        void Disconnect();
    }
}
