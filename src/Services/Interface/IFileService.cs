/*
 * Contract for saving photo and signature streams against a load or delivery, returning the
 * created record, and for deleting a load's files.
 */
using Haulier.Database.Models;

namespace Haulier.Services.Interface
{
	public interface IFileService
	{
		Task<Photo> SaveLoadPhoto(Load load, Stream photo);
		Task<Photo> SaveDeliveryPhoto(Delivery delivery, Stream photo);
		Task<Signature> SaveDeliverySignature(Delivery delivery, Stream signature);
		void DeleteLoadFiles(Load load);
	}
}
