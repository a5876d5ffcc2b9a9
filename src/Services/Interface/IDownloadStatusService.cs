/*
 * Contract for the progress state that DownloadStatusService implements. The static using lets
 * Reset's default name Download directly.
 */
using static Haulier.Services.ProcessType;

namespace Haulier.Services.Interface
{
	public interface IDownloadStatusService
	{
		int DeliveryCount { get; set; }
		int CurrentDelivery { get; set; }
		int CurrentId { get; set; }
		string CurrentType { get; set; }
		string ErrorMessage { get; set; }
		ProcessType CurrentProcessType { get; set; }

		void Reset(int deliveryCount = 0, int currentDelivery = 0, int currentId = 0, string currentType = "", string errorMessage = "", ProcessType processType = Download);
		void SetCurrent(string type, int id);
	}
}
