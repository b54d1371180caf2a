using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;

namespace norvenor.DesktopApp.ServiceWrapper
{
    /// <summary>
    /// Signs the user in: asks the auth service for tokens (an OAuth2 password grant) and hands
    /// them to the mivero helper, which then mounts the user's drive.
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
        }

        private async void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            errorText.Text = string.Empty;
            signInButton.IsEnabled = false;
            try
            {
                Tokens tokens = await RequestTokens(emailBox.Text, passwordBox.Password);
                ApiResponse response = await MIVEROProcess.MIVERO_Login(tokens.AccessToken, tokens.RefreshToken);
                if (response.StatusCode != (int)HttpStatusCode.OK)
                {
                    errorText.Text = "Sign-in failed: " + response.Message;
                }
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error(ex, "Error signing in.");
                errorText.Text = "Sign-in failed: " + ex.Message;
            }
            finally
            {
                signInButton.IsEnabled = true;
            }
        }

        private static async Task<Tokens> RequestTokens(string email, string password)
        {
            AuthConfig auth = AppResources.GetAuthConfig();
            using (var client = new HttpClient())
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string>()
                {
                    { "grant_type", "password" },
                    { "username", email },
                    { "password", password },
                    { "client_id", auth.CLIENT_ID }
                });
                HttpResponseMessage response = await client.PostAsync(auth.URL, form);
                response.EnsureSuccessStatusCode();
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    return (Tokens)new DataContractJsonSerializer(typeof(Tokens)).ReadObject(stream);
                }
            }
        }

        /// <summary>
        /// Called from the device watcher's thread when the user's drive is mounted: opens it in
        /// Explorer and closes this window.
        /// </summary>
        public void OpenRemoteDrive(string driveLetter)
        {
            Dispatcher.Invoke(() =>
            {
                Process.Start("explorer.exe", driveLetter + @":\");
                Close();
            });
        }

        [DataContract]
        private class Tokens
        {
            [DataMember(Name = "access_token")]
            public string AccessToken { get; set; }

            [DataMember(Name = "refresh_token")]
            public string RefreshToken { get; set; }
        }
    }
}
