/*
 * Exercises the database, file and functions services that the started app registers, using loads
 * saved directly rather than downloaded. The tests cover reading a load back with its photos and
 * signature, picking the drops that share a site, saving one picture to several drops, clearing
 * the syncing flag after a failed send, and deleting rows and files.
 */
using Haulier.Database.Models;
using Haulier.Services.Interface;
using StandIn;

namespace Haulier.Tests;

/// <summary>The local data through the app's own services, as the started app registers them.</summary>
public class DataTests
{
    /// <summary>
    /// Field initializers run in order, so the phone exists before App.GetService resolves the
    /// three services below.
    /// </summary>
    readonly Phone _phone = new();
    readonly IDatabaseService _database = App.GetService<IDatabaseService>();
    readonly IFileService _files = App.GetService<IFileService>();
    readonly IFunctionsService _functions = App.GetService<IFunctionsService>();

    /// <summary>
    /// Each call gives a new five-byte stream, and the tests check that length on the saved files.
    /// </summary>
    static MemoryStream Picture() => new([1, 2, 3, 4, 5]);

    /// <summary>
    /// Drops 51 and 52 share site 9 while 53 is alone at site 10, which gives a multi-drop to split
    /// by site.
    /// </summary>
    Load SavedMultiDropLoad()
    {
        var load = new Load { Nid = 50, Title = "1001" };
        load.Deliveries.Add(new Delivery { Nid = 51, SiteNid = 9 });
        load.Deliveries.Add(new Delivery { Nid = 52, SiteNid = 9 });
        load.Deliveries.Add(new Delivery { Nid = 53, SiteNid = 10 });
        _database.Save(load);
        return load;
    }

    [Fact]
    public async Task ALoadReadsBackWithItsDeliveriesPhotosAndSignature()
    {
        var load = SavedMultiDropLoad();
        var first = load.Deliveries[0];
        first.Photos.Add(await _files.SaveDeliveryPhoto(first, Picture()));
        first.Signature = await _files.SaveDeliverySignature(first, Picture());
        _database.Update(first);
        load.Photos.Add(await _files.SaveLoadPhoto(load, Picture()));
        _database.Update(load);

        // The load read back brings its deliveries, its own photos and each delivery's photos and
        // signature.
        var back = _database.GetLatestLoad();
        Assert.Equal("1001", back.Title);
        Assert.Equal([51, 52, 53], back.Deliveries.Select(d => d.Nid).Order());
        Assert.Single(back.Photos);
        var delivery = back.Deliveries.Single(d => d.Nid == 51);
        Assert.Single(delivery.Photos);
        Assert.Equal(ImageStatus.Unsynced, delivery.Signature!.Status);
        // Each delivery points at the very load instance that was returned.
        Assert.Same(back, delivery.Load);

        // A delivery read on its own still gets its load, and its signature file lies under the
        // data directory's signature folder.
        var alone = _database.Get<Delivery>(first.ID);
        Assert.Equal("1001", alone.Load!.Title);
        Assert.StartsWith(Path.Combine(_phone.DataDir, "signature"), alone.Signature!.PhotoPath);
    }

    [Fact]
    public async Task EveryDropOfAMultiDropGetsTheWholeImage()
    {
        var load = SavedMultiDropLoad();
        // Only the drops at the given drop's site come back: 51 and 52, not 53.
        var drops = _functions.GetDeliveries(load.Deliveries[0]);
        Assert.Equal([51, 52], drops.Select(d => d.Nid).Order());

        // One stream serves both saves, yet each file must hold all five bytes, so the second save
        // must not see an emptied stream.
        using var picture = Picture();
        foreach (var drop in drops)
        {
            var photo = await _files.SaveDeliveryPhoto(drop, picture);
            Assert.Equal(5, new FileInfo(photo.PhotoPath).Length);
        }
    }

    [Fact]
    public async Task ADropThatFailsToSendIsNotLeftSyncing()
    {
        var delivery = SavedMultiDropLoad().Deliveries[0];
        // The drop is marked unsynced and the network cut, so PutDelivery fails and Syncing must
        // be cleared again.
        delivery.Synced = false;
        Device.Network = false;
        Assert.False(await App.GetService<IAPIService>().PutDelivery(delivery));
        Assert.False(delivery.Syncing);
    }

    [Fact]
    public async Task DeletingALoadRemovesItsRowsAndFiles()
    {
        var load = SavedMultiDropLoad();
        var delivery = load.Deliveries[0];
        delivery.Photos.Add(await _files.SaveDeliveryPhoto(delivery, Picture()));
        delivery.Signature = await _files.SaveDeliverySignature(delivery, Picture());
        _database.Update(delivery);
        var saved = _database.GetLatestLoad();
        // The path is taken before deletion so that the file's removal can be checked.
        var path = delivery.Photos[0].PhotoPath;

        // Rows and files go through separate calls, and the load read earlier still supplies the
        // file paths for the second call.
        _database.DeleteLoadFromDatabase(saved);
        _files.DeleteLoadFiles(saved);

        Assert.Null(_database.GetLatestLoad());
        Assert.Empty(_database.Get<Delivery>());
        Assert.Empty(_database.Get<Photo>());
        Assert.Empty(_database.Get<Signature>());
        Assert.False(File.Exists(path));
    }
}
