/*
 * Base for the steps that MainViewModel runs. Subclasses supply Title and a cancellable Start, and
 * may override Stop. Each flag raises PropertyChanged only when its value actually changes.
 * CanGoBack and IsReadyForNext also raise their own events, which MainViewModel uses to refresh
 * its buttons, and Next, Back and Retry let a step ask for navigation. Setting ForceNext also sets
 * SkipOnBack and ContinueImmediately, so a forced step advances on its own and is passed over when
 * going back.
 */
using System.Threading;

namespace ObbeNor
{
	public abstract class WizardStep : NotifyPropertyChangedBase
	{
		private bool isFinal;

		private bool isNextApply;

		private string applyText;

		private bool continueImmediately;

		public bool IsFinal
		{
			get
			{
				return isFinal;
			}
			set
			{
				if (isFinal == value)
				{
					return;
				}
				isFinal = value;
				NotifyPropertyChanged(() => IsFinal);
			}
		}

		public bool IsNextApply
		{
			get
			{
				return isNextApply;
			}
			set
			{
				if (isNextApply == value)
				{
					return;
				}
				isNextApply = value;
				NotifyPropertyChanged(() => IsNextApply);
			}
		}

		public string ApplyText
		{
			get
			{
				return applyText;
			}
			set
			{
				if (applyText == value)
				{
					return;
				}
				applyText = value;
				NotifyPropertyChanged(() => ApplyText);
			}
		}

		private bool canGoBack = true;

		public event CanGoBackChangedHandler CanGoBackChanged;

		public bool CanGoBack
		{
			get
			{
				return canGoBack;
			}
			set
			{
				if (canGoBack == value)
				{
					return;
				}
				canGoBack = value;
				// The dedicated event fires before PropertyChanged, so MainViewModel refreshes
				// IsBackEnabled first.
				if (CanGoBackChanged != null)
				{
					CanGoBackChanged(this);
				}
				NotifyPropertyChanged(() => CanGoBack);
			}
		}

		public bool ContinueImmediately
		{
			get
			{
				return continueImmediately;
			}
			set
			{
				if (continueImmediately == value)
				{
					return;
				}
				continueImmediately = value;
				NotifyPropertyChanged(() => ContinueImmediately);
			}
		}

		public event NextEventHandler NextEvent;
		public void Next()
		{
			// The step is marked ready before NextEvent is raised; IsReadyForNextChanged fires
			// first if the step was not already ready.
			IsReadyForNext = true;

			if (NextEvent != null)
			{
				NextEvent(this);
			}
		}

		public event NextEventHandler BackEvent;
		public void Back()
		{
			// Going back re-enables CanGoBack before BackEvent is raised.
			CanGoBack = true;
			if (BackEvent != null)
			{
				BackEvent(this);
			}
		}

		public event RetryEventHandler RetryEvent;
		public void Retry()
		{
			if (RetryEvent != null)
			{
				RetryEvent(this);
			}
		}

		private bool isReadyForNext;
		public event IsReadyForNextChangedHandler IsReadyForNextChanged;
		public bool IsReadyForNext
		{
			get
			{
				return isReadyForNext;
			}
			set
			{
				if (isReadyForNext == value)
				{
					return;
				}
				isReadyForNext = value;
				if (IsReadyForNextChanged != null)
				{
					IsReadyForNextChanged(this);
				}
				NotifyPropertyChanged(() => IsReadyForNext);
			}
		}

		private bool skipOnBack;
		public bool SkipOnBack
		{
			get
			{
				return skipOnBack;
			}
			set
			{
				if (skipOnBack == value)
				{
					return;
				}
				skipOnBack = value;
				NotifyPropertyChanged(() => SkipOnBack);
			}
		}

		private bool forceNext;
		private object forceNextObject;
		public bool ForceNext
		{
			get
			{
				return forceNext;
			}
			set
			{
				if (forceNext == value)
				{
					return;
				}
				forceNext = value;

				// Clearing ForceNext leaves SkipOnBack and ContinueImmediately set.
				if (forceNext)
				{
					SkipOnBack = true;
					ContinueImmediately = true;
				}
				NotifyPropertyChanged(() => ForceNext);
			}
		}

		public object ForceNextObject
		{
			get
			{
				return forceNextObject;
			}
			set
			{
				// There is no equality check here, so every assignment raises PropertyChanged.
				forceNextObject = value;
				NotifyPropertyChanged(() => ForceNextObject);
			}
		}

		public abstract string Title
		{
			get;
		}

		/// <summary>
		/// MainViewModel enqueues this on BackgroundThread, which supplies the token.
		/// </summary>
		public abstract void Start(CancellationToken cancellationToken);

		/// <summary>
		/// MainViewModel calls this with Next, Back or Close when it leaves the step; the default
		/// does nothing.
		/// </summary>
		public virtual void Stop(StopMethod method)
		{
		}
	}
}
