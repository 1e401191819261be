/*
 * Connects UserOverviewPage to its XAML and supplies static accessors that walk from a
 * UserOverviewPageViewModel to the values the page shows or edits. __InitComponentRuntime loads
 * the page's XAML and then looks up the element named "Instance". Each value path has a getter,
 * which returns the value paired with a flag that is true only when every link of the path was
 * non-null. Some paths also have a setter that follows the same links and writes only when all of
 * them exist, plus object-returning helpers that expose each step of the path: the view model,
 * then TabHeaderViewModel or FilteredUsersViewModel, then Location. The paths go through
 * TabHeaderViewModel, through FilteredUsersViewModel, or straight to a property of the page view
 * model. Every helper is static and keeps no state, so its result depends only on the view model
 * passed in.
 */
namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.UserOverview
{
    using System.Runtime.CompilerServices;
    using global::Xamarin.Forms;
    
    
    public partial class UserOverviewPage : global::callerio.biOnyx.Mobile.Common.Pages.BasePage
    {
        
        /// <summary>
        /// Typed as BasePage and filled only by __InitComponentRuntime from the element named
        /// "Instance". Until that method runs, it holds null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::callerio.biOnyx.Mobile.Common.Pages.BasePage Instance;
        
        /// <summary>
        /// Must run before anything reads Instance. It first builds the page from its XAML and only
        /// then resolves the named element.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(UserOverviewPage));
            // The lookup searches the name scope that LoadFromXaml has just populated. If these
            // two lines were swapped, the search would run before any named element was
            // registered.
            this.Instance = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::callerio.biOnyx.Mobile.Common.Pages.BasePage>(this, "Instance");
        }

        private sealed partial class ait
        {
            /// <summary>
            /// Untyped slots, one object per element. This part of ait sets neither their count nor
            /// their contents.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Typed as the concrete UserOverviewPage rather than BasePage, so members declared on
            /// this page are reachable through it.
            /// </summary>
            internal UserOverviewPage root;
        }
        
        /// <summary>
        /// Reads TabHeaderViewModel.AccountInformationBackgroundColor. It returns (colour, true)
        /// only when both the view model and its header are non-null. Otherwise it returns
        /// default((Color, bool)), whose flag is false. Callers must test the flag, not the colour,
        /// to tell a missing header from a real value.
        /// </summary>
        private static (global::Xamarin.Forms.Color, bool) mfd(UserOverviewPageViewModel viewModel) {
            // The parameter already has this type, so elm is the same reference as viewModel.
            // Testing viewModel for null therefore also guards every use of elm below.
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = (elm.TabHeaderViewModel);
                // Comparing a reference type with its default is a null check. A null header skips
                // the return and falls through to the default tuple.
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    return (tabHeaderViewModel.AccountInformationBackgroundColor, true);
                }
            }
            return default((global::Xamarin.Forms.Color, bool));
        }
        
        /// <summary>
        /// Write counterpart of mfd. It follows the same view model → TabHeaderViewModel path and
        /// assigns the colour only when both links exist. With a null view model or a null header
        /// it returns without effect and reports nothing, unlike the getter's flag.
        /// </summary>
        private static void mfe(UserOverviewPageViewModel viewModel, global::Xamarin.Forms.Color value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                // The explicit cast repeats the type elm already has and narrows nothing further.
                var tabHeaderViewModel = ((UserOverviewPageViewModel)elm).TabHeaderViewModel;
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    tabHeaderViewModel.AccountInformationBackgroundColor = value;
                }
            }
        }
        
        /// <summary>
        /// Returns the first step of the background-colour path, the view model itself, typed as
        /// object. The same shape recurs in mfj, mfn, mfq and the other single-line helpers below.
        /// </summary>
        private static object mff(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Returns the second step, TabHeaderViewModel. Unlike the tuple getters it has no null
        /// check, so a null viewModel throws NullReferenceException here, while a null header is
        /// simply returned as null.
        /// </summary>
        private static object mfg(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel;
        }
        
        /// <summary>
        /// Same shape as mfd for the bool AccountInformationIsTabBannerVisible. Because
        /// default((bool, bool)) is (false, false), a missing header and a hidden banner both put
        /// false in the first slot. Only the second slot tells them apart: a hidden banner on a
        /// present header gives (false, true).
        /// </summary>
        private static (bool, bool) mfh(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = (elm.TabHeaderViewModel);
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    return (tabHeaderViewModel.AccountInformationIsTabBannerVisible, true);
                }
            }
            return default((bool, bool));
        }
        
        /// <summary>
        /// Sets AccountInformationIsTabBannerVisible through the header. A null view model or a
        /// null header makes the call a silent no-op.
        /// </summary>
        private static void mfi(UserOverviewPageViewModel viewModel, bool value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = ((UserOverviewPageViewModel)elm).TabHeaderViewModel;
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    tabHeaderViewModel.AccountInformationIsTabBannerVisible = value;
                }
            }
        }
        
        /// <summary>
        /// Step helpers for the banner-visibility path: the view model here, then its header in
        /// mfk.
        /// </summary>
        private static object mfj(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Dereferences viewModel without a check, so it requires a non-null view model.
        /// </summary>
        private static object mfk(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel;
        }
        
        /// <summary>
        /// Reads AccountInformationTabBannerImageSource. When the header is present but its image
        /// source is null, the result is (null, true), which the flag distinguishes from the
        /// unresolved (null, false).
        /// </summary>
        private static (global::Xamarin.Forms.ImageSource, bool) mfl(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = (elm.TabHeaderViewModel);
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    return (tabHeaderViewModel.AccountInformationTabBannerImageSource, true);
                }
            }
            return default((global::Xamarin.Forms.ImageSource, bool));
        }
        
        /// <summary>
        /// Passes value, null included, straight to the header's image property whenever the view
        /// model and header both exist.
        /// </summary>
        private static void mfm(UserOverviewPageViewModel viewModel, global::Xamarin.Forms.ImageSource value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = ((UserOverviewPageViewModel)elm).TabHeaderViewModel;
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    tabHeaderViewModel.AccountInformationTabBannerImageSource = value;
                }
            }
        }
        
        /// <summary>
        /// First and second steps of the banner-image path, returned as object.
        /// </summary>
        private static object mfn(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mfo(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel;
        }
        
        /// <summary>
        /// Reads AccountInformationBannerTappedCommand. No setter for this path appears here, so
        /// through these helpers the command can only be read.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, bool) mfp(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = (elm.TabHeaderViewModel);
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    return (tabHeaderViewModel.AccountInformationBannerTappedCommand, true);
                }
            }
            return default((global::System.Windows.Input.ICommand, bool));
        }
        
        /// <summary>
        /// Step helpers for the tapped-command path, with the same non-null requirement on
        /// viewModel in mfr.
        /// </summary>
        private static object mfq(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mfr(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel;
        }
        
        /// <summary>
        /// Reads AccountInformationTabBannerText. A present header holding null text yields (null,
        /// true), while a missing view model or header yields (null, false).
        /// </summary>
        private static (string, bool) mfs(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = (elm.TabHeaderViewModel);
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    return (tabHeaderViewModel.AccountInformationTabBannerText, true);
                }
            }
            return default((string, bool));
        }
        
        /// <summary>
        /// Writes the banner text onto the header, skipping the write when either link is null.
        /// </summary>
        private static void mft(UserOverviewPageViewModel viewModel, string value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = ((UserOverviewPageViewModel)elm).TabHeaderViewModel;
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    tabHeaderViewModel.AccountInformationTabBannerText = value;
                }
            }
        }
        
        /// <summary>
        /// Step helpers for the banner-text path.
        /// </summary>
        private static object mfu(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mfv(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel;
        }
        
        /// <summary>
        /// Reads AccountInformationTextColor with the same two-link null handling as the background
        /// colour in mfd.
        /// </summary>
        private static (global::Xamarin.Forms.Color, bool) mfw(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = (elm.TabHeaderViewModel);
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    return (tabHeaderViewModel.AccountInformationTextColor, true);
                }
            }
            return default((global::Xamarin.Forms.Color, bool));
        }
        
        /// <summary>
        /// Setter for the text colour, guarded like mfe.
        /// </summary>
        private static void mfx(UserOverviewPageViewModel viewModel, global::Xamarin.Forms.Color value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = ((UserOverviewPageViewModel)elm).TabHeaderViewModel;
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    tabHeaderViewModel.AccountInformationTextColor = value;
                }
            }
        }
        
        /// <summary>
        /// Step helpers for the text-colour path.
        /// </summary>
        private static object mfy(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mfz(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel;
        }
        
        /// <summary>
        /// Reads IsComfortMode from the header. No setter for this path exists here, so it is
        /// read-only through these helpers.
        /// </summary>
        private static (bool, bool) mga(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = (elm.TabHeaderViewModel);
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    return (tabHeaderViewModel.IsComfortMode, true);
                }
            }
            return default((bool, bool));
        }
        
        /// <summary>
        /// Step helpers for the comfort-mode path; mgc throws on a null view model.
        /// </summary>
        private static object mgb(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mgc(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel;
        }
        
        /// <summary>
        /// Reads IsNotificationAvailable. As with every bool getter here, (false, true) means the
        /// header reported false and (false, false) means the path did not resolve.
        /// </summary>
        private static (bool, bool) mgd(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = (elm.TabHeaderViewModel);
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    return (tabHeaderViewModel.IsNotificationAvailable, true);
                }
            }
            return default((bool, bool));
        }
        
        /// <summary>
        /// Setter matching mgd; writes only when the header exists.
        /// </summary>
        private static void mge(UserOverviewPageViewModel viewModel, bool value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = ((UserOverviewPageViewModel)elm).TabHeaderViewModel;
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    tabHeaderViewModel.IsNotificationAvailable = value;
                }
            }
        }
        
        /// <summary>
        /// Step helpers for the notification-availability path.
        /// </summary>
        private static object mgf(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mgg(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel;
        }
        
        /// <summary>
        /// Reads IsTimeScheduleButtonVisible straight off the page view model. Because only one
        /// link must be non-null, the flag is true whenever a view model is passed.
        /// </summary>
        private static (bool, bool) mgh(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                return (elm.IsTimeScheduleButtonVisible, true);
            }
            return default((bool, bool));
        }
        
        /// <summary>
        /// Assigns IsTimeScheduleButtonVisible on the view model. A null view model leaves nothing
        /// to write to, so nothing happens.
        /// </summary>
        private static void mgi(UserOverviewPageViewModel viewModel, bool value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                elm.IsTimeScheduleButtonVisible = value;
            }
        }
        
        /// <summary>
        /// This path has a single link, so the view model is the only step exposed.
        /// </summary>
        private static object mgj(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads the same IsComfortMode property as mga through the same links, so for one view
        /// model the two return equal tuples.
        /// </summary>
        private static (bool, bool) mgk(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = (elm.TabHeaderViewModel);
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    return (tabHeaderViewModel.IsComfortMode, true);
                }
            }
            return default((bool, bool));
        }
        
        /// <summary>
        /// Step helpers for this second comfort-mode path.
        /// </summary>
        private static object mgl(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mgm(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel;
        }
        
        /// <summary>
        /// Three-link path: view model, then TabHeaderViewModel, then the LocationDTO in Location.
        /// Any null link gives (null, false). For example, a header whose Location is null yields
        /// (null, false) even though the header itself exists.
        /// </summary>
        private static (string, bool) mgn(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = (elm.TabHeaderViewModel);
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    var location = (tabHeaderViewModel.Location);
                    // Location is a third reference that can be null independently of the header,
                    // so it gets its own check before Name is read.
                    if ((location != default(global::callerio.biOnyx.Shared.Models.DTO.Location.LocationDTO))) {
                        return (location.Name, true);
                    }
                }
            }
            return default((string, bool));
        }
        
        /// <summary>
        /// Assigns Name on the location reached through the header. The write happens only when the
        /// view model, the header and the location are all non-null.
        /// </summary>
        private static void mgo(UserOverviewPageViewModel viewModel, string value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = ((UserOverviewPageViewModel)elm).TabHeaderViewModel;
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    var location = tabHeaderViewModel.Location;
                    if ((location != default(global::callerio.biOnyx.Shared.Models.DTO.Location.LocationDTO))) {
                        location.Name = value;
                    }
                }
            }
        }
        
        /// <summary>
        /// First two steps of the location-name path.
        /// </summary>
        private static object mgp(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mgq(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel;
        }
        
        /// <summary>
        /// Third step, the Location itself. It dereferences both viewModel and TabHeaderViewModel
        /// unchecked, so both must be non-null; a null Location is simply returned.
        /// </summary>
        private static object mgr(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel.Location;
        }
        
        /// <summary>
        /// Reads GoToNotificationCenterPageCommand from the header. This path is read-only here.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, bool) mgs(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = (elm.TabHeaderViewModel);
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    return (tabHeaderViewModel.GoToNotificationCenterPageCommand, true);
                }
            }
            return default((global::System.Windows.Input.ICommand, bool));
        }
        
        /// <summary>
        /// Step helpers for the notification-centre command path.
        /// </summary>
        private static object mgt(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mgu(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel;
        }
        
        /// <summary>
        /// Reads CurrentUserRole. The unresolved result carries default(UserRole) with a false
        /// flag, so the flag, not the role value, marks a missing view model or header.
        /// </summary>
        private static (global::callerio.biOnyx.Shared.Models.DTO.User.UserRole, bool) mgv(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = (elm.TabHeaderViewModel);
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    return (tabHeaderViewModel.CurrentUserRole, true);
                }
            }
            return default((global::callerio.biOnyx.Shared.Models.DTO.User.UserRole, bool));
        }
        
        /// <summary>
        /// Step helpers for the user-role path.
        /// </summary>
        private static object mgw(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mgx(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel;
        }
        
        /// <summary>
        /// Reads GoToSettingsPageCommand from the header, with no setter in this file.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, bool) mgy(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var tabHeaderViewModel = (elm.TabHeaderViewModel);
                if ((tabHeaderViewModel != default(global::callerio.biOnyx.Mobile.Views.Dashboard.Components.TabHeaderComponentViewModel))) {
                    return (tabHeaderViewModel.GoToSettingsPageCommand, true);
                }
            }
            return default((global::System.Windows.Input.ICommand, bool));
        }
        
        /// <summary>
        /// Step helpers for the settings command path.
        /// </summary>
        private static object mgz(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mha(UserOverviewPageViewModel viewModel) {
            return viewModel.TabHeaderViewModel;
        }
        
        /// <summary>
        /// Reads GoToTimeScheduleOverviewPageCommand directly from the page view model. Only a null
        /// view model produces (null, false).
        /// </summary>
        private static (global::System.Windows.Input.ICommand, bool) mhb(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                return (elm.GoToTimeScheduleOverviewPageCommand, true);
            }
            return default((global::System.Windows.Input.ICommand, bool));
        }
        
        /// <summary>
        /// Replaces the command on the view model when one is passed; otherwise it does nothing.
        /// </summary>
        private static void mhc(UserOverviewPageViewModel viewModel, global::System.Windows.Input.ICommand value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                elm.GoToTimeScheduleOverviewPageCommand = value;
            }
        }
        
        /// <summary>
        /// Single-step path: only the view model is exposed.
        /// </summary>
        private static object mhd(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads GoToTimeScheduleButtonImageSource directly from the view model. The path is
        /// read-only here.
        /// </summary>
        private static (global::Xamarin.Forms.ImageSource, bool) mhe(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                return (elm.GoToTimeScheduleButtonImageSource, true);
            }
            return default((global::Xamarin.Forms.ImageSource, bool));
        }
        
        /// <summary>
        /// Single-step helper for the time-schedule image path.
        /// </summary>
        private static object mhf(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Starts the paths through FilteredUsersViewModel, a
        /// FilterableCollectionComponentViewModel of UserOverviewViewModel. It reads FilterCommand
        /// and gives (null, false) when either the view model or that component is null.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, bool) mhg(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var filteredUsersViewModel = (elm.FilteredUsersViewModel);
                // The null check targets the filter component, the second link, in the same way
                // the header checks guard TabHeaderViewModel.
                if ((filteredUsersViewModel != default(global::callerio.biOnyx.Mobile.Common.ViewModels.FilterableCollectionComponentViewModel<UserOverviewViewModel>))) {
                    return (filteredUsersViewModel.FilterCommand, true);
                }
            }
            return default((global::System.Windows.Input.ICommand, bool));
        }
        
        /// <summary>
        /// Assigns FilterCommand on the filter component, skipping the write when the view model or
        /// the component is null.
        /// </summary>
        private static void mhh(UserOverviewPageViewModel viewModel, global::System.Windows.Input.ICommand value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var filteredUsersViewModel = ((UserOverviewPageViewModel)elm).FilteredUsersViewModel;
                if ((filteredUsersViewModel != default(global::callerio.biOnyx.Mobile.Common.ViewModels.FilterableCollectionComponentViewModel<UserOverviewViewModel>))) {
                    filteredUsersViewModel.FilterCommand = value;
                }
            }
        }
        
        /// <summary>
        /// Step helpers for the filter-command path.
        /// </summary>
        private static object mhi(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Dereferences viewModel unchecked, matching the header step helpers, and returns a null
        /// component as null.
        /// </summary>
        private static object mhj(UserOverviewPageViewModel viewModel) {
            return viewModel.FilteredUsersViewModel;
        }
        
        /// <summary>
        /// Reads FilterText from the filter component. A present component with null text gives
        /// (null, true).
        /// </summary>
        private static (string, bool) mhk(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var filteredUsersViewModel = (elm.FilteredUsersViewModel);
                if ((filteredUsersViewModel != default(global::callerio.biOnyx.Mobile.Common.ViewModels.FilterableCollectionComponentViewModel<UserOverviewViewModel>))) {
                    return (filteredUsersViewModel.FilterText, true);
                }
            }
            return default((string, bool));
        }
        
        /// <summary>
        /// Writes FilterText onto the filter component under the same two null guards.
        /// </summary>
        private static void mhl(UserOverviewPageViewModel viewModel, string value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var filteredUsersViewModel = ((UserOverviewPageViewModel)elm).FilteredUsersViewModel;
                if ((filteredUsersViewModel != default(global::callerio.biOnyx.Mobile.Common.ViewModels.FilterableCollectionComponentViewModel<UserOverviewViewModel>))) {
                    filteredUsersViewModel.FilterText = value;
                }
            }
        }
        
        /// <summary>
        /// Step helpers for the filter-text path.
        /// </summary>
        private static object mhm(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mhn(UserOverviewPageViewModel viewModel) {
            return viewModel.FilteredUsersViewModel;
        }
        
        /// <summary>
        /// Reads IsBusy straight from the view model. Its flag depends only on the view model being
        /// non-null.
        /// </summary>
        private static (bool, bool) mho(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                return (elm.IsBusy, true);
            }
            return default((bool, bool));
        }
        
        /// <summary>
        /// Assigns IsBusy when a view model is passed.
        /// </summary>
        private static void mhp(UserOverviewPageViewModel viewModel, bool value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                elm.IsBusy = value;
            }
        }
        
        /// <summary>
        /// Single-step helper for the busy path.
        /// </summary>
        private static object mhq(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads RefreshCommand directly from the view model. The path is read-only here.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, bool) mhr(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                return (elm.RefreshCommand, true);
            }
            return default((global::System.Windows.Input.ICommand, bool));
        }
        
        /// <summary>
        /// Single-step helper for the refresh-command path.
        /// </summary>
        private static object mhs(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads IsRefreshing from the view model. (false, true) means refreshing is off, while
        /// (false, false) means no view model was passed.
        /// </summary>
        private static (bool, bool) mht(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                return (elm.IsRefreshing, true);
            }
            return default((bool, bool));
        }
        
        /// <summary>
        /// Assigns IsRefreshing on the view model; a null view model makes this a no-op.
        /// </summary>
        private static void mhu(UserOverviewPageViewModel viewModel, bool value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                elm.IsRefreshing = value;
            }
        }
        
        /// <summary>
        /// Single-step helper for the refreshing path.
        /// </summary>
        private static object mhv(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads FilteredCollection, the ObservableCollection of UserOverviewViewModel held by the
        /// filter component. A component holding a null collection gives (null, true).
        /// </summary>
        private static (global::System.Collections.ObjectModel.ObservableCollection<UserOverviewViewModel>, bool) mhw(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var filteredUsersViewModel = (elm.FilteredUsersViewModel);
                if ((filteredUsersViewModel != default(global::callerio.biOnyx.Mobile.Common.ViewModels.FilterableCollectionComponentViewModel<UserOverviewViewModel>))) {
                    return (filteredUsersViewModel.FilteredCollection, true);
                }
            }
            return default((global::System.Collections.ObjectModel.ObservableCollection<UserOverviewViewModel>, bool));
        }
        
        /// <summary>
        /// Replaces the whole collection reference on the filter component rather than changing its
        /// items, and does so only when the component exists.
        /// </summary>
        private static void mhx(UserOverviewPageViewModel viewModel, global::System.Collections.ObjectModel.ObservableCollection<UserOverviewViewModel> value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var filteredUsersViewModel = ((UserOverviewPageViewModel)elm).FilteredUsersViewModel;
                if ((filteredUsersViewModel != default(global::callerio.biOnyx.Mobile.Common.ViewModels.FilterableCollectionComponentViewModel<UserOverviewViewModel>))) {
                    filteredUsersViewModel.FilteredCollection = value;
                }
            }
        }
        
        /// <summary>
        /// Step helpers for the filtered-collection path.
        /// </summary>
        private static object mhy(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mhz(UserOverviewPageViewModel viewModel) {
            return viewModel.FilteredUsersViewModel;
        }
        
        /// <summary>
        /// Same links and result as mhw. It reads the one FilteredCollection property of the filter
        /// component.
        /// </summary>
        private static (global::System.Collections.ObjectModel.ObservableCollection<UserOverviewViewModel>, bool) mia(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var filteredUsersViewModel = (elm.FilteredUsersViewModel);
                if ((filteredUsersViewModel != default(global::callerio.biOnyx.Mobile.Common.ViewModels.FilterableCollectionComponentViewModel<UserOverviewViewModel>))) {
                    return (filteredUsersViewModel.FilteredCollection, true);
                }
            }
            return default((global::System.Collections.ObjectModel.ObservableCollection<UserOverviewViewModel>, bool));
        }
        
        /// <summary>
        /// Mirrors mhx. It writes that same FilteredCollection property under the same guards.
        /// </summary>
        private static void mib(UserOverviewPageViewModel viewModel, global::System.Collections.ObjectModel.ObservableCollection<UserOverviewViewModel> value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                var filteredUsersViewModel = ((UserOverviewPageViewModel)elm).FilteredUsersViewModel;
                if ((filteredUsersViewModel != default(global::callerio.biOnyx.Mobile.Common.ViewModels.FilterableCollectionComponentViewModel<UserOverviewViewModel>))) {
                    filteredUsersViewModel.FilteredCollection = value;
                }
            }
        }
        
        /// <summary>
        /// Step helpers for the second filtered-collection path.
        /// </summary>
        private static object mic(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        private static object mid(UserOverviewPageViewModel viewModel) {
            return viewModel.FilteredUsersViewModel;
        }
        
        /// <summary>
        /// Reads AddUserCommand directly from the view model.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, bool) mie(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                return (elm.AddUserCommand, true);
            }
            return default((global::System.Windows.Input.ICommand, bool));
        }
        
        /// <summary>
        /// Replaces AddUserCommand on the view model when one is passed.
        /// </summary>
        private static void mif(UserOverviewPageViewModel viewModel, global::System.Windows.Input.ICommand value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                elm.AddUserCommand = value;
            }
        }
        
        /// <summary>
        /// Single-step helper for the add-user command path.
        /// </summary>
        private static object mig(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads HasSystemKey directly from the view model, with the usual (false, false) result
        /// for a null view model.
        /// </summary>
        private static (bool, bool) mih(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                return (elm.HasSystemKey, true);
            }
            return default((bool, bool));
        }
        
        /// <summary>
        /// Assigns HasSystemKey when a view model is passed.
        /// </summary>
        private static void mii(UserOverviewPageViewModel viewModel, bool value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                elm.HasSystemKey = value;
            }
        }
        
        /// <summary>
        /// Single-step helper for the system-key path.
        /// </summary>
        private static object mij(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads IsAddButtonVisible directly from the view model.
        /// </summary>
        private static (bool, bool) mik(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                return (elm.IsAddButtonVisible, true);
            }
            return default((bool, bool));
        }
        
        /// <summary>
        /// Assigns IsAddButtonVisible; a null view model leaves nothing to change.
        /// </summary>
        private static void mil(UserOverviewPageViewModel viewModel, bool value) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                elm.IsAddButtonVisible = value;
            }
        }
        
        /// <summary>
        /// Single-step helper for the add-button visibility path.
        /// </summary>
        private static object mim(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
        
        /// <summary>
        /// Reads OpacityValueForAddUserButton. A null view model gives (0, false), and a real value
        /// of 0 gives (0, true), so only the flag separates them. No setter for this path appears
        /// here.
        /// </summary>
        private static (double, bool) min(UserOverviewPageViewModel viewModel) {
            UserOverviewPageViewModel elm = viewModel as UserOverviewPageViewModel;
            if ((viewModel != null)) {
                return (elm.OpacityValueForAddUserButton, true);
            }
            return default((double, bool));
        }
        
        /// <summary>
        /// Single-step helper returning the view model for the opacity path.
        /// </summary>
        private static object mio(UserOverviewPageViewModel viewModel) {
            return viewModel;
        }
    }
}
