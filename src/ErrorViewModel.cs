/*
 * Holds an error page for the wizard. It keeps a short message, plus a details text that joins the
 * message, any extra details, a pointer to the log file and the exception's full text, with a
 * blank line between blocks. The step is ready for Next as soon as it starts.
 */
using Zalrevel.Events.Models;
using System;
using System.Threading;

namespace ObbeNor
{
    class ErrorViewModel : WizardStep
    {
        private string message;
        private string details;
        public override string Title { get { return Localization.Translate("Error"); } }

        public string Message
        {
            get { return message; }
        }

        public string Details
        {
            get { return details; }
        }

        public ErrorViewModel(Exception ex, string message, string details)
        {
            this.message = message;
            // With null details and a null ex, the text is just the message followed by the
            // log-file line.
            this.details = message + (details != null ? "\n\n" + details : "")
                + string.Format("\n\nPlease see the log file for more details: '{0}'", Log.FilePath)
                + (ex != null ? "\n\n" + ex.ToString() : "");
        }

        public override void Start(CancellationToken token)
        {
            IsReadyForNext = true;
        }
    }
}
