/*
 * Supplies the about page with the app's version text and a list of external links, each bound to
 * a command that opens its address through the runtime platform. The version text is read once in
 * the constructor, while the links are rebuilt from the configuration each time the page is
 * navigated to.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.ExternalLinks;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Mobile.Views.Settings.AboutUs
{
	public class AboutUsPageViewModel : PageViewModel
	{
		#region Fields

		private readonly ExternalLinkConfiguration externalLinksConfiguration;
		private readonly IRuntimePlatform runtimePlatform;

		private IEnumerable<LinkViewModel> externalLinks;

		#endregion

		#region Properties

		public IEnumerable<LinkViewModel> ExternalLinks
		{
			get => this.externalLinks;
			set => this.SetProperty(ref this.externalLinks, value);
		}

		public string ApplicationVersionInfo { get; }

		#endregion

		#region Constructor

		public AboutUsPageViewModel(
			IBaseServices baseServices,
			IApplicationInfo applicationInfo,
			ExternalLinkConfiguration externalLinkConfiguration,
			IRuntimePlatform runtimePlatform) : base(baseServices)
		{
			// Runs before the null checks below, so a null applicationInfo throws first.
			this.ApplicationVersionInfo = this.GetAppVersionInfo(applicationInfo);
			this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
			this.externalLinksConfiguration = externalLinkConfiguration ?? throw new ArgumentNullException(nameof(externalLinkConfiguration));
		}

		#endregion

		#region Navigating

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

			// Select is deferred, so new LinkViewModel instances and commands are created whenever
			// ExternalLinks is enumerated.
			this.ExternalLinks = this.externalLinksConfiguration.AboutUsPageLinks
				.Select(link => new LinkViewModel(link)
				{
					GoToCommand = this.CreateCommand(() => this.runtimePlatform.OpenUriAsync(link.Link))
				});
		}

		private string GetAppVersionInfo(IApplicationInfo appInfo)
		{
			if (appInfo is null)
				throw new ArgumentNullException(nameof(appInfo));

			// A null version text becomes an empty string.
			return appInfo.AppVersionAndBuildInfoText ?? "";
		}

		#endregion
	}
}
