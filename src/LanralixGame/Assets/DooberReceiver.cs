using System;
using System.Collections.Generic;
using UnityEngine;

public class DooberReceiver : MonoBehaviour
{
	public GameObject CatchallDestination;
	
	[SerializeField]
	public List<DooberDestination> destinationOverrides;

	/// <summary>
	/// Invoked by whoever handles receipt; it is not called here.
	/// </summary>
	public Action<Doober> OnDooberReceived;

	/// <summary>
	/// Returns the destination of the last override whose itemId matches, or null if none match.
	/// </summary>
	public GameObject GetDestinationForItem(Item item)
	{
		GameObject destination = null;
		string id = item.ItemId;

		foreach (DooberDestination dest in destinationOverrides)
		{
			if (dest.itemId == id)
			{
				destination = dest.destination;
			}
		}

		return destination;
	}
}
