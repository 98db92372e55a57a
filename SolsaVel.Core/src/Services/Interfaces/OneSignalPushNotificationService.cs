/*
 * Links OneSignal push notifications to the signed-in user. SetupLastChance initialises the SDK,
 * tries to identify the current user, and subscribes to the login controller so that sign-in and
 * auth changes identify again and sign-out logs out. HasSetup gates every SDK call, and Identified
 * keeps identification to once per signed-in session.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Logging;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Threading.Tasks;
using OneSignalSDK.DotNet;

namespace SolsaVel.Core.Services.Interfaces
{
	public class OneSignalPushNotificationService : IPushNotificationService
	{
		ILoginController _loginController { get; set; }
		public OneSignalPushNotificationService(ILoginController _loginController)
		{
			this._loginController = _loginController;
		}

		protected bool HasSetup { get; private set; } = false;
		protected bool Identified { get; private set; } = false;

		public void SetupLastChance()
		{
			// Must run before any other OneSignal call; HasSetup becomes true right after.
			OneSignal.Initialize("ONESIGNAL_APP_ID");
			
			HasSetup = true;
			Logger.Singleton.Info("OneSignalPushNotificationService", "Initialisation Complete");
			Identify();

			_loginController.DidSignIn += OnSignIn;
			_loginController.DidSignOut += OnSignOut;
			_loginController.DidChange += OnAuthChange;
		}

		public virtual async Task RequestPermission()
		{
			// Does nothing until SetupLastChance has run.
			if (!HasSetup) return;

			// The permission prompt is shown on the main thread.
			await MainThread.InvokeOnMainThreadAsync(() => OneSignal.Notifications.RequestPermissionAsync(false));
			Logger.Singleton.Info("OneSignalPushNotificationService", "Permission Request Complete");
		}

		private void Identify()
		{
			try
			{
				if (!HasSetup) return;
				// Reset by OnSignOut, so identification runs at most once per sign-in.
				if (Identified) return;

				// With no email, Identified stays false, so a later sign-in or auth change tries
				// again.
				if (string.IsNullOrEmpty(_loginController.CurrentUser?.Email)) return;
				// The email serves as the OneSignal login id, an email subscription and a tag.
				OneSignal.Login(_loginController.CurrentUser.Email);
				OneSignal.User.AddEmail(_loginController.CurrentUser.Email);
				OneSignal.User.AddTag("email", _loginController.CurrentUser.Email);

				Logger.Singleton.Info("OneSignalPushNotificationService", "User ID set.");
				Identified = true;
				return;
			}
			catch (Exception e)
			{
				// Failures are only logged; Identified stays false, so the next event retries.
				Logger.Singleton.Error("OneSignalPushNotificationService", "Failed to set OneSignal User ID - " + e.Message);
			}
		}

		void OnSignOut(object sender, EventArgs e)
		{
			if (HasSetup)
			{
				Logger.Singleton.Info("OneSignalPushNotificationService", "User identify reverted (Log Out)");
				OneSignal.Logout();
			}
			// Reset even before setup, so the next sign-in identifies afresh.
			Identified = false;
		}

		private void OnSignIn(object sender, EventArgs e)
		{
			Identify();
		}

		private void OnAuthChange(object sender, EventArgs e)
		{
			Identify();
		}
	}
}
