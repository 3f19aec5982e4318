/*
 * Exposes remembered login values as static properties backed by the Plugin.Settings key-value
 * store. Each read returns a fixed default while its key has never been written.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System.Collections.Generic;

namespace Barter.Services
{
    public static class Settings
    {
        private static readonly string EmailDefault = string.Empty;
        private static readonly string PasswordDefault = string.Empty;
        /// <summary>
        /// Remember defaults to true, so on a fresh install it reads as enabled.
        /// </summary>
        private static readonly bool RememberDefault = true;

        /// <summary>
        /// Storage keys; renaming one makes previously saved values unreachable under the new name.
        /// </summary>
        private const string EmailKey = "email_key";
        private const string PasswordKey = "password_key";
        private const string RememberKey = "remember_key";

        /// <summary>
        /// Resolved on every access rather than cached in a field.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        public static string Email
        {
            get { return AppSettings.GetValueOrDefault(EmailKey, EmailDefault); }
            // Writes go straight to the platform store, with no separate save call.
            set { AppSettings.AddOrUpdateValue(EmailKey, value); }
        }

        public static string Password
        {
            get { return AppSettings.GetValueOrDefault(PasswordKey, PasswordDefault); }
            set { AppSettings.AddOrUpdateValue(PasswordKey, value); }
        }

        public static bool Remember
        {
            get { return AppSettings.GetValueOrDefault(RememberKey, RememberDefault); }
            set { AppSettings.AddOrUpdateValue(RememberKey, value); }
        }
    }
}
