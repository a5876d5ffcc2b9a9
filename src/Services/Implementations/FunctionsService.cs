using Haulier.Database.Models;

namespace Haulier.Services;

public class FunctionsService(Interface.IDatabaseService database) : Interface.IFunctionsService
{
    /// <summary>
    /// The deliveries of the same load at the same site: the drops that one signature, photo set or note covers.
    /// </summary>
    public List<Delivery> GetDeliveries(Delivery d)
    {
        int loadID = d.LoadID, siteNid = d.SiteNid;
        return database.Get<Delivery>(x => x.LoadID == loadID && x.SiteNid == siteNid);
    }

    public Load GetLatestLoad() => database.GetLatestLoad();
}
