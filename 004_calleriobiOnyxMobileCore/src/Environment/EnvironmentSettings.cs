/*
 * Groups the per-environment configuration sections and registers each non-null one with the Prism
 * container. A registration does not bind the instance seen at registration time. Each factory
 * resolves IEnvironmentSettingsManager and looks the section up by runtime type in
 * CurrentEnvironmentSettings. A resolve therefore returns whichever settings are current when the
 * factory runs.
 */
using Prism.Ioc;
using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Mobile.Core.Environment
{
    public class EnvironmentSettings
    {
        public DataAccessConfiguration DataAccessConfiguration { get; set; }
        public B2CConfiguration B2CConfiguration { get; set; }
        public NavigationConfiguration NavigationConfiguration { get; set; }
        public TestConfiguration TestConfiguration { get; set; }
        public AlexaConfiguration AlexaConfiguration { get; set; }
        public CertPinningConfiguration CertPinningConfiguration { get; set; }

        /// <summary>
        /// Builds a fresh list on each call so callers can modify it. Null sections are removed, so
        /// a missing section such as AlexaConfiguration simply gets no registration.
        /// </summary>
        public List<object> GetListOfAllObjectsNotNull()
        {
            var configurations = new List<object>
            {
                B2CConfiguration,
                DataAccessConfiguration,
                NavigationConfiguration,
                TestConfiguration,
                AlexaConfiguration,
                CertPinningConfiguration
            };

            configurations.RemoveAll(x => x == null);
            return configurations;
        }

        /// <summary>
        /// The set of registered types comes from this instance, but lookups go to the current
        /// settings. If those lack a registered type, resolving that type throws from
        /// GetObjectByType.
        /// </summary>
        public void RegisterObjects(IContainerRegistry containerRegistry)
        {
            GetListOfAllObjectsNotNull().ForEach(x =>
            {
                containerRegistry.Register(x.GetType(), c => c.Resolve<IEnvironmentSettingsManager>().CurrentEnvironmentSettings.GetObjectByType(x.GetType()));
            });
        }

        /// <summary>
        /// Matches the exact runtime type, not base or assignable types, and returns the first hit.
        /// It throws ArgumentOutOfRangeException when the section is absent.
        /// </summary>
        private object GetObjectByType(Type type)
        {
            foreach (var item in GetListOfAllObjectsNotNull())
            {
                if (item.GetType() == type)
                {
                    return item;
                }
            }

            throw new ArgumentOutOfRangeException($"No object of type {type.FullName} found");
        }
    }
}
