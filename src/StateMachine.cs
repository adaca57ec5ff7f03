/*
 * Decides the wizard's navigation: given the step just finished and the stack of earlier steps,
 * GetNextStep builds the next view model. A null step starts discovery, and help steps branch on
 * the user's choice. Discovery, SimPad and about steps read their outcome from the most recent
 * step of the same type on the history stack and map it to a device-specific page; anything
 * unmatched ends with a final page. GetError builds the error page, and
 * StartLLEAPSimulatorUpdateClient launches the external update client.
 */
using Lleap.Common.Logger;
using Lleap.EventHub.Handler.Services;
using ObbeNor.RemoteAccess;
using Lleap.Simulator.Update.Library.DeviceItems;
using Microsoft.VisualBasic.Devices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using MDNSServices;
using Lleap.Simulator.Update.Common;
using MessageBox = System.Windows.MessageBox;


namespace ObbeNor
{
    public static class StateMachine
    {
        /// <summary>
        /// Error pages are flagged IsFinal, like the finished pages.
        /// </summary>
        public static WizardStep GetError(Exception ex, string message, string details)
        {
            return new ErrorViewModel(ex, message, details) { IsFinal = true };
        }

        /// <summary>
        /// Enumerating a Stack yields the most recently pushed item first, so this returns the
        /// latest step whose runtime type is exactly T. Derived types do not match, and null is
        /// returned when there is no match.
        /// </summary>
        private static T FindPreviousStep<T>(Stack<WizardStep> previousSteps)
              where T : WizardStep
        {
            foreach (var step in previousSteps)
            {
                if (step.GetType() == typeof(T))
                {
                    return step as T;
                }
            }

            return null;
        }

        public static WizardStep GetNextStep(WizardStep step, Stack<WizardStep> previousSteps, Lleap.EventHub.Handler.Services.LleapEventHubHandler.LleapEventHubHandlerService lleapEventHubHandlerService)
        {
            // No current step means the wizard is starting, so discovery comes first.
            if (step == null)
            {
                return new DiscoveryViewModel();
            }

            //+ <HelpFindSimulatorsViewModel>

            if (step is HelpFindSimulatorsViewModel)
            {
                switch ((step as HelpFindSimulatorsViewModel).SelectedHelpType)
                {
                    case HelpFindSimulatorsViewModel.HelpFindSimulatorType.SimMan3G:
                        return new HelpFind3GViewModel(null, false);
                    case HelpFindSimulatorsViewModel.HelpFindSimulatorType.Linkbox:
                        return new HelpFindLinkboxViewModel();
                    default:
                        // An unset or unknown help type returns to the latest discovery step on
                        // the stack, which is null if there is none.
                        return FindPreviousStep<DiscoveryViewModel>(previousSteps);
                }
            }

            //- </HelpFindSimulatorsViewModel>
            //+ <HelpFind3GViewModel>

            if (step is HelpFind3GViewModel)
            {
                // Remote access is checked before customization, so if both flags are set, remote
                // access wins.
                if ((step as HelpFind3GViewModel).Choice_SetRemoteAccess)
                {
                    ManikinInfo mi = (step as HelpFind3GViewModel).ManikinInfo;
                    // Source is read as a tuple of address and mDNS record; only the address is
                    // passed on.
                    Tuple<IPAddress, MDNSServiceItem> source = mi.Source as Tuple<IPAddress, MDNSServiceItem>;
                    return new SetRemoteAccessViewModel(source.Item1, mi.Name);
                }

                if ((step as HelpFind3GViewModel).Choice_Customize)
                {
                    // The restart notice is shown modally, on the default desktop, before the
                    // customize page is created.
                    MessageBox.Show(Properties.Resources.SimulatorRestartInformationText,
                                    Properties.Resources.RestartNeededText,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk,
                                    MessageBoxResult.OK,
                                    MessageBoxOptions.DefaultDesktopOnly);
                    return new SimMan3GCustomizeViewModel((step as HelpFind3GViewModel).ManikinInfo);
                }

                // If neither choice was made, this returns the existing latest discovery step
                // object rather than a new one.
                return FindPreviousStep<DiscoveryViewModel>(previousSteps);
            }

            //- </HelpFind3GViewModel>
            //+ <HelpFindLinkboxViewModel>

            if (step is HelpFindLinkboxViewModel)
            {
                return FindPreviousStep<DiscoveryViewModel>(previousSteps);
            }

            //- </HelpFindLinkboxViewModel>
            //+ <DiscoveryViewModel>

            if (step is DiscoveryViewModel)
            {
                // The outcome is read from the latest DiscoveryViewModel on the stack rather than
                // from step itself; without one, an error page is returned.
                DiscoveryViewModel prev = FindPreviousStep<DiscoveryViewModel>(previousSteps);
                if (prev == null)
                {
                    return GetError(null, "Error", "Unable to find a previous step of type: " + typeof(DiscoveryViewModel));
                }

                // No manikin selected: either open the help flow or start a fresh discovery.
                if (prev.ManikinInfo == null)
                {
                    if (prev.NeedHelpFindingSimulator)
                    {
                        return new HelpFindSimulatorsViewModel(null);
                    } else
                    {
                        return new DiscoveryViewModel();
                    }
                }

                if (prev.ManikinInfo.Type == ManikinFamilyType.SimPadUSB)
                {
                    return new SimPadUSBViewModel(prev.ManikinInfo.Source as string);
                }

                // LinkBox, SimPad and CPUModule all share the SimPad page, with Back disabled.
                if (prev.ManikinInfo.Type == ManikinFamilyType.LinkBox || prev.ManikinInfo.Type == ManikinFamilyType.SimPad || prev.ManikinInfo.Type == ManikinFamilyType.CPUModule)
                {
                    return new SimPadViewModel(prev.ManikinInfo.Source as SimPadDevice) { CanGoBack = false };
                }

                if (prev.ManikinInfo.Type == ManikinFamilyType.SimMan3GFamily)
                {
                    return new HelpFind3GViewModel(prev.ManikinInfo, false);
                }

                // Any other manikin type ends the wizard.
                return new FinalViewModel(Localization.Translate("The configuration wizard has finished.")) { IsFinal = true };
            }

            //- </DiscoveryViewModel>
            //+ <SimPadUpgradeChoiceViewModel>

            if (step is SimPadUpgradeChoiceViewModel)
            {
                var choice = step as SimPadUpgradeChoiceViewModel;

                // Any choice other than a firmware upgrade leads to the shock-link upgrade.
                if (choice.UpgradeChoice == SimPadUpgradeChoiceViewModel.UpgradeChoiceEnum.UpgradeFirmware)
                {
                    return new SimPadUpgradeViewModel(choice.SimPadDevice, choice.InstallerVersion, choice.DeviceVersion, choice.UpgradeFile) { CanGoBack = false };
                }
                else
                {
                    return new SimPadUpgradeShockLinkViewModel(choice.SimPadDevice, choice.ShockUpgrader);
                }
            }

            //- </SimPadUpgradeChoiceViewModel>
            //+ <SimPadViewModel>

            if (step is SimPadViewModel)
            {
                // Uses the same stack lookup; the chain below maps each SimPadViewModel result to
                // its page, every one with Back disabled.
                SimPadViewModel prev = FindPreviousStep<SimPadViewModel>(previousSteps);
                if (prev == null)
                {
                    return GetError(null, "Error", "Unable to find a previous step of type: " + typeof(SimPadViewModel));
                }

                if (prev.Result == SimPadViewModel.ResultEnum.Upgrade)
                {

                    return new SimPadUpgradeChoiceViewModel(prev, lleapEventHubHandlerService);

                }

                if (prev.Result == SimPadViewModel.ResultEnum.GetLogFile)
                {
                    return new SimPadGetUpdateLogFileViewModel(prev.SimPadDevice) { CanGoBack = false };
                }

                if (prev.Result == SimPadViewModel.ResultEnum.GetTechnicalLogFile)
                {
                    return new SimPadGetTechnicalLogFileViewModel(prev.SimPadDevice) { CanGoBack = false };
                }

                if (prev.Result == SimPadViewModel.ResultEnum.ForceUpgradeSimulator)
                {
                    return new SimPadForceUpgradeSimViewModel(prev.SimPadDevice, prev.VSCom) { CanGoBack = false };
                }

                if (prev.Result == SimPadViewModel.ResultEnum.QuaviTec)
                {
                    return new SimPadQuaviTecViewModel(prev.SimPadDevice) { CanGoBack = false };
                }

                if (prev.Result == SimPadViewModel.ResultEnum.StartCanConfigurator)
                {
                    return new SimPadStartCanConfiguratorViewModel(prev.SimPadDevice) { CanGoBack = false };
                }

                if (prev.Result == SimPadViewModel.ResultEnum.DateAndTime)
                {
                    return new SimPadDateAndTimeViewModel(prev.SimPadDevice, prev.VSCom) { CanGoBack = false };
                }

                if (prev.Result == SimPadViewModel.ResultEnum.WiFi)
                {
                    return new SimPadWifiViewModel(prev.SimPadDevice, prev.VSCom) { CanGoBack = false };
                }

                if (prev.Result == SimPadViewModel.ResultEnum.AboutLinkBox)
                {
                    return new SimPadAboutViewModel(prev.SimPadDevice, prev.VSCom) { CanGoBack = false };
                }

                if (prev.Result == SimPadViewModel.ResultEnum.CustomizeLinkBox)
                {
                    return new SimPadCustomizeViewModel(prev.SimPadDevice, prev.VSCom) { CanGoBack = false };
                }

                // A result not matched above ends the wizard, with the enum value's name formatted
                // into the message.
                return new FinalViewModel(Localization.Translate("The configuration wizard has finished (You clicked {0}).", prev.Result)) { IsFinal = true };

            }

            //- </SimPadViewModel>
            //+ <SimPadAboutViewModel>
            if (step is SimPadAboutViewModel)
            {
                SimPadAboutViewModel prev = FindPreviousStep<SimPadAboutViewModel>(previousSteps);
                if (prev == null)
                {
                    return GetError(null, "Error", "Unable to find a previous step of type: " + typeof(SimPadAboutViewModel));
                }

                // From the about page only the CustomizeLinkBox result continues; any other result
                // ends the wizard.
                if (prev.Result == SimPadViewModel.ResultEnum.CustomizeLinkBox)
                {
                    return new SimPadCustomizeViewModel(prev.device, prev.vscom) { CanGoBack = false };
                }

                return new FinalViewModel(Localization.Translate("The configuration wizard has finished.")) { IsFinal = true };
            }

            // Step types not handled above end the wizard.
            return new FinalViewModel(Localization.Translate("The configuration wizard has finished.")) { IsFinal = true };
        }

        /// <summary>
        /// Starts the external update client against ip and then closes this application's main
        /// window; on failure it logs and shows a warning instead, and the window stays open.
        /// </summary>
        public static void StartLLEAPSimulatorUpdateClient(string ip, string extraArgs)
        {
            string buildpath = "";
            try
            {
                // First tries the configured relative path under this assembly's folder; if no
                // file is there, the same relative path under the client's registered install
                // folder is used.
                buildpath = Constants.ExecutingAssemblyPath + System.IO.Path.DirectorySeparatorChar + Tools.GetAppSetting<string>("LLEAPSimulatorUpdateClientPath");
                if (!File.Exists(buildpath))
                {
                    buildpath = Path.Combine(UnifiedTools.InstallationManager.Instance.GetInstallation(UnifiedTools.InstallationManager.InstallationEnum.LLEAPSimulatorUpdateClient).InstallPath,
                        Tools.GetAppSetting<string>("LLEAPSimulatorUpdateClientPath"));
                }
                Log.Info("Trying to start LLEAPSimulatorUpdateClient from path " + buildpath);
                var ps = new System.Diagnostics.ProcessStartInfo(buildpath);
                // For ip A and extraArgs B the arguments read "-host:A B"; an empty extraArgs
                // leaves a trailing space.
                ps.Arguments = "-host:" + ip + " " + extraArgs;
                Log.Info("Trying to start LLEAPSimulatorUpdateClient with args: " + ps.Arguments);
                // Runs the client with its own folder as the working directory.
                ps.WorkingDirectory = Path.GetDirectoryName(buildpath);
                System.Diagnostics.Process.Start(ps);
                // Guarded because there may be no current Application or no main window to close.
                if (System.Windows.Application.Current != null && Application.Current.MainWindow != null)
                {
                    System.Windows.Application.Current.MainWindow.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error starting LLEAPSimulatorUpdateClient from path " + buildpath + " towards ip " + ip);
                MessageBox.Show(string.Format(Properties.Resources.Warning_UnableToUpdateProgramFormat, buildpath, ex.Message));
            }
        }
    }
}
