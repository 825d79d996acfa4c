// Stand-in for Kjs.AppLife.Update.Controller (UpdateController, UpdateElevationType, ApplyUpdateOptions): no update service here, it reports no update available.
using System;
using System.ComponentModel;

namespace Kjs.AppLife.Update.Controller
{
    public enum UpdateElevationType { AppLifeUpdateService }

    public enum ApplyUpdateOptions { AutoForceAndPromptRestart }

    public class UpdateController : Component
    {
        public UpdateController(IContainer container)
        {
            container.Add(this);
        }

        public Guid ApplicationId { get; set; }
        public bool BypassProxyOnLocal { get; set; }
        public UpdateElevationType ElevationType { get; set; }
        public string PublicKeyToken { get; set; }
        public string UpdateLocation { get; set; }
        public bool UseHostAssemblyVersion { get; set; }

        /// <summary>
        /// This stub always returns false and never checks UpdateLocation, while the real
        /// controller queries that location for updates.
        /// </summary>
        public bool CheckForUpdate()
        {
            return false;
        }

        public void DownloadUpdate()
        {
            throw new InvalidOperationException("No update is available");
        }

        public void ApplyUpdate(ApplyUpdateOptions options)
        {
            throw new InvalidOperationException("No update has been downloaded");
        }
    }
}
