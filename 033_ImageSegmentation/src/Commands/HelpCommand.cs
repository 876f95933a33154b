/*
 * Opens the help page address given at construction by passing it to Process.Start whenever the
 * command executes.
 */
using System.Diagnostics;

namespace ImageSegmentation.Commands
{
    public class HelpCommand : CommandBase
    {

        private string _helpPageURL;

        public HelpCommand(string helpPageURL)
        {
            _helpPageURL = helpPageURL;
        }
        public override void Execute(object parameter)
        {
            Process.Start(_helpPageURL);
        }
    }
}
