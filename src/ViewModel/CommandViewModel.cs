/*
 * Bundles a required command with a display name and image location for a view; all three are set
 * once in the constructor and cannot be changed from outside the class.
 */
using System;
using System.Windows.Input;

namespace SOLVOVIO.ViewModel {

    // Wraps a command together with its display name and image

    internal class CommandViewModel : ViewModelBase {
        public CommandViewModel(string displayName, Uri imagePath, ICommand command) {
            // Only the command is checked, so Command is never null afterwards, while the name and
            // image may be null.
            if (command == null)
                throw new ArgumentNullException("command");

            base.DisplayName = displayName;
            this.Command = command;
            this.ImagePath = imagePath;
        }

        public ICommand Command {
            get;
            private set;
        }

        public Uri ImagePath {
            get;
            private set;
        }
    }
}
