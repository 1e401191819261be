/*
 * Drives the function-assignment flow by turning each step into a WizardNavigationResult that
 * names the next page, sometimes with Prism navigation parameters. StartFunctionAssignment stores
 * the AssignFunctionData that later steps read. FinishFunctionAssignment, NoFunctionsAvailable and
 * a non-retry cancel clear that data again. One instance therefore holds the state of a single
 * flow at a time, and AddFunction only works between a start and the next reset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Controls.Functions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Models.DTO;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.Wizard
{
    /// <inheritdoc />
    public class AssignFunctionWizard : IAssignFunctionWizard
    {
        /// <inheritdoc />
        public AssignFunctionData AssignFunctionData { get; private set; }

        /// <inheritdoc />
        public WizardNavigationResult AddFunction(IEnumerable<FunctionViewModel> alreadyAssignedFunctions)
        {
            // The selected finger's enum member name is the resource key for its localized name,
            // which is inserted into the list title format; this needs AssignFunctionData to be
            // set and SelectedFinger to hold a value, otherwise the dereference or .Value throws.
            string title = string.Format(
                    CultureInfo.CurrentCulture,
                    Translations.AssignFunctionListTitle,
                    Translations.ResourceManager.GetString(AssignFunctionData.SelectedFinger.Value.ToString(), CultureInfo.CurrentCulture));

            // The list page receives the title, the user's id and the functions already assigned,
            // under these exact keys.
            var navigationParameters = new NavigationParameters
            {
                { "TitleText", title },
                { "CurrentUser", AssignFunctionData.UserId },
                { "AssignedFunctions", alreadyAssignedFunctions },
            };

            return new WizardNavigationResult("AssignFunctionsListPage", navigationParameters);
        }

        /// <inheritdoc />
        public WizardNavigationResult AssignedFunctions(bool success)
        {
            // Only the result page is chosen here; the stored data stays, so finish or cancel can
            // still follow.
            if (success is false)
            {
                return new WizardNavigationResult("AssignFunctionFailedPage");
            }

            return new WizardNavigationResult("AssignFunctionSuccessPage");
        }

        /// <inheritdoc />
        public WizardNavigationResult AssignFunctions(FingerDTO fingerDTO)
        {
            var navigationParameters = new NavigationParameters
            {
                { "SelectedAccessProperty", fingerDTO },
            };

            return new WizardNavigationResult("AssignedFunctionsPage", navigationParameters);
        }

        /// <inheritdoc />
        public WizardNavigationResult CancelFunctionAssignment(bool retry)
        {
            // Without retry the data is cleared and the leading "/" makes an absolute Prism
            // navigation that rebuilds the stack on the dashboard's user overview tab; with retry,
            // "../" just goes back one page and the data is kept for another attempt.
            if (retry is false)
            {
                Reset();

                return new WizardNavigationResult("/DashboardMainPage?selectedTab=UserOverviewPage");
            }

            return new WizardNavigationResult("../");
        }

        /// <inheritdoc />
        public WizardNavigationResult FinishFunctionAssignment()
        {
            Reset();

            return new WizardNavigationResult("/DashboardMainPage?selectedTab=UserOverviewPage");
        }

        /// <inheritdoc />
        public WizardNavigationResult NoFunctionsAvailable()
        {
            Reset();

            return new WizardNavigationResult("AssignFunctionEmptyPage");
        }

        /// <inheritdoc />
        public WizardNavigationResult StartFunctionAssignment(AssignFunctionData assignFunctionData)
        {
            // Null is rejected up front, and any data from an earlier flow is replaced.
            AssignFunctionData = assignFunctionData ?? throw new ArgumentNullException(nameof(assignFunctionData));

            return new WizardNavigationResult("AssignFunctionInformationPage");
        }

        private void Reset()
        {
            AssignFunctionData = null;
        }
    }
}
