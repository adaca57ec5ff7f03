/*
 * Lets the user edit a simulator's link box name and, on devices whose parameter version supports
 * it, a patient age group and gender. It then pushes only the changed values to the server. The
 * constructor and the ParameterChanged handler load current values from vscom.ParameterManager
 * into paired original and current fields. CanApplyChanges compares those pairs, and ApplyChanges
 * sends each value that differs with SetOnServer. Patient age is kept in years in patientAgeDouble
 * and shown as a whole number plus a unit index, and the setters convert between the two.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;
using ObbeNor.Properties;

namespace ObbeNor
{
	class SimPadCustomizeViewModel : WizardStepWithMessage
	{
		readonly string title;
		readonly SimPadDevice device;
		readonly string deviceTypeName;
		readonly VSCom vscom;

		string originalLinkBoxName;
		string linkBoxName;

		/// <summary>
		/// Whole-number age in the unit chosen by patientAgeUnitIndex: 0 is years, 1 months, 2
		/// weeks and 3 days.
		/// </summary>
		int patientAge;
		/// <summary>
		/// These thresholds, in years, pick the display unit: above 2.0 shows years, above 0.2
		/// months, above 0.085 weeks, and anything else days.
		/// </summary>
		public const double yearsThreshold = 2.0;
		public const double monthsThreshold = 0.2;
		public const double weeksThreshold = 0.085;
		double originalPatientAgeDouble;
		double patientAgeDouble;
		int patientAgeUnitIndex;
		int originalPatientGenderIndex;
		int patientGenderIndex;

		public override string Title => title;

		/// <summary>
		/// -1 means no age group applies; 0 is under 65 and 1 is 65 or older.
		/// </summary>
		int ageGroupIndex = -1;
		int originalAgeGroupIndex = -1;

		public SimPadCustomizeViewModel(SimPadDevice device, VSCom vscom)
		{
			this.vscom = vscom;

			deviceTypeName = device.Type.GetDescription();
			title = string.Format(Resources.CustomizeDeviceFormat, device.Name);

			this.device = device;
			// A missing or non-string value gives null, which keeps CanApplyChanges false until a
			// name is entered.
			linkBoxName = vscom.ParameterManager[VSParameterEnum.LinkBoxName] as string;
			originalLinkBoxName = linkBoxName;

			// For other versions the age group stays -1 and the gender index 0 on both sides, so
			// only the link box name can make CanApplyChanges true.
			if (device.ParameterVersion == SimPadVersionType.VERSION_AGE_GENDER)
			{
				// Setup age
				var ageString = vscom.ParameterManager[VSParameterEnum.PatientAge] as string;
				try
				{
					// Assigning through PatientAgeDouble also sets patientAge and the unit index.
					// A null string converts to 0, and text that is not an invariant-culture
					// number throws, so the catch sets the age to 0.0.
					PatientAgeDouble = originalPatientAgeDouble = Convert.ToDouble(ageString, CultureInfo.InvariantCulture);

					if (AgeGenderChangeable)
					{
						// An age group is only set from 12 years up, per AgeGenderChangeable; for
						// example 70.0 gives 1 and 30.0 gives 0.
						AgeGroupIndex = originalAgeGroupIndex = PatientAgeDouble >= 65.0 ? 1 : 0;
					}
					else
					{
						AgeGroupIndex = originalAgeGroupIndex = -1;
					}
				}
				catch(Exception)
				{
					PatientAgeDouble = originalPatientAgeDouble = 0.0;
				}


				// Setup gender
				var gender = vscom.ParameterManager[VSParameterEnum.PatientGender] as string;
				if(gender != null)
				{
					if (AgeGenderChangeable)
					{
						// "female" is the string tested because "male" is a substring of it; any
						// other value, such as "male", gives 0.
						PatientGenderIndex = originalPatientGenderIndex = gender.ToLower().Contains("female") ? 1 : 0;
					}
					else
					{
						PatientGenderIndex = originalPatientGenderIndex = -1;
					}
				}
			}

			// Start removes this handler and adds it again, so the subscription made here is not
			// doubled.
			vscom.ParameterManager.ParameterChanged += ParameterManager_ParameterChanged;
		}

		private void ParameterManager_ParameterChanged(object sender, VSParameterEnum parEnum, object parValue)
		{
			if(parEnum == VSParameterEnum.LinkBoxName)
			{
				originalLinkBoxName = parValue as string;
				LinkBoxName = originalLinkBoxName;
				NotifyPropertyChanged(() => this.CanApplyChanges);
			}
			else if (parEnum == VSParameterEnum.PatientAge)
			{
				var ageString = vscom.ParameterManager[VSParameterEnum.PatientAge] as string;
				try
				{
					PatientAgeDouble = originalPatientAgeDouble = Convert.ToDouble(ageString, CultureInfo.InvariantCulture);
					// The original and current values are reset together, so a value pushed by the
					// server never counts as a pending change. Below 12 years the group is -1, as in
					// the constructor.
					AgeGroupIndex = originalAgeGroupIndex = AgeGenderChangeable ? (PatientAgeDouble >= 65.0 ? 1 : 0) : -1;
				}
				catch(Exception)
				{}

				NotifyPropertyChanged(() => this.CanApplyChanges);
				NotifyPropertyChanged(() => this.AgeGenderChangeable);
			}
			else if (parEnum == VSParameterEnum.PatientGender)
			{
				var gender = vscom.ParameterManager[VSParameterEnum.PatientGender] as string;
				if (gender != null)
				{
					PatientGenderIndex = originalPatientGenderIndex = gender.ToLower().Contains("female") ? 1 : 0;
				}

				NotifyPropertyChanged(() => this.CanApplyChanges);
			}

			// Parameters is announced for every parameter change, so bindings on the manager
			// refresh.
			NotifyPropertyChanged(() => this.Parameters);
		}

		public bool AgeGenderSupported => device.ParameterVersion == SimPadVersionType.VERSION_AGE_GENDER;

		/// <summary>
		/// For example, a patient aged 0.5 years on a capable device supports age and gender but
		/// cannot change them.
		/// </summary>
		public bool AgeGenderChangeable => AgeGenderSupported && PatientAgeDouble >= 12;

		public string LinkBoxName
		{
			get { return linkBoxName; }
			set
			{
				if(linkBoxName == value)
				{
					return;
				}

				linkBoxName = value;
				NotifyPropertyChanged(() => this.LinkBoxName);
				NotifyPropertyChanged(() => this.CanApplyChanges);
			}
		}

		public bool CanApplyChanges
		{
			get
			{
				// The name must be 1 to 32 characters long, and at least one of name, age group or
				// gender must differ from the value last read from the server. Editing only the
				// age number or its unit does not count as a change.
				if(string.IsNullOrEmpty(linkBoxName))
				{
					return false;
				}

				if (linkBoxName.Length > 32)
				{
					return false;
				}

				if(linkBoxName == originalLinkBoxName && ageGroupIndex == originalAgeGroupIndex && patientGenderIndex == originalPatientGenderIndex)
				{
					return false;
				}

				return true;
			}
		}

		private void ApplyChanges()
		{
			// Each value is sent only when it differs, so unchanged parameters are not written to
			// the server again.
			if (linkBoxName != originalLinkBoxName)
			{
				vscom.ParameterManager.SetOnServer(VSParameterEnum.LinkBoxName, LinkBoxName);
			}

			if(ageGroupIndex != originalAgeGroupIndex)
			{
				// Group 0 sends "-1" and group 1 sends "80" as the age override; any other index
				// sends nothing.
				switch (ageGroupIndex)
				{
					case 0:
						vscom.ParameterManager.SetOnServer(VSParameterEnum.PatientAgeOverride, "-1");
						break;

					case 1:
						vscom.ParameterManager.SetOnServer(VSParameterEnum.PatientAgeOverride, "80");
						break;
				}
			}

			if (patientGenderIndex != originalPatientGenderIndex)
			{
				// Any gender index other than 0 is sent as "female".
				vscom.ParameterManager.SetOnServer(VSParameterEnum.PatientGenderOverride, patientGenderIndex == 0 ? "male" : "female");
			}
		}

		public ICommand ApplyChangesCommand
		{
			get
			{
				// A new command is built each time this property is read.
				return new DelegateCommand(o => ApplyChanges());
			}
		}

		public int AgeGroupIndex
		{
			get { return ageGroupIndex; }
			set
			{
				if(value == ageGroupIndex)
				{
					return;
				}

				ageGroupIndex = value;
				NotifyPropertyChanged(() => this.AgeGroupIndex);
				NotifyPropertyChanged(() => this.CanApplyChanges);
			}
		}

		public string PatientAge
		{
			get { return patientAge.ToString(); }
			set
			{
				// Text that is not an integer keeps the old age and raises the notification again,
				// so the binding shows the old value.
				if(int.TryParse(value, out int age))
				{
					if(patientAge == age)
					{
						return;
					}

					patientAge = age;
					NotifyPropertyChanged(() => this.PatientAge);
					UpdatePatientAgeDouble();
				}
				else
				{
					NotifyPropertyChanged(() => this.PatientAge);
				}
			}
		}

		/// <summary>
		/// Writes the field directly rather than through PatientAgeDouble, so the typed number and
		/// unit are not rounded again; for example, 6 with unit 1 gives 0.5 years.
		/// </summary>
		private void UpdatePatientAgeDouble()
		{
			switch(patientAgeUnitIndex)
			{
				case 0:
					{
						patientAgeDouble = patientAge;
						break;
					}
				case 1:
					{
						patientAgeDouble = patientAge / 12.0;
						break;
					}
				case 2:
					{
						patientAgeDouble = patientAge / 52.0;
						break;
					}
				case 3:
					{
						patientAgeDouble = patientAge / 365.0;
						break;
					}
			}

			NotifyPropertyChanged(() => this.CanApplyChanges);
		}

		public double PatientAgeDouble
		{
			get { return patientAgeDouble; }
			set
			{
				if(patientAgeDouble == value)
				{
					return;
				}

				// Calculate patient age and patientAgeUnitIndex based on patientAgeDouble

				patientAgeDouble = value;
				// For example, 0.5 is above 0.2, which gives 6 months (unit 1). 0.1 gives
				// round(5.2) = 5 weeks, and 0.05 gives round(18.25) = 18 days.
				if (patientAgeDouble > yearsThreshold)
				{
					patientAge = (int)Math.Round(patientAgeDouble);
					patientAgeUnitIndex = 0;
				}
				else if (patientAgeDouble > monthsThreshold)
				{
					patientAge = (int)Math.Round(patientAgeDouble * 12.0);
					patientAgeUnitIndex = 1;
				}
				else if (patientAgeDouble > weeksThreshold)
				{
					patientAge = (int)Math.Round(patientAgeDouble * 52.0);
					patientAgeUnitIndex = 2;
				}
				else
				{
					patientAge = (int)Math.Round(patientAgeDouble * 365.0);
					patientAgeUnitIndex = 3;
				}

				NotifyPropertyChanged(() => this.PatientAge);
				NotifyPropertyChanged(() => this.PatientAgeUnitIndex);
				NotifyPropertyChanged(() => this.CanApplyChanges);
			}
		}

		/// <summary>
		/// Uses the same thresholds and rounding as PatientAgeDouble; for example, 1.5 gives "18
		/// months" and 3.4 gives "3 years".
		/// </summary>
		public static string GetAgeString(double age)
		{
			if (age > yearsThreshold)
			{
				return ((int)Math.Round(age)).ToString() + " years";
			}
			else if (age > monthsThreshold)
			{
				return ((int)Math.Round(age * 12.0)).ToString() + " months";
			}
			else if (age > weeksThreshold)
			{
				return ((int)Math.Round(age * 52.0)).ToString() + " weeks";
			}
			else
			{
				return ((int)Math.Round(age * 365.0)).ToString() + " days";
			}
		}

		public int PatientAgeUnitIndex
		{
			get { return patientAgeUnitIndex; }
			set
			{
				if(patientAgeUnitIndex == value)
				{
					return;
				}

				// Changing the unit keeps the typed number and reads it in the new unit, so 6
				// switched from months to weeks becomes 6/52 years.
				patientAgeUnitIndex = value;
				NotifyPropertyChanged(() => this.PatientAgeUnitIndex);
				UpdatePatientAgeDouble();
			}
		}

		public int PatientGenderIndex
		{
			get
			{
				return patientGenderIndex;
			}
			set
			{
				if(patientGenderIndex == value)
				{
					return;
				}

				patientGenderIndex = value;
				NotifyPropertyChanged(() => this.PatientGenderIndex);
				NotifyPropertyChanged(() => this.CanApplyChanges);
			}
		}

		public VSParameterManager Parameters
		{
			get { return vscom.ParameterManager; }
		}

		public override void Start(CancellationToken token)
		{
			CanGoBack = true;
			IsReadyForNext = true;
			vscom.ParameterManager.ParameterChanged -= ParameterManager_ParameterChanged;
			vscom.ParameterManager.ParameterChanged += ParameterManager_ParameterChanged;
		}

		public override void Stop(StopMethod stopMethod)
		{
			vscom.ParameterManager.ParameterChanged -= ParameterManager_ParameterChanged;
			// Any stop other than Back disconnects from the device.
			if(stopMethod != StopMethod.Back)
			{
				// This just means we go forwards back to the list of devices
				vscom.Disconnect();
			}

			base.Stop(stopMethod);
		}
	}
}
