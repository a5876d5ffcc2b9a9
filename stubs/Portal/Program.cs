// The portal replacement: `dotnet run --project stubs/Portal -- --urls http://127.0.0.1:5080 --data stubs/Portal/sample.json`.
var builder = WebApplication.CreateBuilder(args);
PortalApp.Build(builder, File.ReadAllText(builder.Configuration["data"] ?? "sample.json")).Run();
