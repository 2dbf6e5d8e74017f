// Stands in for the app's back-end server (token endpoint, web API, OData service), which can't be had here.
// State is in memory, filled at start from seed.json beside it. Bind it to loopback with --urls.
namespace ApiServer
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Http;
    using System.IO;
    using System.Threading.Tasks;

    public class Program
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var store = ServerStore.Load(Path.Combine(System.AppContext.BaseDirectory, "seed.json"));

            // A plain sign-in stand-in: OAuth password grant over the users the store holds.
            app.MapPost("/oauth/token", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                var user = form["grant_type"] == "password" ? store.FindUser(form["username"], form["password"]) : null;
                if (user == null)
                    return Results.BadRequest(new { error = "invalid_grant", error_description = "The user name or password is incorrect." });
                return Results.Json(new { access_token = store.IssueToken(user), token_type = "bearer", expires_in = 1209600 });
            });

            return app;
        }
    }
}
