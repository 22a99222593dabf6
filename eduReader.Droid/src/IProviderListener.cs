/*
 * Receives the result of a security provider install request. Its success and failure callbacks
 * both do nothing.
 */
using System;
using Android.Content;
using Android.Gms.Security;

namespace eduReader.Droid
{
    class IProviderListener : Java.Lang.Object, ProviderInstaller.IProviderInstallListener
    {
        public void OnProviderInstalled()
        {
        }

        public void OnProviderInstallFailed(int errorCode, Intent recoveryIntent)
        {
        }
    }
}
