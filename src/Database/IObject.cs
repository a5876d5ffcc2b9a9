/*
 * Contract for stored objects: an integer ID and a Syncing flag.
 */
namespace Haulier.Database;

public interface IObject
{
	int ID { get; set; }
	bool Syncing { get; set; }
}
