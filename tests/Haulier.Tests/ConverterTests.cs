/*
 * Deserializes portal-shaped JSON into the Delivery and Load models and serializes them through
 * SelectivePropertyJConvert. The checks cover numbers sent as strings, enum names, Unix seconds,
 * packed date strings, JSON arrays embedded as strings and the flag strings "1" and "0" all
 * mapping to typed members. Writing includes only the members the converter is given, under their
 * portal names.
 */
using System.Text.Json;
using Haulier.Database.Converters;
using Haulier.Database.Models;
using StandIn;

namespace Haulier.Tests;

/// <summary>The JSON converters on the portal's string forms, through the models that name them.</summary>
public class ConverterTests
{
    [Fact]
    public void ADeliveryReadsFromThePortalsStrings()
    {
        var delivery = JsonSerializer.Deserialize<Delivery>("""
            {"nid":"51","delivery_id":"","sequence":"2","delivery_type":"collection","delivery_status":"delivered_with_problem",
             "dispatch_photos":"[]","driver_photos":"[\"7\",\"8\"]","date_delivered":"1700000000","site_nid":9,
             "attachments":"[{\"filename\":\"plan.pdf\",\"url\":\"http://x/plan.pdf\"}]","signature":null}
            """)!;

        // Numbers arrive as strings and an empty delivery_id reads as 0, while site_nid also works
        // as a plain number.
        Assert.Equal((51, 0, 2, 9), (delivery.Nid, delivery.DeliveryID, delivery.Sequence, delivery.SiteNid));
        Assert.Equal(DeliveryTypeOptions.Collection, delivery.Type);
        Assert.Equal(DeliveryStatusOptions.DeliveredWithProblem, delivery.DeliveryStatus);
        // An embedded empty array gives null rather than an empty list, while ["7","8"] gives the
        // numbers 7 and 8.
        Assert.Null(delivery.ExistingDispatchPhotos);
        Assert.Equal([7, 8], delivery.ExistingDriverPhotos);
        // date_delivered holds Unix seconds, read as UTC.
        Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), delivery.DateDelivered);
        Assert.Equal("plan.pdf", delivery.Attachments.Single().FileName);
    }

    [Fact]
    public void ALoadReadsItsTimestampAndTransferFlag()
    {
        var load = JsonSerializer.Deserialize<Load>("""{"title":"1001","date_delivery_day":"10122026083000","photo":[{"fid":"7"}],"transfer":"1"}""")!;
        // date_delivery_day packs day, month, year, hour, minute and second, so 10122026083000
        // reads as 10 December 2026 08:30:00.
        Assert.Equal(new DateTime(2026, 12, 10, 8, 30, 0), load.DateDeliveryDay);
        Assert.True(load.Transfer);
        Assert.False(JsonSerializer.Deserialize<Load>("""{"transfer":"0"}""")!.Transfer);
        // An empty date string gives default(DateTime) rather than an error.
        Assert.Equal(default, JsonSerializer.Deserialize<Delivery>("""{"date_delivered":""}""")!.DateDelivered);
    }

    [Fact]
    public void SelectivePropertyWritesOnlyTheNamedFieldsWithTheirConverters()
    {
        _ = new Phone();
        var delivery = new Delivery { DeliveryStatus = DeliveryStatusOptions.DeliveryMissed, NoteMadeByDriver = "closed", Recipient = "Ann", Sequence = 3 };
        var options = new JsonSerializerOptions { Converters = { new SelectivePropertyJConvert<Delivery>(["DeliveryStatus", "NoteMadeByDriver"]) } };
        // Only the two named members are written, under their JSON names, with DeliveryMissed
        // written as failed. Recipient and Sequence are left out.
        Assert.Equal("""{"delivery_status":"failed","status_notes":"closed"}""", JsonSerializer.Serialize(delivery, options));

        var load = new Load { Driver = "Bob" };
        options = new JsonSerializerOptions { Converters = { new SelectivePropertyJConvert<Load>([nameof(Load.Driver), nameof(Load.AppVersion), nameof(Load.ExistingPhotos)]) } };
        // Members that were never set are still written when named: AppVersion gives 1.0.0 and
        // ExistingPhotos gives the string load.
        Assert.Equal("""{"driver":"Bob","haulier_version":"1.0.0","photo":"load"}""", JsonSerializer.Serialize(load, options));
    }
}
