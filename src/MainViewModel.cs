/*
 * Drives a wizard. StateMachine chooses each WizardStep from the current step and the stack of
 * visited steps, and each step's Start runs on the shared BackgroundThread. backSteps holds every
 * started step with the current one on top: NextStep pushes onto it, and BackStep pops, passing
 * over steps marked SkipOnBack. Step events for next, back, retry and state changes are routed
 * back here. The Next, Back and Close commands, together with IsNextEnabled, IsBackEnabled,
 * NextText and Title, feed the window's bindings. A failure while advancing or inside a step
 * replaces the current step with the error step from StateMachine.GetError.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Input;
using System.Collections.Generic;
using Lleap.Simulator.Update.Library;
using ObbeNor.Properties;

using OmegaLLElementWarnings = Lleap.Simulator.Update.Common.Element.Warnings;
using OmegaLLElementAvailability = Lleap.Simulator.Update.Common.Element.Availability;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;

namespace ObbeNor
{
	internal class MainViewModel : NotifyPropertyChangedBase
	{
		/// <summary>
		/// Built anew on every read; no change notification is raised for it.
		/// </summary>
		public string WindowTitle => AppTools.ProgramName + " - " + AppTools.ProgramVersion;

		private readonly LleapEventHubHandlerService _lleapEventHubHandlerService;

		public MainViewModel(LleapEventHubHandlerService lleapEventHubHandlerService)
		{
			_lleapEventHubHandlerService = lleapEventHubHandlerService;
		}

		//---------------------------------------------------------------

		private Stack<WizardStep> backSteps = new Stack<WizardStep>();

		/// <summary>
		/// Called once the window has loaded and again on a step's Retry. It clears the history,
		/// then asks StateMachine for the step that follows a null current step, so the wizard
		/// starts from the beginning. It always returns true.
		/// </summary>
		public bool Start()
		{
			Log.Info(AboutViewModel.GetFullDescription());

			// A retry calls Start again; the handler is taken off first so it is added once.
			BackgroundThread.Instance.PropertyChanged -= BackgroundThread_PropertyChanged;
			BackgroundThread.Instance.PropertyChanged += BackgroundThread_PropertyChanged;

			backSteps.Clear();
			CurrentStep = null;
			NextStep();

			return true;
		}

		private void BackgroundThread_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Background activity gates both buttons, so both are re-evaluated.
			NotifyPropertyChanged(() => IsNextEnabled);
			NotifyPropertyChanged(() => IsBackEnabled);
		}

		public BackgroundThread BackgroundThread
		{
			get
			{
				return BackgroundThread.Instance;
			}
		}

		//---------------------------------------------------------------

		private void NextStep()
		{
			// Advancing is refused while a step's background work is still running.
			if (BackgroundThread.Instance.IsRunning)
			{
				MessageBox.Show(Resources.Warning_CannotGoBackProcessRunning);
				return;
			}

			// Snapshot so that a failure below can restore the history. A Stack copy enumerates
			// from the top and pushes, so the copy is reversed: for A,B,C with C on top, the copy
			// has A on top.
			var oldBackSteps = new Stack<WizardStep>(backSteps);
			try
			{
				// 0. stop current step
				if (CurrentStep != null)
				{
					// The current step is stopped with StopMethod.Next before the next one is
					// chosen.
					currentStep.Stop(StopMethod.Next);
				}

				// 1. get next step
				var nextStep = StateMachine.GetNextStep(CurrentStep, backSteps, _lleapEventHubHandlerService);

				// A null result means the sequence has ended. History is cleared and StateMachine
				// is asked again from a null step, which restarts the wizard. The snapshot is
				// cleared too, so a later failure cannot restore the finished history.
				if (nextStep == null)
				{
					backSteps.Clear();
					oldBackSteps.Clear();

					CurrentStep = null;
					nextStep = StateMachine.GetNextStep(CurrentStep, backSteps, _lleapEventHubHandlerService);
				}

				// 2. start next
				StartStep(nextStep);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "MainViewModel.NextStep() failed");

				// Copying the reversed snapshot reverses it again, so C is back on top before the
				// error step is pushed above it.
				backSteps = new Stack<WizardStep>(oldBackSteps);
				StartStep(StateMachine.GetError(ex, Resources.Warning_Title_Exception, Resources.Warning_PleaseRestartOrContactSupport));
			}
		}

		/// <summary>
		/// Every started step is pushed, error steps included, so Back can return to it.
		/// </summary>
		private void StartStep(WizardStep nextStep)
		{
			backSteps.Push(nextStep);
			CurrentStep = nextStep;
			StartCurrentStep(false);
		}

		//---------------------------------------------------------------

		private void StartCurrentStep(bool isBackStep = false)
		{
			// unregister old event handlers
			CurrentStep.IsReadyForNextChanged -= CurrentStep_IsReadyForNextChanged;
			// Removing each handler before adding it keeps it attached only once when the same
			// step is started again after Back.
			CurrentStep.CanGoBackChanged -= CurrentStep_CanGoBackChanged;
			CurrentStep.NextEvent -= CurrentStep_NextEvent;
			CurrentStep.RetryEvent -= CurrentStep_RetryEvent;
			CurrentStep.BackEvent -= CurrentStep_BackEvent;
			// Readiness is reset on each start, so Next stays disabled until the step sets
			// IsReadyForNext again.
			CurrentStep.IsReadyForNext = false;

			// register new event handlers
			CurrentStep.IsReadyForNextChanged += CurrentStep_IsReadyForNextChanged;
			CurrentStep.CanGoBackChanged += CurrentStep_CanGoBackChanged;
			CurrentStep.NextEvent += CurrentStep_NextEvent;
			CurrentStep.RetryEvent += CurrentStep_RetryEvent;
			CurrentStep.BackEvent += CurrentStep_BackEvent;

			// run background process of wizard step
			BackgroundThread.Instance.Enqueue(CurrentStep.Start, (wasCanceled, ex) =>
			{
				// When a step throws, the error step is started; the cancel and auto-advance
				// checks below then run against that error step as CurrentStep.
				if (ex != null)
				{
					Log.Error(ex, "Exception in wizard step");
					StartStep(StateMachine.GetError(ex, Resources.Warning_Title_Exception, Resources.Warning_PleaseRestartOrContactSupport));
				}

				if (wasCanceled)
				{
					MessageBox.Show(Resources.Warning_RunningWasCancelled);
				}
				else
				{
					if (isBackStep)
					{
						// we do not skip back steps going backwards
					}
					else
					{
						// Setting ForceNext also sets ContinueImmediately, so either flag makes a
						// step advance on its own as soon as Start finishes. Steps entered by
						// going back never advance this way, so Back does not bounce forward
						// again.
						if (CurrentStep.ForceNext || CurrentStep.ContinueImmediately)
						{
							NextStep();
						}
					}
				}
			});
		}

		//---------------------------------------------------------------

		private void CurrentStep_NextEvent(WizardStep sender)
		{
			NextStep();
		}

		private void CurrentStep_BackEvent(WizardStep sender)
		{
			Back();
		}

		private void CurrentStep_RetryEvent(WizardStep sender)
		{
			// Retry restarts the whole wizard through Start, not just the current step.
			Start();
		}

		private void CurrentStep_IsReadyForNextChanged(WizardStep sender)
		{
			NotifyPropertyChanged(() => IsNextEnabled);
		}

		private void CurrentStep_CanGoBackChanged(WizardStep sender)
		{
			NotifyPropertyChanged(() => IsBackEnabled);
		}

		//---------------------------------------------------------------

		private void BackStep()
		{
			// Any running background work is cancelled before the step is left.
			BackgroundThread.Instance.Cancel();

			// With at most one step in the history there is nothing to return to, and CurrentStep
			// becomes null.
			if (backSteps.Count > 1)
			{
				CurrentStep.Stop(StopMethod.Back);
				backSteps.Pop();
				var nextStep = backSteps.Peek();
				// The bottom entry is kept even when it is marked SkipOnBack. Example: for A, B
				// (skip), C with C on top, C is popped, B is passed over and A becomes current.
				while (nextStep.SkipOnBack && backSteps.Count > 1)
				{
					backSteps.Pop();
					nextStep = backSteps.Peek();
				}

				CurrentStep = nextStep;
				// isBackStep true keeps a ContinueImmediately step from moving forward again.
				StartCurrentStep(true);
			}
			else
			{
				CurrentStep = null;
			}
		}

		//---------------------------------------------------------------

		private WizardStep currentStep;
		public WizardStep CurrentStep
		{
			get
			{
				return currentStep;
			}
			set
			{
				// Assigning the same step changes nothing; a different step refreshes all five
				// properties that depend on it.
				if (currentStep == value)
				{
					return;
				}
				currentStep = value;

				NotifyPropertyChanged(() => IsBackEnabled);
				NotifyPropertyChanged(() => IsNextEnabled);
				NotifyPropertyChanged(() => CurrentStep);
				NotifyPropertyChanged(() => NextText);
				NotifyPropertyChanged(() => Title);
			}
		}

		public string Title
		{
			get
			{
				if (currentStep == null)
				{
					return null;
				}
				return currentStep.Title;
			}
		}

		public string NextText
		{
			get
			{
				// A final step shows Close. An apply step shows its ApplyText, or the default
				// Apply text when that is null. Anything else, including no step at all, shows
				// Next.
				if (CurrentStep != null)
				{
					if (CurrentStep.IsFinal)
					{
						return Resources.Button_Close;
					}
					else if (CurrentStep.IsNextApply)
					{
						if (CurrentStep.ApplyText != null)
						{
							return CurrentStep.ApplyText;
						}
						else
						{
							return Resources.Button_Apply;
						}
					}
				}

				return Resources.Button_Next;
			}
		}

		//---------------------------------------------------------------

		private bool IsFinal
		{
			get
			{
				return (CurrentStep != null && CurrentStep.IsFinal);
			}
		}

		public bool IsNextEnabled
		{
			get
			{
				// Running background work or no step disables Next; a final step enables it
				// because Next then closes the window; otherwise the step's readiness decides.
				if (BackgroundThread.Instance.IsRunning)
				{
					return false;
				}
				if (CurrentStep == null)
				{
					return false;
				}
				if (CurrentStep.IsFinal)
				{
					return true;
				}
				if (CurrentStep.IsReadyForNext)
				{
					return true;
				}
				return false;
			}
		}

		public bool IsBackEnabled
		{
			get
			{
				if (CurrentStep == null)
				{
					return false;
				}
				if (CurrentStep.IsFinal)
				{
					return false;
				}
				if (!CurrentStep.CanGoBack)
				{
					return false;
				}
				// Back also needs at least one earlier step below the current one in the history.
				return (backSteps.Count > 1);
			}
		}

		private void Next()
		{
			// On a final step, Next closes the window instead of advancing.
			if (IsFinal)
			{
				Close();
			}
			else
			{
				NextStep();
			}
		}

		private void Back()
		{
			BackStep();
		}

		private void Close()
		{
			Closing();
			if (Application.Current != null)
			{
				// Closing runs first, so the step is stopped and background work cancelled before
				// the window closes.
				Application.Current.MainWindow.Close();
			}
		}

		/// <summary>
		/// Stops the current step with StopMethod.Close and cancels background work; it always
		/// returns true.
		/// </summary>
		public bool Closing()
		{
			if (CurrentStep != null)
			{
				CurrentStep.Stop(StopMethod.Close);
			}
			if (BackgroundThread != null)
			{
				BackgroundThread.Cancel();
			}
			return true;
		}

		//---------------------------------------------------------------

		public ICommand NextCommand { get { return new DelegateCommand(o => Next()); } }
		/// <summary>
		/// Each read of a command property creates a new DelegateCommand.
		/// </summary>
		public ICommand BackCommand { get { return new DelegateCommand(o => Back()); } }
		public ICommand CloseCommand { get { return new DelegateCommand(o => Close()); } }
	}
}
