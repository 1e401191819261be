/*
 * Holds one external link for display in settings, paired with a command that the code building it
 * sets afterwards. The link is fixed at construction and must not be null.
 */
using callerio.biOnyx.Mobile.Core.ExternalLinks;
using Prism.Mvvm;
using System;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Settings
{
    public class LinkViewModel : BindableBase
    {
        #region Private Fields
        private ICommand goToCommand;
        #endregion

        #region Public Properties
        public ExternalLink ExternalLink { get; }

        public ICommand GoToCommand
        {
            get => goToCommand;
            // SetProperty raises a change notification only when the new command differs, so bound
            // views pick up a command assigned after construction.
            set => SetProperty(ref goToCommand, value);
        }
        #endregion

        #region Constructor
        public LinkViewModel(ExternalLink externalLink)
        {
            ExternalLink = externalLink ?? throw new ArgumentNullException(nameof(externalLink));
        }
        #endregion
    }
}
