/*
 * Holds app state in two tiers: in-memory static properties (current user id, basket count, draft
 * order id) and values stored as JSON strings in the cross-platform settings store (login
 * credentials, a per-user token map, last sync time). CurrentUserToken joins them, first returning
 * its in-memory cache and otherwise reading the current user's entry from the stored map; writes
 * update both the map and the cache. The cache is not keyed by user, so CurrentUserId must be set
 * before the token is read or written, and changing the user later still returns the earlier
 * cached token. Every read of Tokens deserializes a fresh copy, so changes persist only when
 * assigned back.
 */
using JalviVo.Models;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;

namespace JalviVo.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Last token read or written; kept only in memory and not tied to any user id.
        /// </summary>
        private static string _currentUserToken;

        private const string LoginKey = "loginCredentials";
        private const string SyncTimeKey = "SyncTime";

        /// <summary>
        /// Held only in memory; picks which entry of the stored Tokens map the token property uses.
        /// </summary>
        public static string CurrentUserId { get; set; }

        public static int BasketCount { get; set; }

        public static Guid? CurrentDraftOrderId { get; set; }

        public static string CurrentUserToken
        {
            get
            {
                if (_currentUserToken != null)
                {
                    return _currentUserToken;
                }

                // Nothing is cached on this path, so a later read checks the store again.
                if (Tokens == null || CurrentUserId == null)
                {
                    return null;
                }

                var userTokens = Tokens;
                if (!userTokens.ContainsKey(CurrentUserId))
                {
                    return null;
                }

                if (userTokens.TryGetValue(CurrentUserId, out var token))
                {
                    _currentUserToken = token;
                    return token;
                }

                return null;
            }
            set
            {
                // A fresh deserialized copy; edits to it below are saved only by assigning it back
                // to Tokens.
                var userTokens = Tokens;

                if (value == null)
                {
                    if (userTokens != null && CurrentUserId != null)
                    {
                        if (userTokens.ContainsKey(CurrentUserId))
                        {
                            userTokens.Remove(CurrentUserId);
                            // When the last entry is removed the map is saved as "{}", which reads
                            // back as an empty dictionary, not null.
                            Tokens = userTokens;
                        }
                    }
                }
                // Without a current user the token has no entry to go in; it is only cached.
                else if (CurrentUserId != null)
                {
                    if (userTokens == null)
                    {
                        Tokens = new Dictionary<string, string>
                        {
                            { CurrentUserId, value }
                        };
                    }
                    else
                    {
                        if (userTokens.ContainsKey(CurrentUserId))
                        {
                            // Removing first makes the Add below an overwrite; Add alone throws on
                            // an existing key.
                            userTokens.Remove(CurrentUserId);
                        }

                        userTokens.Add(CurrentUserId, value);
                        Tokens = userTokens;
                    }
                }

                // Runs on every path: a non-null value is served from the cache on the next read,
                // while after null the next read falls back to the stored map.
                _currentUserToken = value;
            }
        }

        private static ISettings AppSettings => CrossSettings.Current;

        public static LoginCredentials LoginCredentials
        {
            get
            {
                // A missing key gives null, returned as no credentials.
                var json = AppSettings.GetValueOrDefault(LoginKey, default(string));
                return json == null ? null : JsonConvert.DeserializeObject<LoginCredentials>(json);
            }

            set
            {
                if (value != null)
                {
                    string output = JsonConvert.SerializeObject(value);
                    AppSettings.AddOrUpdateValue(LoginKey, output);
                }
                else
                {
                    if (AppSettings.Contains(LoginKey))
                    {
                        AppSettings.Remove(LoginKey);
                    }
                }
            }
        }

        public static Dictionary<string, string> Tokens
        {
            get
            {
                // A missing key defaults to the empty string, which is read as no map at all.
                var json = AppSettings.GetValueOrDefault("Tokens", string.Empty);
                return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            }

            set
            {
                // Assigning null stores the text "null", which the getter deserializes back to
                // null.
                string output = JsonConvert.SerializeObject(value);
                AppSettings.AddOrUpdateValue("Tokens", output);
            }
        }

        public static DateTime? LastSuccessfulSyncTime
        {
            get
            {
                string json = AppSettings.GetValueOrDefault(SyncTimeKey, string.Empty);
                // Only an exact empty string means unset; the setter removes the key rather than
                // storing an empty value.
                return json == string.Empty
                    ? (DateTime?)null
                    : JsonConvert.DeserializeObject<DateTime>(json);
            }

            set
            {
                if (value == null)
                {
                    if (AppSettings.Contains(SyncTimeKey))
                    {
                        AppSettings.Remove(SyncTimeKey);
                    }
                }
                else
                {
                    // Json.NET writes the date as a quoted ISO 8601 string, which the getter
                    // parses back into a DateTime.
                    var output = JsonConvert.SerializeObject(value);
                    AppSettings.AddOrUpdateValue(SyncTimeKey, output);
                }
            }
        }

        /// <summary>
        /// Checks only that the key exists, without parsing its value.
        /// </summary>
        public static bool LastSuccessfulSyncTimeIsAvailable => AppSettings.Contains(SyncTimeKey);
    }
}
