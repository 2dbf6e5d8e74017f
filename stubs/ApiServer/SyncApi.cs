// Stands in for the back-end server's sync service: api/SyncGeneral/GetVolume and api/{Entity}Sync/SyncToServer|SyncFromServer over the store's entity rows.
namespace ApiServer
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Routing;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class SyncApi
    {
        public static void Map(RouteGroupBuilder authenticated, ServerStore store)
        {
            // Which of the asked entities have rows this user can see that are newer than the app's highest Version.
            authenticated.MapPost("api/SyncGeneral/GetVolume", async (HttpContext context) =>
            {
                if (await Http.ReadJsonAsync(context.Request) is not JArray asked)
                    return Http.Text("فهرست موجودیت ها ارسال نشده است");
                var answer = new List<object>();
                foreach (var item in asked.OfType<JObject>())
                {
                    var entity = Http.Str(item, "EntityName");
                    var max = (int?)Http.Get(item, "MaxVersion") ?? 0;
                    var count = store.IsEntity(entity) ? store.Visible(entity, Http.UserId(context)).Count(r => r.Version > max) : 0;
                    if (count > 0)
                        answer.Add(new { Entity = entity, Count = count });
                }
                return Http.Json(answer);
            });

            // Upsert by Id; each written row gets a new Version. Shared (lookup) entities are not the app's to change: their rows are ignored.
            authenticated.MapPost("api/{entity}Sync/SyncToServer", async (HttpContext context, string entity) =>
            {
                if (!store.IsEntity(entity))
                    return Http.Text($"موجودیت {entity} شناخته نشده است", 404);
                if (await Http.ReadJsonAsync(context.Request) is not JArray rows || rows.Any(r => r is not JObject o || !Guid.TryParse(Http.Str(o, "Id"), out _)))
                    return Http.Text("هر رکورد باید شناسه (Id) معتبر داشته باشد");
                var userId = Http.UserId(context);
                var written = new List<object>();
                lock (store.Gate)
                {
                    foreach (JObject row in rows)
                    {
                        var saved = Write(store, entity, row, userId);
                        if (saved != null)
                            written.Add(new { Id = (string)saved["Id"], Version = (int)saved["Version"] });
                    }
                }
                return Http.Json(written);
            });

            // Rows newer than the app's highest Version, by Version, at most quantity; soft-deleted rows come too.
            authenticated.MapGet("api/{entity}Sync/SyncFromServer", (HttpContext context, string entity, int? latestVersionOfClient, int? quantity) =>
            {
                if (!store.IsEntity(entity))
                    return Http.Text($"موجودیت {entity} شناخته نشده است", 404);
                var latest = latestVersionOfClient ?? 0;
                var rows = store.Visible(entity, Http.UserId(context)).Where(r => r.Version > latest).OrderBy(r => r.Version)
                    .Take(Math.Clamp(quantity ?? 100, 1, 1000)).Select(r => r.Data).ToList();
                return Http.Json(rows);
            });
        }

        /// <summary>Writes one pushed row for the user, or returns null when it is not theirs to write.</summary>
        private static JObject Write(ServerStore store, string entity, JObject row, string userId)
        {
            var id = Http.Str(row, "Id");
            var existing = store.Find(entity, id);
            if (!ServerStore.IsUserEntity(entity) || (existing != null && existing.OwnerId != userId))
                return null;
            if (entity == "User")
            {
                // Only the user's own row, and not its name or password: those change through the account endpoints.
                if (existing == null)
                    return null;
                foreach (var name in ServerStore.EditableUserFields)
                    if (row.GetValue(name, StringComparison.OrdinalIgnoreCase) is JToken value)
                        existing.Data[name] = value;
                store.Touch(entity, existing.Data);
                return existing.Data;
            }
            if (entity == "MigrainePreAttackCondition" && store.Find("MigraineAttack", Http.Str(row, "MigraineAttackId")) is SyncRow attack && attack.OwnerId != userId)
                return null;
            // Last writer wins; members the push leaves out keep their stored values.
            var data = (JObject)(existing?.Data.DeepClone() ?? new JObject());
            data.Merge(row, new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Merge });
            data["Id"] = id;
            data["IsDeleted"] = (bool?)Http.Get(row, "IsDeleted") ?? false;
            if (entity != "MigrainePreAttackCondition")
                data["UserId"] = userId;
            if (entity == "UserMedicalDevice")
                data["CreatedById"] = existing?.Data["CreatedById"] ?? userId;
            return store.Put(entity, data, userId);
        }
    }
}
