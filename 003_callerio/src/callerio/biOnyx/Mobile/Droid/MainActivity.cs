/*
 * Hosts the Xamarin.Forms app as the Android launcher activity and forwards lifecycle callbacks to
 * Shiny, Xamarin.Essentials and MSAL. OnCreate initializes plugins before loading App, then, if
 * the installation service resolved from Shiny reports notification support, creates the
 * notification channel and asks Firebase Installations for an id. The activity is its own success
 * listener: OnSuccess then fetches the messaging token and stores it on that same service. On
 * Android 13 and later, OnStart requests the notification permission whenever it is missing.
 */
using System;
using Android;
using Android.App;
using Android.Gms.Extensions;
using Android.Gms.Tasks;
using Android.Runtime;
using callerio.biOnyx.Mobile.Core;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PushNotification;
using FFImageLoading.Forms.Platform;
using Firebase.Installations;
using Firebase.Messaging;
using Microsoft.Identity.Client;
using Plugin.Fingerprint;
using Rg.Plugins.Popup;
using Shiny;
using XamEffects.Droid;
using ZXing.Net.Mobile.Forms.Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Droid;

namespace callerio.biOnyx.Mobile.Droid
{
    [Activity(Label = "callerio bionyx", LaunchMode = LaunchMode.SingleTask, Icon = "@drawable/appIcon", Theme = "@style/MainTheme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity, IOnSuccessListener
    {
        #region Constant Fields

        /// <summary>
        /// Used as both channel id and display name, so the id is the localized text resolved when
        /// this class is first initialized.
        /// </summary>
        internal static readonly string CHANNEL_ID = Translations.Notifications;

        internal static readonly string SYSTEM_ID = "SYSTEM_ID";

        #endregion

        #region Private Fields

        /// <summary>
        /// Set in OnCreate and read in OnSuccess; when it stays null, the Firebase lookup that
        /// leads to OnSuccess is never started.
        /// </summary>
        IDeviceInstallationService? deviceInstallationService;

        #endregion

        #region Life Cycle Management

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            this.ShinyOnCreate();
            // Switches from the splash theme named in the Activity attribute to the main theme
            // before base.OnCreate builds the window.
            SetTheme(Resource.Style.MainTheme);

            LockRotation();

            base.OnCreate(savedInstanceState);

            Popup.Init(this);

            // Forms and the material libraries must be initialized before LoadApplication
            // constructs App.
            Forms.Init(this, savedInstanceState);
            FormsMaterial.Init(this, savedInstanceState);
            Material.Init(this, savedInstanceState);

            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            Effects.Init();
            CachedImageRenderer.Init(true);
            // A lambda, so the fingerprint plugin gets whichever activity Essentials reports as
            // current at prompt time rather than this instance.
            CrossFingerprint.SetCurrentActivityResolver(() => Xamarin.Essentials.Platform.CurrentActivity);

            LoadApplication(new App());

            deviceInstallationService = ShinyHost.Resolve<IDeviceInstallationService>();
            // When the service is null or reports no notification support, no channel is created
            // and no token is ever requested.
            if (deviceInstallationService != null && deviceInstallationService.NotificationsSupported)
            {
                CreateNotificationChannel();

                // The returned task is not used further; the installation id in the result is
                // ignored, and the callback only triggers the token fetch.
                var installationTask = FirebaseInstallations.Instance.GetId().AddOnSuccessListener(this);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            Xamarin.Essentials.Platform.OnResume(this);
        }

        protected override void OnStart()
        {
            String[] PERMISSIONS = { Manifest.Permission.PostNotifications };

            // API level 33 is where posting notifications became a runtime permission; older
            // versions skip the check. Runs on every start, so a denial leads to another request
            // next time.
            if ((int)Build.VERSION.SdkInt >= 33 && this.CheckSelfPermission(Manifest.Permission.PostNotifications) != Permission.Granted)
            {
                RequestPermissions(PERMISSIONS, 0);
            }

            base.OnStart();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Passed on so permission requests started by Shiny or Essentials can complete.
            this.ShinyOnRequestPermissionsResult(requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }


        #endregion

        #region Firebase Management

        /// <summary>
        /// Only Java exceptions are caught; on those the token is set to the empty string so the
        /// service still holds a value.
        /// </summary>
        public async void OnSuccess(Java.Lang.Object result)
        {
            try
            {
                var javaToken = await FirebaseMessaging.Instance.GetToken();
                // The token arrives as a Java object and is cast to java.lang.String before
                // conversion.
                var token = javaToken.JavaCast<Java.Lang.String>();
                deviceInstallationService.Token = token.ToString();
            }
            catch (Java.Lang.Exception)
            {
                deviceInstallationService.Token = string.Empty;
            }
        }

        #endregion

        #region Intent Managment

        protected override void OnNewIntent(Intent? intent)
        {
            base.OnNewIntent(intent);
            this.ShinyOnNewIntent(intent);
            // Cleared after Shiny has handled it, so later reads of Intent get null instead of the
            // same intent again.
            this.Intent = null;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent? data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            this.ShinyOnActivityResult(requestCode, resultCode, data);
            // Lets MSAL finish an interactive sign-in that returned its result to this activity.
            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }

        #endregion

        #region Helper

        void LockRotation()
        {
            // Other idioms keep whatever orientation was requested before.
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                RequestedOrientation = ScreenOrientation.Portrait;
            else if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                RequestedOrientation = ScreenOrientation.Landscape;
        }

        void CreateNotificationChannel()
        {
            string name = CHANNEL_ID;
            string description = string.Empty;
            NotificationImportance importance = NotificationImportance.Default;
            // Runs on every OnCreate; creating a channel with an existing id updates it rather
            // than adding a second one.
            var channel = new NotificationChannel(CHANNEL_ID, name, importance)
            {
                Description = description
            };

            NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        #endregion
    }
}
