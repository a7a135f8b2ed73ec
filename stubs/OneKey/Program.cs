// Stand-in for the OneKey sign-in service, which can't be had here. POST /maxkey/api/oauth/v20/me with the form
// field access_token answers the user listed under that token in appsettings.json ("Tokens"), and a JSON body
// with an "error" field for any other token.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

app.MapPost("/maxkey/api/oauth/v20/me", async (HttpRequest request, IConfiguration configuration) =>
{
    var form = await request.ReadFormAsync();
    var user = configuration.GetSection("Tokens").GetChildren().FirstOrDefault(t => t.Key == form["access_token"]);
    return user == null
        ? Results.Json(new { error = "invalid_token" })
        : Results.Json(user.GetChildren().ToDictionary(field => field.Key, field => field.Value));
});

app.Run();
