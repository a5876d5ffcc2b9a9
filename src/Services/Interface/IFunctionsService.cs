/*
 * Contract for helper queries: the deliveries for a given delivery, and the latest load.
 */
using Haulier.Database.Models;

namespace Haulier.Services.Interface
{
	public interface IFunctionsService
	{
		List<Delivery> GetDeliveries(Delivery d);
		Load GetLatestLoad();
	}
}
