/*
 * Writes captured photos and signatures to files and records each one as an unsynced row linked to
 * its load or delivery. DeleteLoadFiles removes from disk the files of a load's photos, its
 * delivery photos and its signatures. It leaves the rows themselves to the database service.
 */
using Haulier.Database.Models;
using Image = Haulier.Database.Models.Image;

namespace Haulier.Services;

public class FileService(Interface.IDatabaseService database) : Interface.IFileService
{
    public Task<Photo> SaveLoadPhoto(Load load, Stream photo) => Save(new Photo { LoadID = load.ID }, photo);

    public Task<Photo> SaveDeliveryPhoto(Delivery delivery, Stream photo) => Save(new Photo { DeliveryID = delivery.ID }, photo);

    public Task<Signature> SaveDeliverySignature(Delivery delivery, Stream signature) => Save(new Signature { DeliveryID = delivery.ID }, signature);

    /// <summary>
    /// Writes the whole stream to the image's file (the same stream serves every drop of a site) and saves it unsynced.
    /// </summary>
    private async Task<T> Save<T>(T image, Stream stream) where T : Image
    {
        // A new 32-digit GUID name keeps files apart. Signatures get a .png name and photos a .jpg
        // name.
        image.FileName = $"{Guid.NewGuid():N}{(image is Signature ? ".png" : ".jpg")}";
        image.Status = ImageStatus.Unsynced;

        Directory.CreateDirectory(Path.GetDirectoryName(image.PhotoPath)!);
        if (stream.CanSeek)
        {
            // Rewinding lets one stream be written several times, as the shared-stream case in the
            // summary needs. A stream that cannot seek is copied from its current position.
            stream.Position = 0;
        }
        using (var file = File.Create(image.PhotoPath))
        {
            await stream.CopyToAsync(file);
        }

        database.Save(image);
        return image;
    }

    public void DeleteLoadFiles(Load load)
    {
        var images = load.Photos.Cast<Image>()
            .Concat(load.Deliveries.SelectMany(d => d.Photos))
            .Concat(load.Deliveries.Select(d => d.Signature).OfType<Signature>());

        foreach (var image in images)
        {
            File.Delete(image.PhotoPath);
        }
    }
}
