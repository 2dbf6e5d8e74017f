// Stands in for the back-end server's account service: OAuth sign-in, phone login by SMS, registration, profile edit, password reset and change, device assignment.
namespace ApiServer
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Routing;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Net;
    using System.Text.RegularExpressions;

    public static class AccountApi
    {
        public static void Map(WebApplication app, RouteGroupBuilder authenticated, ServerStore store)
        {
            // A plain sign-in stand-in: OAuth password grant over the users the store holds.
            app.MapPost("/oauth/token", async (HttpContext context) =>
            {
                if (!context.Request.HasFormContentType)
                    return Results.BadRequest(new { error = "invalid_request", error_description = "The request must be form-encoded." });
                var form = await context.Request.ReadFormAsync();
                var user = form["grant_type"] == "password" ? store.FindUser(form["username"], form["password"]) : null;
                if (user == null)
                    return Results.BadRequest(new { error = "invalid_grant", error_description = "The user name or password is incorrect." });
                return Results.Json(new { access_token = store.IssueToken(user), token_type = "bearer", expires_in = 1209600 });
            });

            // Step 1 of phone login: a 4-digit code goes out by SMS (here: the console and store.SentSms).
            app.MapPost("api/phone/VerifyPhoneNumber", async (HttpContext context) =>
            {
                var phone = Http.Digits(Http.Str(await Http.ReadObjectAsync(context.Request), "PhoneNumber", "Phone"));
                if (phone == null || !Regex.IsMatch(phone, @"^09\d{9}$"))
                    return Http.Json(new { Status = 1, StatusDisplayTitle = "قالب شماره موبایل نادرست است", StatusDescription = "شماره موبایل باید ۱۱ رقم باشد و با ۰۹ شروع شود.", Token = (string)null });
                var token = store.StartPhoneVerification(phone);
                return Http.Json(new { Status = 0, Token = token, StatusDisplayTitle = "موفق", StatusDescription = $"کد تایید به شماره {phone} پیامک شد." });
            });

            // Step 2: the code buys the user name and password (the user is created on first login).
            app.MapPost("api/app/GetUserPassBySms", async (HttpContext context) =>
            {
                var body = await Http.ReadObjectAsync(context.Request);
                var phone = Http.Digits(Http.Str(body, "Phone", "PhoneNumber"));
                var status = store.CheckPhoneCode(phone, Http.Str(body, "AuthToken", "Token"), Http.Digits(Http.Str(body, "VerificationCode", "Code")));
                if (status != 0)
                    return Http.Json(new
                    {
                        Username = (string)null, Password = (string)null, Status = status,
                        StatusDisplayTitle = status == 1 ? "کد تایید صحیح نمی باشد" : "کد تایید منقضی شده است، دوباره درخواست کنید",
                        StatusDescription = status == 1 ? "IncorrectVerificationCode" : "VerificationCodeExpired",
                    });
                JObject user;
                lock (store.Gate)
                {
                    user = store.FindUserByPhone(phone);
                    if (user == null)
                    {
                        user = store.CreateUser(phone, null, null, null, null, phone, new JObject { ["ShowProfileOnNextLogin"] = true });
                        store.SetPassword(user, ServerStore.Hash(store.SmsPasswordFor(user)));
                    }
                }
                return Http.Json(new { Username = (string)user["UserName"], Password = store.SmsPasswordFor(user), Status = 0, StatusDisplayTitle = "موفق", StatusDescription = "Success" });
            });

            app.MapPost("api/app/RegisterUser", async (HttpContext context) =>
            {
                var dto = await Http.ReadObjectAsync(context.Request, parseDates: false);
                var user = Http.Get(dto, "User") as JObject;
                var userName = Http.Str(user, "UserName")?.Trim();
                var hash = Http.Str(user, "ClientPassword");
                if (string.IsNullOrEmpty(userName))
                    return Http.Text("نام کاربری وارد نشده است");
                if (hash == null || !Regex.IsMatch(hash, "^[0-9A-Fa-f]{64}$"))
                    return Http.Text("رمز عبور وارد نشده است");
                lock (store.Gate)
                {
                    if (store.FindUserByName(userName) != null)
                        return Http.Text("این نام کاربری قبلا ثبت شده است");
                    var created = store.CreateUser(userName, hash, Http.Str(user, "FirstName"), Http.Str(user, "LastName"), Http.Str(user, "Email"),
                        Http.Digits(Http.Str(user, "PhoneNumber")), ProfileFields(dto));
                    return Http.Json(new { Id = (string)created["Id"] });
                }
            });

            authenticated.MapPost("api/app/EditUser", async (HttpContext context) =>
            {
                var dto = await Http.ReadObjectAsync(context.Request, parseDates: false);
                var user = Http.User(context);
                lock (store.Gate)
                {
                    if (Http.Get(dto, "User") is JObject fields)
                    {
                        foreach (var name in ServerStore.EditableUserFields)
                            if (Http.Str(fields, name) is string value)
                                user[name] = name == "PhoneNumber" ? Http.Digits(value) : value;
                        store.Touch("User", user);
                    }
                    var profile = store.ProfileOf((string)user["Id"]);
                    if (profile == null)
                        store.CreateProfile((string)user["Id"], ProfileFields(dto));
                    else
                    {
                        profile.Merge(ProfileFields(dto));
                        store.Touch("UserProfile", profile);
                    }
                }
                return Results.Ok();
            });

            app.MapPost("api/security/RemindPassword", async (HttpContext context) =>
            {
                var user = store.FindUserByEmail(Http.Str(await Http.ReadObjectAsync(context.Request), "Email"));
                if (user == null)
                    return Http.Text("کاربری با این ایمیل یافت نشد");
                store.StartPasswordReset(user, Http.BaseUrl(context.Request));
                return Results.Ok();
            });

            // The page the reset mail links to: a form, and its post sets the new password.
            app.MapGet("security/ResetPassword", (string token) => Results.Content(
                $"<!DOCTYPE html><html dir=\"rtl\"><head><meta charset=\"utf-8\"><title>بازیابی رمز عبور</title></head><body><form method=\"post\">" +
                $"<input type=\"hidden\" name=\"token\" value=\"{WebUtility.HtmlEncode(token)}\"><label>رمز عبور جدید <input type=\"password\" name=\"password\"></label>" +
                "<button type=\"submit\">ثبت</button></form></body></html>", "text/html; charset=utf-8"));
            app.MapPost("security/ResetPassword", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                if (!Regex.IsMatch(form["password"].ToString(), @"\w{3,}"))
                    return Http.Text("رمز عبور باید حداقل ۳ کاراکتر باشد");
                return store.ResetPassword(form["token"], form["password"])
                    ? Results.Content("<!DOCTYPE html><html dir=\"rtl\"><head><meta charset=\"utf-8\"></head><body>رمز عبور تغییر کرد.</body></html>", "text/html; charset=utf-8")
                    : Http.Text("پیوند بازیابی نامعتبر است یا قبلا استفاده شده است");
            });

            authenticated.MapPost("api/security/ChangePassword", async (HttpContext context) =>
            {
                var body = await Http.ReadObjectAsync(context.Request);
                var user = Http.User(context);
                var userId = Http.Str(body, "UserId");
                if (userId != null && !string.Equals(userId, (string)user["Id"], StringComparison.OrdinalIgnoreCase))
                    return Http.Text("تغییر رمز عبور کاربر دیگر مجاز نیست", 403);
                var newPassword = Http.Str(body, "NewPassword") ?? "";
                if (!store.PasswordMatches(user, Http.Str(body, "CurrentPassword") ?? ""))
                    return Http.Text("رمز عبور فعلی صحیح نمی باشد");
                if (!Regex.IsMatch(newPassword, @"\w{3,}"))
                    return Http.Text("رمز عبور جدید باید حداقل ۳ کاراکتر باشد");
                store.SetPassword(user, ServerStore.Hash(newPassword));
                return Results.Ok();
            });

            authenticated.MapPost("api/app/SetDeviceAssignment", async (HttpContext context) =>
            {
                var body = await Http.ReadObjectAsync(context.Request);
                lock (store.Gate)
                    store.DeviceAssignments.Add(new DeviceAssignment(Http.UserId(context), Http.Str(body, "DeviceId"), (bool?)Http.Get(body, "SyncConfiguration") ?? false,
                        Http.Str(body, "AppVersionNumber"), (int?)Http.Get(body, "OperatingSystem") ?? 0, DateTimeOffset.UtcNow));
                return Results.Ok();
            });
        }

        /// <summary>The UserProfile fields of a RegisterUserDto; zero or empty values are left out, so defaults or the stored values stay.</summary>
        private static JObject ProfileFields(JObject dto)
        {
            var profile = new JObject();
            void Copy(string from, string to = null)
            {
                var token = Http.Get(dto, from);
                if (token != null && !(token.Type == JTokenType.Integer && (long)token == 0) && !(token.Type == JTokenType.String && (string)token == ""))
                    profile[to ?? from] = token;
            }
            foreach (var name in new[] { "Height", "GenderId", "BloodTypeId", "MinimumBeforeMeal", "MaximumBeforeMeal", "MinimumAfterMeal", "MaximumAfterMeal", "MinimumHbA1c", "MaximumHbA1c", "RegularInsulinTypeId", "MixInsulinTypeId" })
                Copy(name);
            Copy("NPHInsulinTypeId", "NphInsulinTypeId");
            // The day as the app wrote it (its local date), whatever offset follows.
            var birth = Http.Str(dto, "DateOfBirth");
            if (birth != null && birth.Length >= 10 && DateTime.TryParseExact(birth.Substring(0, 10), "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out var date) && date.Year > 1)
                profile["DateOfBirth"] = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            if (Http.Get(dto, "ShowProfileOnNextLogin") is JToken show)
                profile["ShowProfileOnNextLogin"] = show;
            return profile;
        }
    }
}
