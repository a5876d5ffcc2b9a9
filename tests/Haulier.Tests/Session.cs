/*
 * Starts the portal replacement as an ASP.NET Core app on a loopback port and seeds it with Data.
 * Creates a phone whose WorkingURL preference points at that portal. Tests drive the phone through
 * Run, which keeps the last screen, and read or change the portal's data through the Store
 * resolved from the portal's services. Start must be awaited before use, because the portal's
 * address is known only once it has started. Disposing stops the portal.
 */
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using StandIn;

namespace Haulier.Tests;

/// <summary>The portal replacement on 127.0.0.1 with this test's own data, and a new phone pointed at it.</summary>
public sealed class Session : IAsyncDisposable
{
    /// <summary>
    /// Seed data: user driver, load 1001 with three deliveries (two at site 900 and one collection
    /// at site 901), and transfer load 2002 with none; the tests' expected IDs and rows come from
    /// here.
    /// </summary>
    public const string Data = """
        {"users": [{"username": "driver", "password": "haulier"}],
         "loads": [
          {"nid": "100", "type": "load", "title": "1001", "date_delivery_day": "10122026070000", "transfer": "0", "deliveries": [
            {"nid": "101", "delivery_id": "5001", "sequence": "1", "delivery_type": "delivery", "delivery_status": "awaiting_delivery",
             "site_nid": "900", "site_address": "Unit 4\nMill Lane", "site_postcode": "CV7 9HZ", "signature": null},
            {"nid": "102", "delivery_id": "5002", "sequence": "2", "delivery_type": "delivery", "delivery_status": "awaiting_delivery",
             "site_nid": "900", "site_address": "Unit 4\nMill Lane", "site_postcode": "CV7 9HZ", "signature": null},
            {"nid": "103", "delivery_id": "5003", "sequence": "3", "delivery_type": "collection", "delivery_status": "awaiting_delivery",
             "site_nid": "901", "site_address": "12 High Street", "site_postcode": "CV21 2AA", "signature": null}]},
          {"nid": "200", "type": "load", "title": "2002", "date_delivery_day": "10122026070000", "transfer": "1", "deliveries": []}],
         "sites": [{"nid": "900", "contacts": [{"name": "Sam Stores", "telephone": "024 7600 0000", "mobile": "07700 900001"}]}]}
        """;

    readonly WebApplication _portal;
    public Store Store { get; }
    public Phone Phone { get; }
    public string Screen { get; private set; }

    Session(WebApplication portal, params (string, string)[] preferences)
    {
        _portal = portal;
        Store = portal.Services.GetRequiredService<Store>();
        // The started portal's first bound URL, with a slash added, becomes the WorkingURL
        // preference, followed by any preferences the caller passed.
        Phone = new Phone(null, [("WorkingURL", portal.Urls.First() + "/"), .. preferences]);
        Screen = Phone.Screen();
    }

    public static async Task<Session> Start(params (string, string)[] preferences)
    {
        // Port 0 lets the OS choose a free port, so each session's portal gets its own address.
        var builder = WebApplication.CreateBuilder(["--urls", "http://127.0.0.1:0"]);
        // With the providers cleared, the portal writes no log output during tests.
        builder.Logging.ClearProviders();
        var portal = PortalApp.Build(builder, Data);
        await portal.StartAsync();
        return new Session(portal, preferences);
    }

    /// <summary>Runs the commands, one a line, and keeps the last screen.</summary>
    public string Run(string commands)
    {
        // Empty lines are dropped and each line is trimmed, so multi-line command strings work;
        // each command replaces Screen, and only the last screen is returned.
        foreach (var line in commands.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            Screen = Phone.Run(line);
        return Screen;
    }

    public string LogIn() => Run("type eUsername driver\ntype ePassword haulier\ntap Login");

    /// <summary>Logged in, load 1001 downloaded and the driver's details confirmed: the delivery list.</summary>
    public string Downloaded()
    {
        LogIn();
        return Run("type eLoadID 1001\ntap Start new Delivery\ntype eDriver Bob\ntype eRegistration AB12CDE\ntap Confirm Details");
    }

    /// <summary>
    /// The null-forgiving operator only silences the warning, so a nid missing from the store gives
    /// the caller a null.
    /// </summary>
    public JsonObject Node(string nid) => Store.Node(nid)!;

    public async ValueTask DisposeAsync() => await _portal.DisposeAsync();
}
