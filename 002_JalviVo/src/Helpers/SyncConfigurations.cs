using System;
using System.Collections.Generic;
using System.Linq;
using JalviVo.Models;
using JalviVo.Services;

namespace JalviVo.Helpers
{
    /// <summary>
    /// How each entity type syncs, and the fixed sets of types that each kind of sync carries.
    /// The configurations are single instances: callers compare them by reference.
    /// </summary>
    public static class SyncConfigurations
    {
        /// <summary>
        /// Order puts a type after the types its records link to. Reference data and the device
        /// catalogue only come from the server.
        /// </summary>
        public static readonly Dictionary<Type, SyncService.SyncItem> SyncItems = new List<SyncService.SyncItem>
        {
            Item<User>(0, onlySyncFrom: false),
            Item<TestState>(1),
            Item<TestSituation>(1),
            Item<RegularInsulinType>(1),
            Item<NphInsulinType>(1),
            Item<MixInsulinType>(1),
            Item<Gender>(1),
            Item<BloodType>(1),
            Item<AttackSeverity>(1),
            Item<PreAttackCondition>(1),
            Item<ReminderType>(1),
            Item<MedicalDeviceType>(1),
            Item<MedicalDevice>(2),
            Item<UserProfile>(2, onlySyncFrom: false),
            Item<UserMedicalDevice>(3),
            Item<BloodGlucose>(4, onlySyncFrom: false),
            Item<BloodPressure>(4, onlySyncFrom: false),
            Item<Weight>(4, onlySyncFrom: false),
            Item<MigraineAttack>(4, onlySyncFrom: false),
            Item<MigrainePreAttackCondition>(5, onlySyncFrom: false),
            // Articles are the largest pull, so they follow in the background.
            Item<KnowledgeType>(6, waitToComplete: false),
            Item<Knowledge>(7, waitToComplete: false)
        }.ToDictionary(item => item.EntityType);

        private static readonly List<Type> AllTypes = new List<Type>(SyncItems.Keys);

        private static readonly List<Type> UserRecordTypes = new List<Type>
        {
            typeof(UserProfile), typeof(BloodGlucose), typeof(BloodPressure), typeof(Weight),
            typeof(MigraineAttack), typeof(MigrainePreAttackCondition)
        };

        public static readonly SyncService.SyncConfig StartupSyncConfig = new SyncService.SyncConfig(AllTypes);

        public static readonly SyncService.SyncConfig ManualSyncConfig = new SyncService.SyncConfig(AllTypes);

        public static readonly SyncService.SyncConfig ShutDownSyncConfig = new SyncService.SyncConfig(UserRecordTypes);

        public static readonly SyncService.SyncConfig IntervalSyncConfig = new SyncService.SyncConfig(UserRecordTypes);

        public static readonly SyncService.SyncConfig MedicalDeviceConfig = new SyncService.SyncConfig(new List<Type>
        {
            typeof(MedicalDeviceType), typeof(MedicalDevice), typeof(UserMedicalDevice)
        });

        public static readonly SyncService.SyncConfig AfterEditUserConfig = new SyncService.SyncConfig(new List<Type> { typeof(User), typeof(UserProfile) });

        private static SyncService.SyncItem Item<T>(int order, bool onlySyncFrom = true, bool waitToComplete = true)
        {
            return new SyncService.SyncItem
            {
                EntityType = typeof(T),
                Order = order,
                WaitToComplete = waitToComplete,
                OnlySyncFrom = onlySyncFrom,
                IncludeInGetVolume = true
            };
        }
    }
}
