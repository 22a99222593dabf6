/*
 * Stores two one-time progress flags in secure storage as the strings "true" and "false", so they
 * persist between app launches.
 */
using Plugin.SecureStorage;

namespace eduReader.Helpers
{
    public static class Keys
    {
        public static bool IsSetupDone
        {
            get
            {
                // A missing key reads as false, and so does any stored value other than exactly
                // "true", because the comparison is case-sensitive.
                return (CrossSecureStorage.Current.HasKey("IsSetupDone") && CrossSecureStorage.Current.GetValue("IsSetupDone")=="true");
            }

            set
            {
                // The flag is written as text because the storage holds string values.
                string val = value ? "true" : "false";
                CrossSecureStorage.Current.SetValue("IsSetupDone", val);
            }
        }

        public static bool IsIntroductionDone
        {
            get
            {
                return (CrossSecureStorage.Current.HasKey("IsIntroductionDone") && CrossSecureStorage.Current.GetValue("IsIntroductionDone") == "true");
            }

            set
            {
                string val = value ? "true" : "false";
                CrossSecureStorage.Current.SetValue("IsIntroductionDone", val);
            }
        }
    }
}
