/*
 * Signs in to OpenSubtitles from the settings window: a client built from the preferences checks
 * the typed credentials, the button and spinner show that the request is running, and the outcome
 * decides between storing the account, a connection alert and a rejection alert.
 */
using System;
using AppKit;
using Subtitles;

namespace App.Embedding
{
    /// <summary>
    /// OpenSubtitles sign in
    /// </summary>
	public partial class SettingsWindowController
	{
		/// <summary>
		/// Checks the typed account with OpenSubtitles and stores it only when the service accepts
		/// it.
		/// </summary>
		private async void SignIn()
		{
            // Both fields are read before the await, so edits made while the request runs change
            // neither what is checked nor what is stored.
            var username = OpenSubtitlesUsername.StringValue;
            var password = OpenSubtitlesPassword.StringValue;
            var client = preferences.CreateOpenSubtitlesClient();
            client.UserName = username;
            client.Password = password;
            OpenSubtitlesSignIn.Enabled = false;
            OpenSubtitlesProgressIndicator.Hidden = false;
            OpenSubtitlesProgressIndicator.StartAnimation(this);
            // Three outcomes follow: true stores the account; an exception, kept in error, gives a
            // connection alert; false without an exception means the service rejected the account.
            bool signedIn = false;
            Exception error = null;
            try {
                signedIn = await client.LogInAsync();
            } catch (Exception e) {
                error = e;
            }
            // The catch keeps exceptions from escaping, so the button and spinner are always
            // restored here.
            OpenSubtitlesProgressIndicator.StopAnimation(this);
            OpenSubtitlesProgressIndicator.Hidden = true;
            OpenSubtitlesSignIn.Enabled = true;
            if (signedIn) {
                preferences.SetAccount(username, password);
                ((NSView)OpenSubtitlesSignedInLabel.Animator).AlphaValue = 1.0f;
                OpenSubtitlesSignIn.Title = Localizer.Localize("Sign Out");
                ResizeSignInButton();
            } else if (error != null) {
                Alerts.ShowConnectionError(error, Window);
            } else {
                Alerts.ShowAlert(Localizer.Localize("Could not sign in"), Localizer.Localize("OpenSubtitles did not accept this username and password."), Window);
            }
		}
	}
}
