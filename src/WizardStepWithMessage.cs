/*
 * Base for wizard steps that show a short status message plus a growing details text. SetMessage
 * routes one text to the message, the details or both according to the flag bits. It also logs
 * every text, at error level when the error flag is set and at info level otherwise.
 */
using System;
using ObbeNor.Properties;
using System.Windows;
using Microsoft.Win32;
using Lleap.Simulator.Update.Common;
using System.Linq.Expressions;

namespace ObbeNor
{
  internal abstract class WizardStepWithMessage : WizardStep
  {
    /// <summary>
    /// Static, so SetMessage calls from any step and any thread are serialized, and appended
    /// details lines never interleave.
    /// </summary>
    private static object detailLock = new object();

    private string message;

    public string Message
    {
      get
      {
        return message;
      }
      set
      {
        if (message == value)
        {
          return;
        }
        message = value;
        NotifyPropertyChanged(() => Message);
      }
    }

    private string details;

    public string Details
    {
      get
      {
        return details;
      }
      set
      {
        if (details == value)
        {
          return;
        }
        details = value;
        NotifyPropertyChanged(() => Details);
      }
    }

    public void SetMessage(MessageEnum messageType, string message)
    {
      lock (detailLock)
      {
        // Each target is tested by its own bit mask, so a value carrying several flags updates
        // each matching target.
        if ((messageType & MessageEnum.MessageOnly) == MessageEnum.MessageOnly)
        {
          Message = message;
        }
        if ((messageType & MessageEnum.DetailOnly) == MessageEnum.DetailOnly)
        {
          // Appends on a new line: "A" then "B" gives "A", newline, "B". An empty or null message
          // resets Details to that value.
          if (string.IsNullOrEmpty(Details) || string.IsNullOrEmpty(message))
            Details = message;
          else
            Details = Details + Environment.NewLine + message;
        }
        // Each message is logged exactly once, at error level if the error flag is set and at info
        // level otherwise.
        if ((messageType & MessageEnum.ErrorOnly) == MessageEnum.ErrorOnly)
        {
          Log.Error(message);
        }
        else
        {
          Log.Info(message);
        }
      }
    }
  }
}
