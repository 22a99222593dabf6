/*
 * Backs the login page. A remembered user is filled in at start. Online, the server checks the
 * credentials and an accepted user is remembered on the device (password encrypted); offline, only
 * the remembered credentials are accepted. After a login the app folders are made and Setup opens
 * until it has been done once, then the main page.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using eduReader.Models;
using eduReader.Helpers;
using eduReader.Views;
using eduReader.Views.Setup;
using Plugin.Toasts;

namespace eduReader.ViewModels
{
    /// <summary>
    /// Login runs as an async command. IsAuthenticating brackets the whole attempt, so the bound
    /// entries and buttons stay disabled until it finishes.
    /// </summary>
    class LoginPageViewModel : INotifyPropertyChanged
    {
        private string _username;
        public string Username
        {
            get { return _username; }
            set { _username = value; OnPropertyChanged("Username"); }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set { _password = value; OnPropertyChanged("Password"); }
        }

        private bool _isAuthenticating;
        /// <summary>
        /// Also sets IsNotAuthenticating, which enables the entries and buttons.
        /// </summary>
        public bool IsAuthenticating
        {
            get { return _isAuthenticating; }
            set
            {
                _isAuthenticating = value;
                OnPropertyChanged("IsAuthenticating");
                OnPropertyChanged("IsNotAuthenticating");
            }
        }

        public bool IsNotAuthenticating
        {
            get { return !_isAuthenticating; }
        }

        public ICommand UserLogin { get; set; }
        public ICommand UserRegister { get; set; }

        private IToastNotificator notificator = DependencyService.Get<IToastNotificator>();

        public LoginPageViewModel()
        {
            // Set through the property so IsNotAuthenticating is announced as true and the
            // controls start enabled.
            IsAuthenticating = false;
            UserLogin = new Command(DoUserLogin);
            UserRegister = new Command(DoUserRegister);

            // A remembered user fills both fields, with the password decrypted, so logging in
            // needs only a tap. Without one, both fields stay null.
            ULoginCache RememberedUser = Database.CheckForRememberedUser();

            if (RememberedUser != null)
            {
                Username = RememberedUser.UserName;
                Password = CryptoHelper.DecryptPassword(RememberedUser.Password);
            }
        }

        public async void DoUserLogin(object obj)
        {
            // Whitespace-only entries count as empty. This check runs before IsAuthenticating is
            // set, so the controls never disable for it.
            if (String.IsNullOrWhiteSpace(Username) || String.IsNullOrWhiteSpace(Password))
            {
                await notificator.Notify(ToastNotificationType.Warning, "Warning", "Please Enter Your Username And Password", TimeSpan.FromSeconds(2));
                return;
            }

            try
            {
                // Set inside the try so the finally resets it on every path, including the early
                // return for a wrong password.
                IsAuthenticating = true;
                bool IsAccepted;

                if (await ConnectivityHelper.IsConnected())
                {
                    IsAccepted = await RestService.Login(Username, Password);

                    // Only an online acceptance writes the remembered credentials. A rejected
                    // online login leaves the stored ones as they were.
                    if (IsAccepted)
                    {
                        Database.InsertUserPasswordCache(new ULoginCache { UserName = Username, Password = CryptoHelper.EncryptPassword(Password) });
                    }
                }
                else
                {
                    // The typed password is encrypted before it is passed with the username, so
                    // any matching happens on the encrypted form rather than on the typed text.
                    IsAccepted = Database.CheckUsernameOffline(Username, CryptoHelper.EncryptPassword(Password));
                }

                if (!IsAccepted)
                {
                    await notificator.Notify(ToastNotificationType.Error, "Error", "Incorrect Username Or Password", TimeSpan.FromSeconds(2));
                    return;
                }

                // The folders are made on every login, before the page switch, so the pages that
                // follow find them in place.
                await CreateUserFolders();

                // Replacing Application.Current.MainPage swaps the root page, so the login page is
                // no longer on screen behind the next one.
                if (Keys.IsSetupDone)
                {
                    Application.Current.MainPage = new MainPage();
                }
                else
                {
                    Application.Current.MainPage = new SetupPage();
                }
            }
            catch (Exception)
            {
                await notificator.Notify(ToastNotificationType.Error, "Error", "Something Went Wrong While Logging In, Please Try Again", TimeSpan.FromSeconds(2));
            }
            finally
            {
                IsAuthenticating = false;
            }
        }

        /// <summary>
        /// The folders StorageHelper reads from; existing ones are kept.
        /// </summary>
        private async Task CreateUserFolders()
        {
            // Folders are created one at a time in this order. A failure stops the loop and
            // reaches DoUserLogin's catch, so the page does not switch.
            foreach (string FolderName in new[] { "Books", "Covers", "MediaItems", "Tmp", "Assessments" })
            {
                await StorageHelper.CreateFolder(FolderName);
            }
        }

        private void DoUserRegister(object obj)
        {
            // Opens the registration page outside the app and changes no view-model state.
            Device.OpenUri(new Uri("https://www.publisher.example/Account/Register"));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
