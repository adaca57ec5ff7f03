/*
 * Tests WizardStepWithMessage through a do-nothing subclass: how ForceNext sets the skip flags,
 * the event order of Next and Back, how SetMessage flags route text, and the details
 * StateMachine.GetError builds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace ObbeNor.Tests
{
	public class WizardStepTests
	{
		private class Step : WizardStepWithMessage
		{
			public override string Title => "Step";

			public override void Start(CancellationToken cancellationToken)
			{
			}
		}

		[Fact]
		public void ForceNextAlsoSkipsOnBackAndContinuesAndClearingItKeepsBoth()
		{
			var step = new Step();

			step.ForceNext = true;
			Assert.True(step.SkipOnBack && step.ContinueImmediately);

			// Clearing ForceNext does not reset the two flags it set.
			step.ForceNext = false;
			Assert.True(step.SkipOnBack && step.ContinueImmediately);
		}

		[Fact]
		public void NextAndBackSetTheirStateBeforeTheWizardHears()
		{
			// CanGoBack is made false before any handler is attached, so Back's change to true is
			// heard and this setup is not.
			var step = new Step { CanGoBack = false };
			var heard = new List<string>();
			step.PropertyChanged += (sender, e) => heard.Add(e.PropertyName);
			step.IsReadyForNextChanged += sender => heard.Add("ready " + sender.IsReadyForNext);
			step.CanGoBackChanged += sender => heard.Add("back " + sender.CanGoBack);
			step.NextEvent += sender => heard.Add("next");
			step.BackEvent += sender => heard.Add("went back");

			step.Next();
			step.Back();

			// Each move sets its property and raises its specific changed event, then
			// PropertyChanged, and only then NextEvent or BackEvent.
			Assert.Equal(new[] { "ready True", "IsReadyForNext", "next", "back True", "CanGoBack", "went back" }, heard);
		}

		[Fact]
		public void SetMessageFlagsChooseMessageDetailsAndTheErrorLog()
		{
			var step = new Step();
			Tools.IsError = false;

			// The Message flag fills both Message and Details, DetailOnly fills only Details, and
			// MessageOnly fills only Message.
			step.SetMessage(MessageEnum.Message, "first");
			step.SetMessage(MessageEnum.DetailOnly, "second");
			step.SetMessage(MessageEnum.MessageOnly, "third");
			Assert.False(Tools.IsError);

			Assert.Equal("third", step.Message);
			Assert.Equal("first" + Environment.NewLine + "second", step.Details);

			step.SetMessage(MessageEnum.Error, "failed");
			Assert.True(Tools.IsError);
			Assert.Equal("failed", step.Message);
			Assert.EndsWith(Environment.NewLine + "failed", step.Details);

			step.SetMessage(MessageEnum.Detail, "");
			Assert.Equal("", step.Details);
		}

		[Fact]
		public void ErrorDetailsHoldTheMessageDetailsLogFileAndException()
		{
			var error = (ErrorViewModel)StateMachine.GetError(new InvalidOperationException("broken"), "It failed", "While testing");

			Assert.True(error.IsFinal);
			Assert.Equal("It failed", error.Message);
			// Details joins the message, the context, the log path and the exception text with
			// blank lines made of \n, not Environment.NewLine.
			Assert.StartsWith("It failed\n\nWhile testing\n\nPlease see the log file for more details: '" + Log.FilePath + "'\n\nSystem.InvalidOperationException: broken", error.Details);
		}
	}
}
