/*
 * Defines a simple link record and a configuration holding the link lists for two pages.
 * ExternalLinkConfiguration requires both lists at construction. It exposes them with private
 * setters, so changing links means building a new instance.
 */
using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Mobile.Core.ExternalLinks
{
    public class ExternalLink
    {
        public string Title { get; set; }
        public string Link { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// Leaves Title, Link and Icon null until they are set.
        /// </summary>
        public ExternalLink()
        {

        }

        public ExternalLink(string title, string link, string icon)
        {
            Title = title;
            Link = link;
            Icon = icon;
        }
    }

    public class ExternalLinkConfiguration
    {
        public IEnumerable<ExternalLink> SettingsPageLinks { get; private set; }
        public IEnumerable<ExternalLink> AboutUsPageLinks { get; private set; }

        /// <summary>
        /// Null lists throw ArgumentNullException, but empty lists are accepted.
        /// </summary>
        public ExternalLinkConfiguration(IEnumerable<ExternalLink> settingsPageLinks, IEnumerable<ExternalLink> aboutUsPageLinks)
        {
            SettingsPageLinks = settingsPageLinks ?? throw new ArgumentNullException(nameof(settingsPageLinks));
            AboutUsPageLinks = aboutUsPageLinks ?? throw new ArgumentNullException(nameof(aboutUsPageLinks));
        }
    }
}
