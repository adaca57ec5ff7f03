/*
 * Relays three device parameters from a VSCom parameter manager as events: the reported version,
 * the name of an available firmware update, and update progress. Init subscribes the handler and
 * registers the parameters. Dispose unsubscribes and removes them, and the finaliser calls Dispose
 * as well. RebootSimPad writes to the server through the same manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObbeNor
{
    class SimPadCommunication
    {
        public event Action<string> OnSPUVersionDetected;
        public event Action<string> OnSPUUpdateAvailableInSimPad; //update file name is passed
        public event Action<int> OnSPUUpdateProgressValueChanged;

        private VSCom mVSCom;

        internal SimPadCommunication(VSCom vSCom) {
            mVSCom = vSCom;
        }

        /// <summary>
        /// The finaliser runs Dispose on the finaliser thread. Dispose does not call
        /// GC.SuppressFinalize, so after an explicit Dispose the cleanup can run a second time.
        /// </summary>
        ~SimPadCommunication() { 
        Dispose();
        }

        /// <summary>
        /// Does nothing when built with a null VSCom. Calling it twice subscribes the handler
        /// twice, so each event would fire twice.
        /// </summary>
        public void Init()
        {
            if (mVSCom != null)
            {
                mVSCom.ParameterManager.ParameterChanged += SimPad_ParameterChanged;
                mVSCom.ParameterManager.Register(VSParameterEnum.ShockLinkVersion,
                                               VSParameterEnum.ShockLinkFirmwareUpdateVersion,
                                               VSParameterEnum.ManikinUpdateProgress);
            }
        }

        /// <summary>
        /// Sets ManikinState on the server before emitting ShockLinkEnterBoot. Unlike Init, there
        /// is no null check, so a null VSCom throws.
        /// </summary>
        public void RebootSimPad()
        {
            mVSCom.ParameterManager.SetOnServer(VSParameterEnum.ManikinState, 254); //ManikinState_PowerOff
            mVSCom.ParameterManager.EmitEventToServer(VSParameterEnum.ShockLinkEnterBoot);
        }

        /// <summary>
        /// Runs on whatever thread the parameter manager raises from. A null value or an exception
        /// from a subscriber is caught and logged.
        /// </summary>
        private void SimPad_ParameterChanged(object sender, VSParameterEnum parameter, object value)
        {

            try
            {
                switch (parameter) { 
                    case VSParameterEnum.ShockLinkVersion:
                        if (OnSPUVersionDetected != null) OnSPUVersionDetected(value.ToString());
                        break;
                    case VSParameterEnum.ShockLinkFirmwareUpdateVersion:
                        string valueAsString = value.ToString();

                        // Uses a substring test rather than equality, so the skip marker anywhere
                        // in the value suppresses the event.
                        if (!valueAsString.Contains(Constants.FirmwareUpdateSkipVersion)) //SimPad sents a dummy number matching ffffffff if no update is available
                        {
                            if (OnSPUUpdateAvailableInSimPad != null)
                            {
                                OnSPUUpdateAvailableInSimPad(valueAsString);
                            }
                        }
                        break;
                    case VSParameterEnum.ManikinUpdateProgress:
                        int val = 0;
                        // Progress values that do not parse as integers are dropped without
                        // notice.
                        if (Int32.TryParse(value.ToString(), out val)) { 
                            if (OnSPUUpdateProgressValueChanged != null) OnSPUUpdateProgressValueChanged(val);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SimPad_ParameterChanged: ");
            }
        }

        /// <summary>
        /// Each step is wrapped in one try, so if removing one parameter throws, the remaining
        /// removals are skipped and the error is logged.
        /// </summary>
        public void Dispose() {

            try
            {
                if (mVSCom != null)
                {
                    mVSCom.ParameterManager.ParameterChanged -= SimPad_ParameterChanged;
                    mVSCom.ParameterManager.Remove(VSParameterEnum.ShockLinkVersion);
                    mVSCom.ParameterManager.Remove(VSParameterEnum.ShockLinkFirmwareUpdateVersion);
                    mVSCom.ParameterManager.Remove(VSParameterEnum.ManikinUpdateProgress);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SimPad_Dispose: ");
            }
        }
    }
}
