/*
 * Keeps the local Realm database and the server in step for a configured set of entity types,
 * pushing local records whose ISV flag is false and pulling server records by version in pages.
 * SyncWithServerAsync splits the configured SyncItems by Order into a batch that is awaited and a
 * later batch that runs in the background. The private overload walks one batch in order: a single
 * GetVolume request decides which entities to pull, then each item is pushed through SyncToAsync
 * and pulled through SyncFromAsync. Typed Realm queries are reached through reflection with
 * MakeGenericMethod, so a runtime Type can select them. Progress goes out through CompletedPercent
 * and its event, failures go to AppCenter Crashes, and a 401 from the server leads to a silent
 * re-login or a logout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using AspNetIdentityAuthenticationService.Enums;
using AspNetIdentityAuthenticationService.Interfaces;
using AspNetIdentityAuthenticationService.Models;
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Services.Interfaces;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Polly;
using Polly.Registry;
using Prism.Navigation;
using Realms;

namespace JalviVo.Services
{
    /// <summary>
    /// Every typed helper below is chosen by comparing typeof(T) against a fixed set of model
    /// types, so adding an entity type means adding a branch to each helper it passes through.
    /// </summary>
    public class SyncService : ISyncService
    {
        #region --- Private Members ---

        private readonly INavigationService _navigationService;
        /// <summary>
        /// Supplies the Polly policy stored under AppConstants.ApiCallPolicyKey; it is looked up on
        /// each push and pull call and wraps only the HTTP send, not the error handling around it.
        /// </summary>
        private readonly IReadOnlyPolicyRegistry<string> _policyRegistry;
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// One Realm instance, opened when the service is constructed and shared by every query and
        /// write in this class; Dispose closes it.
        /// </summary>
        private readonly Realm _realm = Realm.GetInstance(App.RealmConfiguration);
        private int _completedPercent;

        #endregion

        #region ---- Constructor ----
        
        public SyncService(INavigationService navigationService, IReadOnlyPolicyRegistry<string> policyRegistry,
            IAuthenticationService authenticationService)
        {
            _navigationService = navigationService;
            _policyRegistry = policyRegistry;
            _authenticationService = authenticationService;
        }

        #endregion
        
        #region --- Public Events ---

        /// <summary>
        /// Raised on every CompletedPercent assignment, including the reset to 0 at the start of
        /// each public sync and each step of the background batch.
        /// </summary>
        public event EventHandler<PercentChangedEventArgs> CompletedPercentChanged;
        /// <summary>
        /// Raised once the awaited batch has succeeded, before the background batch has started its
        /// work.
        /// </summary>
        public event EventHandler RequiredItemsSynced;
        /// <summary>
        /// Raised from the ContinueWith callback of the background batch, so it can fire after
        /// SyncWithServerAsync has already returned to its caller.
        /// </summary>
        public event EventHandler SyncFullyCompletedSuccessfully;

        #endregion
        
        #region --- Public Properties ---
        
        public int CompletedPercent 
        {
            get => _completedPercent;
            // Raises CompletedPercentChanged on every assignment, even when the new value equals
            // the old one.
            private set
            {
                _completedPercent = value;
                OnCompletedPercentChanged(new PercentChangedEventArgs(value));
            }
        }
        
        #endregion

        #region --- Public Methods ---
        
        /// <summary>
        /// Closes the shared Realm instance; the service has no way to reopen it, so no sync should
        /// be started afterwards.
        /// </summary>
        public void Dispose()
        {
            _realm.Dispose();
        }

        /// <summary>
        /// Returns only the result of the awaited batch. Items with an Order above the highest
        /// waited Order are started afterwards and not awaited, and their outcome arrives only
        /// through SyncFullyCompletedSuccessfully or a Crashes report.
        /// </summary>
        public async Task<bool> SyncWithServerAsync(SyncConfig config)
        {
            // The first UpdateSyncPercent call then counts up from here for the awaited batch.
            CompletedPercent = 0;
            // Each entry is dereferenced here, so every type passed to SyncConfig needs an entry
            // in SyncConfigurations.SyncItems.
            List<SyncItem> syncItemsWaited = config.SyncItems.Where(item => item.WaitToComplete).ToList();
            // With no waited items this stays 0, so only items with Order 0 or less land in the
            // awaited batch and all others run in the background.
            var maxWaitedOrder = 0;
            if (syncItemsWaited.Any())
                maxWaitedOrder = syncItemsWaited.Max(item => item.Order);
            // Example: Orders 1, 2, 3, 4 with WaitToComplete set only on Order 2 give
            // maxWaitedOrder 2, an awaited batch of 1 and 2, and a background batch of 3 and 4.
            List<SyncItem> syncItems = config.SyncItems.Where(item => item.Order <= maxWaitedOrder).OrderBy(item => item.Order)
                .ToList();
            List<SyncItem> otherSyncItems = config.SyncItems.Where(item => item.Order > maxWaitedOrder).OrderBy(item => item.Order)
                .ToList();

            // Both batches go through the private overload, which runs its items strictly in
            // ascending Order.
            var isSuccessful = await SyncWithServerAsync(syncItems);
            if (isSuccessful)
            {
                OnRequiredItemsSynced();
                // Not awaited. The background batch computes its own percentages from its own
                // list, so CompletedPercent starts again from a low value; for example two items
                // per batch report 50, 100, then 50, 100.
                SyncWithServerAsync(otherSyncItems).ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        Exception exception = task.Exception;
                        // Unwraps nested AggregateExceptions so the innermost exception is what
                        // gets reported.
                        while (exception is AggregateException && exception.InnerException != null)
                            exception = exception.InnerException;

                        Crashes.TrackError(exception, new Dictionary<string, string>
                        {
                            {"UserId", Settings.CurrentUserId},
                            {"Time", DateTimeOffset.Now.ToString()}
                        });
                    }
                    else
                    {
                        // This assignment runs after the outer method has usually returned, so it
                        // only feeds the check below and not the returned value.
                        isSuccessful = task.Result;
                        if (isSuccessful)
                        {
                            // Written only when both batches succeeded; a failed background batch
                            // leaves the previous time in place.
                            Settings.LastSuccessfulSyncTime = DateTime.Now;
                            OnSyncFullyCompletedSuccessfully();
                        }
                    }
                });
            }

            // True means the awaited batch finished; the background batch may still be running or
            // may later fail.
            return isSuccessful;
        }

        #endregion

        #region --- Private Helpers ---

        /// <summary>
        /// Runs one batch. It first asks the server which entity names need pulling, then pushes
        /// and pulls each item in list order. It returns false at the first item that fails,
        /// leaving later items untouched, and true only if every item succeeded.
        /// </summary>
        private async Task<bool> SyncWithServerAsync(List<SyncItem> syncItems)
        {
            // Only items flagged IncludeInGetVolume are sent in the volume request. The others
            // skip that check and are always pulled.
            var fullSyncItems =  syncItems.Where(i => i.IncludeInGetVolume).ToList();
            // Looked up by name with NonPublic flags because GetMaxVersion is private; renaming it
            // would break this lookup at run time.
            var getMaxVersionMethodInfo = typeof(SyncService).GetMethod("GetMaxVersion", BindingFlags.Instance | BindingFlags.NonPublic);
            // Each entry pairs the type name with the highest local Version of that type. Example:
            // two Weight rows at versions 7 and 9 produce Weight with MaxVersion 9, or 0 for an
            // empty table.
            var entityInfos = fullSyncItems.Select(item =>
                    new
                    {
                        EntityName = item.EntityType.Name,
                        MaxVersion = (int?) getMaxVersionMethodInfo?.MakeGenericMethod(item.EntityType).Invoke(this, null)
                    })
                .ToList();

            List<GetVolumeResponse> unsyncedTypes = null;

            try
            {
                // The response lists entities by name; an item is pulled when its EntityType.Name
                // matches one of them.
                unsyncedTypes =
                    await $"{AppConstants.GetVolumeSyncUri}".WithOAuthBearerToken(Settings.CurrentUserToken)
                        .PostJsonAsync(entityInfos).ReceiveJson<List<GetVolumeResponse>>();
            }
            catch (FlurlHttpException flurlHttpException)
            {
                // A 401 means the stored token was rejected, so the code logs in again with saved
                // credentials instead of failing at once.
                if (flurlHttpException.Call.Completed && flurlHttpException.Call.HttpStatus == HttpStatusCode.Unauthorized)
                {
                    // Reads the stored username and password once; every retry below uses the same
                    // pair.
                    var userCredentials = Settings.LoginCredentials;
                    var retryCount = 0;
                    // retryCount is bumped before the check, so the loop makes at most four login
                    // attempts. Only a status that is neither Ok nor UserOrPassIsIncorrect
                    // leads to another attempt.
                    do
                    {
                        retryCount++;
                        // A fresh token is obtained through the authentication service for each
                        // attempt.
                        var loginResult = await _authenticationService.LoginAsync(
                            AppConstants.AuthenticationUri, userCredentials.Username, userCredentials.Password);
                        if (loginResult.Status == AuthenticationStatus.Ok)
                        {
                            // The new token is saved first, because the repeated request and all
                            // later Flurl calls read Settings.CurrentUserToken.
                            Settings.CurrentUserToken = loginResult.Token;
                            unsyncedTypes =
                                await $"{AppConstants.GetVolumeSyncUri}".WithOAuthBearerToken(Settings.CurrentUserToken)
                                    .PostJsonAsync(entityInfos).ReceiveJson<List<GetVolumeResponse>>();
                            break;
                        }
                        // Wrong credentials will not change on retry, so the user is logged out
                        // and the loop ends with unsyncedTypes still null.
                        if (loginResult.Status == AuthenticationStatus.UserOrPassIsIncorrect)
                        {
                            await ((App)App.Current).LogoutUserAsync();
                            break;
                        }
                    } while (retryCount <= 3);
                }
                else if (flurlHttpException.Call.Completed && flurlHttpException.Call.HttpStatus != HttpStatusCode.Unauthorized)
                {
                    // Other completed HTTP errors are reported but not retried. A call that never
                    // completed, such as a connection failure, is neither reported nor retried.
                    Crashes.TrackError(flurlHttpException, new Dictionary<string, string>
                    {
                        {"UserId", Settings.CurrentUserId}
                    });
                }

                // Any path through the catch that did not end with a successful repeated request
                // reaches this check and fails the whole batch.
                if (unsyncedTypes == null)
                    return false;
            }
            
            // Processes items in the Order already set by the caller, so entities other rows refer
            // to should carry a lower Order to exist locally when SetRelatedEntities looks them
            // up.
            foreach (var item in syncItems)
            {
                var isSyncedTo = false;
                // OnlySyncFrom items are never pushed. Types missing from GetUnSyncedRecords, such
                // as MedicalDevice or ReminderType, must be marked this way or pushing them
                // throws.
                if (!item.OnlySyncFrom)
                {
                    try
                    {
                        isSyncedTo = await SyncToAsync(item);
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e, new Dictionary<string, string>
                        {
                            {"UserId", Settings.CurrentUserId},
                            {"EntityName", item.EntityType.Name},
                            {"Time", DateTimeOffset.Now.ToString()}
                        });
                        // A push failure stops the batch before this item is pulled.
                        return false;
                    }
                }

                // Pulls when something was just pushed, when the item bypassed the volume request,
                // or when the server named this entity. Example: an IncludeInGetVolume item with
                // no local changes that the server did not name is skipped.
                if (isSyncedTo || !item.IncludeInGetVolume || (item.IncludeInGetVolume && unsyncedTypes.Any(t => t.Entity == item.EntityType.Name)))
                {
                    try
                    {
                        await SyncFromAsync(item);
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e, new Dictionary<string, string>
                        {
                            {"UserId", Settings.CurrentUserId},
                            {"EntityName", item.EntityType.Name},
                            {"Time", DateTimeOffset.Now.ToString()}
                        });

                        return false;
                    }
                }
                
                // Progress counts items handled, including skipped ones. Example: for 3 items,
                // indexes 0, 1, 2 give 33.3, 66.7 and 100, reported as 33, 67 and 100.
                UpdateSyncPercent(syncItems.IndexOf(item), syncItems.Count);
            }

            return true;
        }

        /// <summary>
        /// Returns true when local records were pushed, so the caller knows to pull afterwards. It
        /// returns false when there was nothing to push, and throws when the server rejects the
        /// push.
        /// </summary>
        private async Task<bool> SyncToAsync(SyncItem item)
        {
            // Reflection selects the typed query for this runtime type; an unsupported type
            // surfaces as an exception from Invoke.
            dynamic list = typeof(SyncService)
                .GetMethod("GetUnSyncedRecords", BindingFlags.Instance | BindingFlags.NonPublic)
                .MakeGenericMethod(item.EntityType).Invoke(this, null) as IList;

            if (list.Count > 0)
            {
                // Dates are written as UTC in ISO format before the zero offset text is stripped
                // below.
                var jsonString = JsonConvert.SerializeObject(list, new JsonSerializerSettings
                {
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                    DateFormatHandling = DateFormatHandling.IsoDateFormat
                });
                //Remove unnecessary zero offsets
                jsonString = jsonString.Replace("+00:00", "");
                // Sends the whole set of unsynced records for the entity in one request.
                var isSuccessful = await CallSyncToApiAsync(item.EntityType.Name, jsonString);
                // The thrown exception is caught in the batch loop, reported with the entity name,
                // and turned into a false result.
                if (!isSuccessful)
                    throw new Exception("SyncFailed");

                return true;
            }

            // Nothing was pending, so the caller's pull decision falls back to the volume
            // response.
            return false;
        }

        /// <summary>
        /// Callers pass a zero-based index and a count of at least 1, because it is only called
        /// from inside the item loop.
        /// </summary>
        private void UpdateSyncPercent(int syncedItemIndex, int itemsCount)
        {
            var percentCompleted = (syncedItemIndex + 1.0) / itemsCount * 100.0;
            // Convert.ToInt32 rounds half to even, so 12.5 becomes 12 and 37.5 becomes 38.
            CompletedPercent = Convert.ToInt32(percentCompleted);
        }

        /// <summary>
        /// Calls the sync to API.
        /// </summary>
        /// <returns>Returns true if succeeded, otherwise returns false.</returns>
        /// <param name="entityName">Entity name.</param>
        /// <param name="jsonString">Json string.</param>
        private async Task<bool> CallSyncToApiAsync(string entityName, string jsonString)
        {
            // Builds the push address from the entity name, so a server route must exist for each
            // pushed type name.
            var request = new Uri(AppConstants.ServerBaseUri, $"api/{entityName}Sync/SyncToServer");
            var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

            // The policy governs retries of the send only. Whatever exception it finally lets
            // through is handled by the catches below.
            var policy = _policyRegistry.Get<IAsyncPolicy>(AppConstants.ApiCallPolicyKey);
            try
            {
                // The same StringContent instance is handed to every attempt the policy makes.
                await policy.ExecuteAsync(() => SendSyncToRequestAsync(request, content));

            }
            catch (FlurlHttpException flurlHttpException)
            {
                // A 401 here logs the user out rather than re-logging in as the volume request
                // does.
                if (flurlHttpException.Call.Completed)
                {
                    if (flurlHttpException.Call.HttpStatus == HttpStatusCode.Unauthorized)
                    {
                        await ((App)App.Current).LogoutUserAsync();
                    }
                    else
                    {
                        // The server's response body and the request JSON are attached to help
                        // trace why the push was refused.
                        Crashes.TrackError(flurlHttpException, new Dictionary<string, string>
                        {
                            {"UserId", Settings.CurrentUserId},
                            {"entityName", entityName},
                            {"ResponseBody", await flurlHttpException.Call.Response.Content.ReadAsStringAsync()},
                            {"RequestBody", jsonString},
                            {"Time", DateTimeOffset.Now.ToString()}
                        });
                    }
                }

                // Every Flurl failure, completed or not, results in false. The caller turns that
                // into a thrown exception.
                return false;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, new Dictionary<string, string>
                {
                    {"UserId", Settings.CurrentUserId},
                    {"EntityName", entityName},
                    {"Time", DateTimeOffset.Now.ToString()}
                });
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads Settings.CurrentUserToken on every call, so each policy retry picks up a token
        /// refreshed elsewhere.
        /// </summary>
        private static async Task SendSyncToRequestAsync(Uri request, StringContent content)
        {
            await $"{request}".WithOAuthBearerToken(Settings.CurrentUserToken).PostAsync(content);
        }
        
        /// <summary>
        /// Returns every record of type T whose ISV is false. Records pulled from the server are
        /// stored with ISV true in InsertToDatabase, so they are not pushed back.
        /// </summary>
        private IList GetUnSyncedRecords<T>() where T : RealmObject
        {
            if (typeof(T) == typeof(MigraineAttack))
                return _realm.All<MigraineAttack>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(BloodGlucose))
                return _realm.All<BloodGlucose>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(BloodPressure))
                return _realm.All<BloodPressure>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(Weight))
                return _realm.All<Weight>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(AttackSeverity))
                return _realm.All<AttackSeverity>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(TestSituation))
                return _realm.All<TestSituation>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(TestState))
                return _realm.All<TestState>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(User))
                return _realm.All<User>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(UserProfile))
                return _realm.All<UserProfile>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(PreAttackCondition))
                return _realm.All<PreAttackCondition>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(Gender))
                return _realm.All<Gender>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(BloodType))
                return _realm.All<BloodType>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(MigrainePreAttackCondition))
                return _realm.All<MigrainePreAttackCondition>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(KnowledgeType))
                return _realm.All<KnowledgeType>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(Knowledge))
                return _realm.All<Knowledge>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(MixInsulinType))
                return _realm.All<MixInsulinType>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(NphInsulinType))
                return _realm.All<NphInsulinType>().Where(x => x.ISV == false).ToList();
            if (typeof(T) == typeof(RegularInsulinType))
                return _realm.All<RegularInsulinType>().Where(x => x.ISV == false).ToList();

            // Reached for any RealmObject type not listed above.
            throw new ArgumentOutOfRangeException("This type of entity is not fully supported yet.");
        }

        /// <summary>
        /// Pulls records in pages of quantity. Each request asks for records after the current
        /// local maximum Version, so each inserted page advances the starting point of the next
        /// request. It stops on a short page and throws on any failed call or insert.
        /// </summary>
        private async Task SyncFromAsync(SyncItem item)
        {
            var continueSendRequest = true;
            // Page size. Example: 250 waiting records arrive as 100, 100, then 50, and the short
            // page ends the loop; exactly 200 need a third request that returns 0.
            var quantity = 100;
            do
            {
                // Recomputed each pass, so correct paging depends on the inserted page raising the
                // local maximum Version.
                var maxVersion = (int) typeof(SyncService)
                    .GetMethod("GetMaxVersion", BindingFlags.Instance | BindingFlags.NonPublic)
                    .MakeGenericMethod(item.EntityType).Invoke(this, null);
                var recievedJson = await CallSyncFromApiAsync(item.EntityType.Name, maxVersion, quantity);
                if (recievedJson != null)
                {
                    var genericListType = typeof(List<>);
                    var constructedListType = genericListType.MakeGenericType(item.EntityType);
                    // Deserialises into a List of the runtime entity type; ConvertDateTimesToLocal
                    // and InsertToDatabase rely on that exact list type.
                    var instance = (IList) JsonConvert.DeserializeObject(recievedJson, constructedListType,
                        new JsonSerializerSettings
                        {
                            DateTimeZoneHandling = DateTimeZoneHandling.Local,
                            DateFormatHandling = DateFormatHandling.IsoDateFormat
                        });

                    // A page smaller than quantity is taken as the last one, including an empty
                    // page.
                    if (instance.Count < quantity)
                        continueSendRequest = false;

                    // Empty pages skip the write entirely.
                    if (instance.Count > 0)
                    {
                        // Runs before insertion, so the stored dates are the converted ones.
                        ConvertDateTimesToLocal(instance, item.EntityType);
                        // Invoke returns the Task<bool> from the generic InsertToDatabase, which
                        // is cast and awaited to obtain its result.
                        var isInserted = await (Task<bool>) typeof(SyncService)
                                             .GetMethod("InsertToDatabase", BindingFlags.Instance | BindingFlags.NonPublic)
                                             .MakeGenericMethod(item.EntityType)
                                             .Invoke(this, new object[] {instance});
                        if (!isInserted)
                            throw new Exception("SyncFailed");
                    }
                }
                else
                {
                    // A null body means CallSyncFromApiAsync already handled or reported a
                    // failure, and this throw makes the batch loop report it for the entity and
                    // return false.
                    throw new Exception("SyncFailed");
                }
            } while (continueSendRequest);
        }

        /// <summary>
        /// Changes one date field on each record of four entity types and leaves other types
        /// untouched. The cast works because SyncFromAsync built the list as List of the exact
        /// entity type.
        /// </summary>
        private void ConvertDateTimesToLocal(IList entityObjects, Type entityType)
        {
            if (entityType == typeof(Weight))
            {
                foreach (var item in (List<Weight>) entityObjects)
                {
                    // Keeps the clock ticks but marks them as UTC, whatever Kind they had, then
                    // shifts to the device zone. Example: a 08:00 reading on a device at UTC+2
                    // becomes 10:00.
                    var utcDateTime = new DateTime(item.MeasuermentDate.Ticks, DateTimeKind.Utc);
                    item.MeasuermentDate = TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, TimeZoneInfo.Local);
                }
            }
            else if (entityType == typeof(BloodPressure))
            {
                foreach (var item in (List<BloodPressure>) entityObjects)
                {
                    var utcDateTime = new DateTime(item.TestDate.Ticks, DateTimeKind.Utc);
                    item.TestDate = TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, TimeZoneInfo.Local);
                }
            }
            else if (entityType == typeof(BloodGlucose))
            {
                foreach (var item in (List<BloodGlucose>) entityObjects)
                {
                    var utcDateTime = new DateTime(item.TestDate.Ticks, DateTimeKind.Utc);
                    item.TestDate = TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, TimeZoneInfo.Local);
                }
            }
            else if (entityType == typeof(MigraineAttack))
            {
                foreach (var item in (List<MigraineAttack>) entityObjects)
                {
                    var utcDateTime = new DateTime(item.AttackDate.Ticks, DateTimeKind.Utc);
                    item.AttackDate = TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, TimeZoneInfo.Local);
                }
            }
        }

        /// <summary>
        /// Stores one page in a single WriteAsync call. It returns false after reporting the
        /// failure, with the failing record's Id when one is known.
        /// </summary>
        private async Task<bool> InsertToDatabase<T>(IList<T> entityObjects)
            where T : RealmObject
        {
            // Stays at this text when the failure happens outside the per-record loop.
            var entityId = "NOT Set";
            try
            {
                // The callback receives the Realm used inside the write, and all reads and adds go
                // through it.
                await _realm.WriteAsync(realm =>
                {
                    foreach (var entityObject in entityObjects)
                    {
                        try
                        {
                            // Set by reflection on the property named ISV, so every pulled type
                            // needs that property; this keeps pulled rows out of
                            // GetUnSyncedRecords.
                            entityObject.GetType().GetProperty("ISV").SetValue(entityObject, true);
                            // Links must be resolved before Add so the stored object carries its
                            // references.
                            SetRelatedEntities(entityObject, realm);
                            // The second argument asks Realm to update an existing object with the
                            // same primary key rather than fail on a duplicate.
                            realm.Add(entityObject, true);
                        }
                        catch (Exception)
                        {
                            // Captures the Id of the record that failed, then rethrows so the
                            // failure leaves the write callback and reaches the outer catch.
                            entityId = entityObject.GetType().GetProperty("Id")?.GetValue(entityObject).ToString();
                            throw;
                        }
                    }
                });
    
                return true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, new Dictionary<string, string>
                {
                    {"UserId", Settings.CurrentUserId},
                    {"EntityName", typeof(T).Name},
                    {"DataCount", entityObjects.Count().ToString()},
                    {"Id", entityId},
                    {"Time", DateTimeOffset.Now.ToString()}
                });

                return false;
            }
        }

        /// <summary>
        /// T is the entity type from InsertToDatabase, so the branches below cover the types that
        /// need references. Each reference is looked up by its Id field among objects already in
        /// the Realm and is set to null when none matches.
        /// </summary>
        private void SetRelatedEntities<T>(T entityObject, Realm realm)
            where T : RealmObject
        {
            if (typeof(T) == typeof(BloodGlucose))
            {
                var bGlucose = entityObject as BloodGlucose;
                // A TestState that has not been pulled yet leaves this reference null, which is
                // why referenced types need a lower Order.
                bGlucose.TestState = realm.All<TestState>().FirstOrDefault(t => t.Id == bGlucose.TestStateId);
                bGlucose.User = realm.All<User>().FirstOrDefault(u => u.Id == bGlucose.UserId);
                bGlucose.UserMedicalDevice =
                    realm.All<UserMedicalDevice>().FirstOrDefault(d => d.Id == bGlucose.UserMedicalDeviceId);
                bGlucose.MixInsulinType = realm.All<MixInsulinType>().FirstOrDefault(i => i.Id == bGlucose.MixInsulinTypeId);
                bGlucose.NphInsulinType = realm.All<NphInsulinType>().FirstOrDefault(i => i.Id == bGlucose.NphInsulinTypeId);
                bGlucose.RegularInsulinType = realm.All<RegularInsulinType>().FirstOrDefault(i => i.Id == bGlucose.RegularInsulinTypeId);
            }
            else if (typeof(T) == typeof(MigraineAttack))
            {
                var attack = entityObject as MigraineAttack;
                attack.AttackSeverity =
                    realm.All<AttackSeverity>().FirstOrDefault(a => a.Id == attack.AttackSeverityId);
                attack.User = realm.All<User>().FirstOrDefault(u => u.Id == attack.UserId);
            }
            else if (typeof(T) == typeof(BloodPressure))
            {
                var bp = entityObject as BloodPressure;
                bp.TestSituation = realm.All<TestSituation>().FirstOrDefault(t => t.Id == bp.TestSituationId);
                bp.User = realm.All<User>().FirstOrDefault(u => u.Id == bp.UserId);
                bp.UserMedicalDevice = realm.All<UserMedicalDevice>().FirstOrDefault(d => d.Id == bp.UserMedicalDeviceId);
            }
            else if (typeof(T) == typeof(Weight))
            {
                var weight = entityObject as Weight;
                weight.User = realm.All<User>().FirstOrDefault(u => u.Id == weight.UserId);
                weight.UserMedicalDevice = realm.All<UserMedicalDevice>().FirstOrDefault(d => d.Id == weight.UserMedicalDeviceId);
            }
            else if (typeof(T) == typeof(UserProfile))
            {
                var userProfile = entityObject as UserProfile;
                userProfile.User = realm.All<User>().FirstOrDefault(u => u.Id == userProfile.UserId);
                userProfile.BloodType = realm.All<BloodType>().FirstOrDefault(b => b.Id == userProfile.BloodTypeId);
                userProfile.Gender = realm.All<Gender>().FirstOrDefault(g => g.Id == userProfile.GenderId);
                userProfile.RegularInsulinType = realm.All<RegularInsulinType>().FirstOrDefault(i => i.Id == userProfile.RegularInsulinTypeId);
                userProfile.NphInsulinType = realm.All<NphInsulinType>().FirstOrDefault(i => i.Id == userProfile.NphInsulinTypeId);
                userProfile.MixInsulinType = realm.All<MixInsulinType>().FirstOrDefault(i => i.Id == userProfile.MixInsulinTypeId);
            }
            else if (typeof(T) == typeof(MigrainePreAttackCondition))
            {
                var mPACondition = entityObject as MigrainePreAttackCondition;
                mPACondition.PreAttackCondition =
                    realm.All<PreAttackCondition>().FirstOrDefault(p => p.Id == mPACondition.PreAttackConditionId);
                mPACondition.MigraineAttack =
                    realm.All<MigraineAttack>().FirstOrDefault(m => m.Id == mPACondition.MigraineAttackId);
            }
            else if (typeof(T) == typeof(Knowledge))
            {
                var knowledge = entityObject as Knowledge;
                knowledge.KnowledgeType =
                    realm.All<KnowledgeType>().FirstOrDefault(k => k.Id == knowledge.KnowledgeTypeId);
            }
            else if (typeof(T) == typeof(MedicalDevice))
            {
                var device = entityObject as MedicalDevice;
                device.MedicalDeviceType =
                    realm.All<MedicalDeviceType>().FirstOrDefault(t => t.Id == device.MedicalDeviceTypeId);
            }
            else if (typeof(T) == typeof(UserMedicalDevice))
            {
                var userDevice = entityObject as UserMedicalDevice;
                userDevice.User = realm.All<User>().FirstOrDefault(u => u.Id == userDevice.UserId);
                userDevice.MedicalDevice =
                    realm.All<MedicalDevice>().FirstOrDefault(m => m.Id == userDevice.MedicalDeviceId);
            }
        }

        /// <summary>
        /// Returns the highest Version stored locally for T, or 0 for an empty table. It covers
        /// more types than GetUnSyncedRecords because pull-only types still need a starting
        /// version.
        /// </summary>
        private int GetMaxVersion<T>()
            where T : RealmObject
        {
            if (typeof(T) == typeof(MigraineAttack))
            {
                var entity = _realm.All<MigraineAttack>().OrderByDescending(x => x.Version).FirstOrDefault();
                // An empty table gives 0, so the first pull asks for everything after version 0.
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(BloodGlucose))
            {
                var entity = _realm.All<BloodGlucose>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(BloodPressure))
            {
                var entity = _realm.All<BloodPressure>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(Weight))
            {
                var entity = _realm.All<Weight>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(AttackSeverity))
            {
                var entity = _realm.All<AttackSeverity>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(TestSituation))
            {
                var entity = _realm.All<TestSituation>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(TestState))
            {
                var entity = _realm.All<TestState>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(User))
            {
                var entity = _realm.All<User>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(UserProfile))
            {
                var entity = _realm.All<UserProfile>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(PreAttackCondition))
            {
                var entity = _realm.All<PreAttackCondition>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(Gender))
            {
                var entity = _realm.All<Gender>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(BloodType))
            {
                var entity = _realm.All<BloodType>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(MigrainePreAttackCondition))
            {
                var entity = _realm.All<MigrainePreAttackCondition>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(KnowledgeType))
            {
                var entity = _realm.All<KnowledgeType>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(Knowledge))
            {
                var entity = _realm.All<Knowledge>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(MedicalDeviceType))
            {
                var entity = _realm.All<MedicalDeviceType>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(MedicalDevice))
            {
                var entity = _realm.All<MedicalDevice>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(UserMedicalDevice))
            {
                var entity = _realm.All<UserMedicalDevice>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(ReminderType))
            {
                var entity = _realm.All<ReminderType>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(RegularInsulinType))
            {
                var entity = _realm.All<RegularInsulinType>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(NphInsulinType))
            {
                var entity = _realm.All<NphInsulinType>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }
            if (typeof(T) == typeof(MixInsulinType))
            {
                var entity = _realm.All<MixInsulinType>().OrderByDescending(x => x.Version).FirstOrDefault();
                return entity?.Version ?? 0;
            }

            throw new ArgumentOutOfRangeException("This type of entity is not fully supported yet.");
        }

        /// <summary>
        /// Returns the raw JSON of one page, or null after any failure; a 401 logs the user out
        /// before returning null.
        /// </summary>
        private async Task<string> CallSyncFromApiAsync(string entityName, int lastVersion, int quantity)
        {
            // latestVersionOfClient and quantity carry the paging state from SyncFromAsync.
            // Example: version 9 with quantity 100 asks for up to 100 records past version 9.
            var request = new Uri(AppConstants.ServerBaseUri,
                $"api/{entityName}Sync/SyncFromServer?latestVersionOfClient={lastVersion}&quantity={quantity}");

            var policy = _policyRegistry.Get<IAsyncPolicy>(AppConstants.ApiCallPolicyKey);
            try
            {
                return await policy.ExecuteAsync(()=> SendSyncFromRequestAsync(request));
            }
            catch (FlurlHttpException flurlHttpException)
            {
                if (flurlHttpException.Call.Completed)
                {
                    if (flurlHttpException.Call.HttpStatus == HttpStatusCode.Unauthorized)
                    {
                        await ((App)App.Current).LogoutUserAsync();
                    }
                    else
                    {
                        Crashes.TrackError(flurlHttpException, new Dictionary<string, string>
                        {
                            {"UserId", Settings.CurrentUserId},
                            {"EntityName", entityName},
                            {"LastVersion", lastVersion.ToString()},
                            {"ResponseBody", await flurlHttpException.Call.Response.Content.ReadAsStringAsync()},
                            {"RequestBody", flurlHttpException.Call.RequestBody},
                            {"Time", DateTimeOffset.Now.ToString()}
                        });
                    }
                }

                // Null is the only failure signal here. SyncFromAsync turns it into an exception.
                return null;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, new Dictionary<string, string>
                {
                    {"UserId", Settings.CurrentUserId},
                    {"EntityName", entityName},
                    {"LastVersion", lastVersion.ToString()},
                    {"Time", DateTimeOffset.Now.ToString()}

                });
                return null;
            }
        }

        /// <summary>
        /// Reads the current token on each attempt, like SendSyncToRequestAsync.
        /// </summary>
        private static async Task<string> SendSyncFromRequestAsync(Uri request)
        {
            return await $"{request}".WithOAuthBearerToken(Settings.CurrentUserToken).GetStringAsync();
        }
        
        /// <summary>
        /// Virtual so derived classes can change how progress is raised; the null check skips the
        /// call when no handler is attached.
        /// </summary>
        protected virtual void OnCompletedPercentChanged(PercentChangedEventArgs e)
        {
            CompletedPercentChanged?.Invoke(this, e);
        }

        protected virtual void OnRequiredItemsSynced()
        {
            RequiredItemsSynced?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSyncFullyCompletedSuccessfully()
        {
            SyncFullyCompletedSuccessfully?.Invoke(this, EventArgs.Empty);
        }
        #endregion


        /// <summary>
        /// Builds the item list from a list of types by looking each up in
        /// SyncConfigurations.SyncItems, keeping the caller's order.
        /// </summary>
        public class SyncConfig
        {
            public SyncConfig(List<Type> types)
            {
                SyncItems = new List<SyncItem>();
                foreach (var type in types)
                {
                    // A type with no entry leaves syncItem null, and that null is still added to
                    // the list.
                    SyncConfigurations.SyncItems.TryGetValue(type, out SyncItem syncItem);
                    SyncItems.Add(syncItem);
                }
            }

            public List<SyncItem> SyncItems { get; }
        }

        /// <summary>
        /// Settings for one entity type. Order sets its position in a batch, WaitToComplete places
        /// it in the awaited batch, OnlySyncFrom skips pushing, and IncludeInGetVolume makes its
        /// pull depend on the volume response.
        /// </summary>
        public class SyncItem
        {
            public Type EntityType { get; set; }
            public int Order { get; set; }
            public bool WaitToComplete { get; set; }
            public bool OnlySyncFrom { get; set; }
            public bool IncludeInGetVolume { get; set; }
        }
    }
}
