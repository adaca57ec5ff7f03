/*
 * Shows the wizard's closing message and offers two commands that open the log file or its folder
 * through Process.Start. Like the error step, it is ready for Next as soon as Start runs.
 */
using ObbeNor.Properties;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Input;

namespace ObbeNor
{
    class FinalViewModel : WizardStep
    {
        string message;

        public override string Title { get { return Localization.Translate("Finished"); } }

        public string Message
        {
            get { return message; }
        }

        public FinalViewModel(string message)
        {
            this.message = message;
        }

        public override void Start(CancellationToken token)
        {
            IsReadyForNext = true;
        }

        public string LogFileName { get { return Path.GetFileName(Log.FilePath); } }

        private void OpenLogFile()
        {
            Process.Start(Log.FilePath);
        }

        public ICommand OpenLogFileCommand
        {
            get
            {
                // Each read of the property builds a new command with no predicate, so the command
                // is always enabled.
                return new DelegateCommand((o) => OpenLogFile(), null);
            }
        }

        private void OpenLogFolder()
        {
            // Passes the log's directory rather than the file, so the folder opens instead of the
            // log itself.
            Process.Start(Path.GetDirectoryName(Log.FilePath));
        }

        public ICommand OpenLogFolderCommand
        {
            get
            {
                return new DelegateCommand((o) => OpenLogFolder(), null);
            }
        }
    }
}
