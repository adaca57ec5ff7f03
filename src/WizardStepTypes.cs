using System;
using System.Windows;
using System.Windows.Controls;

namespace ObbeNor
{
    /// <summary>
    /// Refresh shares Next, so handlers treat a refresh as a forward move.
    /// </summary>
    public enum StopMethod
    {
        Back,  // Back button
        Next,  // Next, Refresh buttons
        Close, // Close
        NotChosen, // the step was left without a choice of the user
    }

    /// <summary>
    /// Message type
    /// </summary>
    [Flags]
    public enum MessageEnum
    {
        /// <summary>
        /// Each base member is one bit; the combined members are unions of these bits.
        /// </summary>
        MessageOnly = 1,
        DetailOnly = 2,
        ErrorOnly = 4,
        /// <summary>
        /// Message is 3, MessageOnly with DetailOnly, and Error is 7, all three bits. Tests should
        /// use HasFlag rather than equality.
        /// </summary>
        Message = 3,
        Error = 7,
        /// <summary>
        /// Detail equals DetailOnly, both 2, so the two names are interchangeable and print the
        /// same.
        /// </summary>
        Detail = 2,
    }

    public delegate void SetMessageDelegate(MessageEnum type, string message);
    public delegate void CanGoBackChangedHandler(WizardStep sender);
    public delegate void IsReadyForNextChangedHandler(WizardStep sender);
    public delegate void RetryEventHandler(WizardStep sender);
    public delegate void NextEventHandler(WizardStep sender);
}
