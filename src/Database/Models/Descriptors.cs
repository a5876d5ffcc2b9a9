/*
 * Enumerations for delivery progress, delivery method and image sync state, used alongside the
 * database models.
 */
using SQLite;
using Microsoft.Maui.Graphics;

namespace Haulier.Database.Models;

public enum DeliveryStatusOptions
{
	/// <summary>
	/// Explicit values pin each member's integer, so reordering members keeps their numbers.
	/// </summary>
	AwaitingDelivery = 0,
	DeliveryEnRoute = 1,
	Delivered = 2,
	DeliveredWithProblem = 3,
	DeliveryMissed = 4,
	Complete = 5
}

public enum DeliveryTypeOptions
{
	Normal = 0,
	TwoManDeliveryOnVan = 1,
	FactoryPickup = 2,
	ManualOffLoad = 3,
	CollectionFromSite = 4,
	CraneOffload = 5,
	TruckMountedForklift = 6,
	Courier = 7,
	PalletNetwork = 8,
	NextDelivery = 9,
	Collection = 10,
	Delivery = 11
}

public enum ImageStatus
{
	/// <summary>
	/// Without explicit values these are 0, 1 and 2 in declaration order, so reordering changes
	/// their numbers.
	/// </summary>
	Unsynced,
	Uploaded,
	Associated
}
