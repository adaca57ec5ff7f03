using System;

namespace ObbeNor
{
    /// <summary>
    /// Follows the ShockLink module of a control unit over the parameter link: its version, an
    /// update available in the unit and the upgrade's progress; StartUpgrade reboots the unit into
    /// the module's boot loader. Subscriptions may come before Start.
    /// </summary>
    class ShockLinkUpgrader
    {
        private readonly SimPadCommunication communication;

        public ShockLinkUpgrader(VSCom vscom)
        {
            communication = new SimPadCommunication(vscom);
        }

        public void Start()
        {
            communication.Init();
        }

        public void Stop()
        {
            communication.Dispose();
        }

        public void StartUpgrade()
        {
            communication.RebootSimPad();
        }

        public void SubscribeVersionChanged(Action<string> handler)
        {
            communication.OnSPUVersionDetected += handler;
        }

        public void UnsubscribeVersionChanged(Action<string> handler)
        {
            communication.OnSPUVersionDetected -= handler;
        }

        public void SubscribeUpdateVersionChanged(Action<string> handler)
        {
            communication.OnSPUUpdateAvailableInSimPad += handler;
        }

        public void UnsubscribeUpdateVersionChanged(Action<string> handler)
        {
            communication.OnSPUUpdateAvailableInSimPad -= handler;
        }

        public void SubscribeProgressChanged(Action<int> handler)
        {
            communication.OnSPUUpdateProgressValueChanged += handler;
        }
    }
}
