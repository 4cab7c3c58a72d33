/*
 * Builds the API host with controllers, SQLite-backed Identity, the custom token provider, bearer
 * authentication and SignalR, then creates the schema and serves. Repositories and GroupHub read
 * the static values assigned here.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StudyLib.API;
using StudyLib.API.Data;
using StudyLib.API.Models.Identity;

var builder = WebApplication.CreateBuilder(args);

// This must run before any context is created. The tests override this setting to point at a
// temporary file.
ApplicationDbContext.ConnectionString = builder.Configuration.GetConnectionString("DefaultConnection");
builder.Services.AddControllers()
    .AddJsonOptions(o => o.JsonSerializerOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles);
builder.Services.AddDbContext<ApplicationDbContext>();
builder.Services.AddIdentityCore<ApplicationUser>()
    .AddEntityFrameworkStores<ApplicationDbContext>()
    .AddTokenProvider<StudyLibTokenProvider>("StudyLibTokenProvider");
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(o => o.TokenValidationParameters = StudyLibTokenProvider.ValidationParameters(builder.Configuration["Jwt:Key"]));
builder.Services.AddSignalR();

var app = builder.Build();

using (var context = new ApplicationDbContext())
{
    // Creates the schema only when the database is missing, and leaves an existing one as it is.
    context.Database.EnsureCreated();
}
// The static notify methods need this set before any request arrives.
GroupHub.HubContext = app.Services.GetRequiredService<IHubContext<GroupHub>>();

app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.MapHub<GroupHub>("/hubs/group");

app.Run();
