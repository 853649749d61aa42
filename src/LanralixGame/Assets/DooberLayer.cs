/*
 * Spawns reward tokens (Doober instances) inside this UI rect for an item or item group. Each
 * quantity is split into denominations and each token's start is staggered. Tokens are kept in a
 * live list until each reports back through OnDooberReceived, which then tells the inventory and
 * UI about the collection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DooberLayer : MonoBehaviour
{
	public Doober dooberPrefab;
	
	private List<Doober> liveDoobers = new List<Doober>();

	/// <summary>
	/// Denominations, largest first; each spawned doober carries one of these amounts.
	/// </summary>
	private List<int> multipliers = new List<int> {1000000, 250000, 100000, 25000, 10000, 2500, 1000, 250, 100, 25, 10, 5, 1};

	public void SpawnDoobersFromBottomOfScreen(ItemGroup itemGroup, int quantity)
	{
		Vector3[] corners = new Vector3[4];
		GetComponent<RectTransform>().GetWorldCorners(corners);

		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so averaging
		// indices 0 and 3 gives the bottom edge's midpoint.
		Vector3 spawnPosition = (corners[0] + corners[3]) / 2f;
		SpawnDoobers(spawnPosition, itemGroup, quantity);
	}

	public void SpawnDoobersFromBottomOfScreen(Item item, int quantity)
	{
		Vector3[] corners = new Vector3[4];
		GetComponent<RectTransform>().GetWorldCorners(corners);

		Vector3 spawnPosition = (corners[0] + corners[3]) / 2f;
		float delay = 0.2f;
		SpawnDoobersInternal(spawnPosition, item, quantity, ref delay);
	}

	public void SpawnDoobers(Vector3 spawnPosition, ItemGroup itemGroup, int quantity, float delay = 0.2f)
	{
		List<Tuple<Item, int>> itemsToSpawn = itemGroup.GetItemsDisplay(quantity);
		foreach (Tuple<Item, int> tuple in itemsToSpawn)
		{
			// delay is passed by ref, so each item's doobers continue the stagger where the
			// previous item's stopped.
			SpawnDoobersInternal(spawnPosition, tuple.Item1, tuple.Item2, ref delay);
		}
	}

	public void SpawnDoobers(Vector3 spawnPosition, Item item, int quantity)
	{
		float delay = 0.2f;
		SpawnDoobersInternal(spawnPosition, item, quantity, ref delay);
	}

	private void SpawnDoobersInternal(Vector3 spawnPosition, Item item, int quantity, ref float delay)
	{
		// A zero quantity returns before the currency bar slides in.
		if (quantity == 0) return;

		if (item.UseTopBar)
		{
			UIManager.Instance.SlideInCurrencyBar();
		}

		Vector3[] corners = new Vector3[4];
		GetComponent<RectTransform>().GetWorldCorners(corners);
		// Indices 0 and 2 are opposite corners, so dest is the rect's center.
		Vector3 dest = (corners[0] + corners[2]) / 2;

		int total = quantity;
		bool usedOne = false;
		
		// Example with quantity 30: 25 is the first denomination that fits, so usedOne skips it
		// once; 10 then fits three times, giving three doobers of 10. A 1 is never skipped, so
		// quantity 1 still yields one doober.
		foreach (int i in multipliers)
		{
			if (total >= i && i != 1 && !usedOne)
			{
				usedOne = true;
				continue;
			}

			while (total >= i)
			{
				Doober doober = Instantiate(dooberPrefab);
				
				doober.transform.SetParent(transform);
				doober.transform.position = spawnPosition;
				doober.spawnPosition = spawnPosition;
				doober.restPosition = dest;
				doober.transform.localScale = new Vector3(item.DooberScale, item.DooberScale, item.DooberScale);
				
				doober.Init(this, item, i, delay);
				doober.transform.SetAsLastSibling();

				total -= i;
				// Each doober starts 0.2 seconds after the previous one.
				delay += 0.2f;
				
				liveDoobers.Add(doober);
				GameManager.Instance.userData.User.Inventory.OnDooberCreated(doober.item, doober.quantity);
			}
		}
	}

	public void OnDooberReceived(Doober doober)
	{
		liveDoobers.Remove(doober);
		
		GameManager.Instance.userData.User.Inventory.OnDooberCollected(doober.item, doober.quantity);

		UIManager.Instance.OnDooberCollected(doober);
	}

	public void CollectAll()
	{
		foreach (Doober doober in liveDoobers)
		{
			doober.ForceCollect();
		}
	}

	public bool HasDoobersOfType(string itemId)
	{
		foreach (Doober doober in liveDoobers)
		{
			if (doober.item.ItemId == itemId)
			{
				return true;
			}
		}
		return false;
	}
}
