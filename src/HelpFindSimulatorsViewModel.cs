/*
 * Wizard step that asks which simulator the user has, offering one button per model. It records
 * whether the choice belongs to the SimMan 3G group or the Linkbox group. The constructor builds
 * the button list once: six fixed entries plus the SimPadManikinType members that pass its
 * filters, then sorts them all by name. A button press stores the group in SelectedHelpType and
 * only then calls Next(), so later steps can read the choice after the step moves on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ObbeNor.FeatureServices;
using ObbeNor.Properties;

namespace ObbeNor
{
	internal class HelpFindSimulatorsViewModel : WizardStepWithMessage
	{
		public List<ButtonItemInfo> ButtonItems { get; set; }

        public enum HelpFindSimulatorType
        {
            None,
            SimMan3G,
            Linkbox
        }

        public HelpFindSimulatorType SelectedHelpType { get; set; }


		public HelpFindSimulatorsViewModel(ManikinInfo info = null)
		{
			// Starts at None, and only the two button handlers change it, so it stays None until a
			// button is pressed.
			SelectedHelpType = HelpFindSimulatorType.None;
			CanGoBack = true;

			ButtonItems = new List<ButtonItemInfo>
			{
				new ButtonItemInfo(Resources.Manikin_SimPad,							null, new DelegateCommand(OnClickLinkbox,  o => { return true; })),
				new ButtonItemInfo(Resources.Manikin_SimMan3G,							null, new DelegateCommand(OnClick3G,  o => { return true; })),
				new ButtonItemInfo(Resources.Manikin_SimMan3GEssential,					null, new DelegateCommand(OnClick3G,  o => { return true; })),
				new ButtonItemInfo(Resources.Manikin_SimMan3GEssentialBleeding,			null, new DelegateCommand(OnClick3G,  o => { return true; })),
				new ButtonItemInfo(Resources.Manikin_SimMan3GMystic,					null, new DelegateCommand(OnClick3G,  o => { return true; })),
				new ButtonItemInfo(Resources.Manikin_SimMan3GTrauma,					null, new DelegateCommand(OnClick3G,  o => { return true; }))
			};

			// The range checks rely on the numeric order of SimPadManikinType, so inserting or
			// moving members changes which ones get a button. Every member that survives the skips
			// gets a Linkbox-group button labelled with its description.
			foreach (SimPadManikinType value in Enum.GetValues(typeof(SimPadManikinType)))
			{
				// Check for all legacy manikins that might have been used in the (church) hospitals
				if (SimPadManikinType.SIM_B_AIM <= value && value <= SimPadManikinType.SIM_SMALL_CHILD)
				{
					continue;
				}
				if (SimPadManikinType.SIM_NEW_B_BASIC <= value && value <= SimPadManikinType.SIM_NEW_BLS)
				{
					continue;
				}
				if (SimPadManikinType.SIM_NEW_B_ADV == value)
				{
					continue;
				}

				if (SimPadManikinType.SIM_IGOR_4_7L <= value && value <= SimPadManikinType.SIM_IGOR_3_4L)
				{
					continue;
				}
				if (SimPadManikinType.NOT_DEFINED == value)
				{
					continue;
				}
				if (SimPadManikinType.SIM_JUNIOR2 == value && !FeaturesManager.IsEnabled(AppFeature.Junior2Training))
				{
					continue;
				}

				ButtonItems.Add(new ButtonItemInfo(value.GetDescription(), null, new DelegateCommand(OnClickLinkbox, o => { return true; })));
			}

			// Sorts every entry by Name with string.CompareTo, so the fixed and generated buttons
			// end up mixed in culture-aware alphabetical order.
			ButtonItems.Sort(
				delegate(ButtonItemInfo a, ButtonItemInfo b)
				{
					return a.Name.CompareTo(b.Name);
				});
		}

		protected void OnClickLinkbox(Object button)
		{
			SelectedHelpType = HelpFindSimulatorType.Linkbox;
			Next();
		}

		protected void OnClick3G(Object button)
		{
			SelectedHelpType = HelpFindSimulatorType.SimMan3G;
			Next();
		}



		public override string Title
		{
			get
			{
				return Resources.HelpFindSimulatorsTitle;
			}
		}

		public override void Start(CancellationToken cancellationToken)
		{
			IsReadyForNext = false;
		}

		public override void Stop(StopMethod method)
		{
			base.Stop(method);
		}

		protected void OnDetectDevices()
		{
			Next();
		}


	}
}
