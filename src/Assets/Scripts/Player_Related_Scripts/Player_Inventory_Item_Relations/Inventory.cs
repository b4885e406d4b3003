/*
 * Keeps the server-side list of picked-up small items, each stored as a prefab paired with the
 * durability the world object had. CmdAddItem maps a world item to a prefab by its IdentifierName,
 * records it and destroys the world object. Removal and the lookup helpers act on the first entry,
 * so items are used in the order they were added.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public class Inventory : NetworkBehaviour
{
    [Header("Inventory Information")]
    public List<KeyValuePair<GameObject, int>> inventory = new List<KeyValuePair<GameObject, int>>();

    [SerializeField] int maxInventorySlots = 4;

    [Header("Small Item Prefabs")]
    [SerializeField] GameObject testItemPrefab;


    [Command(requiresAuthority = false)]
    public void CmdAddItem(GameObject worldItem)
    {
        // A full inventory refuses the pickup and leaves the world item in place; the default
        // capacity is 4.
        if (inventory.Count >= maxInventorySlots)
        {
            Debug.Log("Inventory is full");
            return;
        }

        SmallItem smallObject = worldItem.GetComponent<SmallItem>();

        if (smallObject != null)
        {
            GameObject foundItemInPrefabs = CompareWorldItemToPrefabs(smallObject);

            if (foundItemInPrefabs)
            {
                // Keeping the prefab plus durability lets the world object be destroyed while its
                // wear is kept.
                inventory.Add(new KeyValuePair<GameObject, int>(foundItemInPrefabs, smallObject.durability));
                NetworkServer.Destroy(worldItem);
                Destroy(worldItem);
            }
            else
                Debug.LogError("inventory prefabs cannot identify name from " + worldItem.name);
        }
    }

    [Command(requiresAuthority = false)]
    public void CmdRemoveFirstItem()
    {
        if (inventory.Count <= 0)
        {
            Debug.Log("RemoveFirstItem called but there is no items in inventory.");
            return;
        }

        inventory.RemoveAt(0);
    }

    #region Player Inventory Helper Functions
    public GameObject GetFirstGameObjectInInventory()
    {
        if (inventory.Count == 0)
        {
            return null;
        }
        return inventory.First().Key;
    }

    public int GetDurabilityOfFirstInventoryObject()
    {
        if (inventory.Count == 0)
        {
            return 0;
        }
        return inventory.First().Value;
    }
    #endregion

    GameObject CompareWorldItemToPrefabs(SmallItem smallObject)
    {
        // Only the TestItem identifier maps to a prefab; any other name returns null and the
        // pickup is refused with an error.
        if (smallObject.IdentifierName == "TestItem")
        {
            return testItemPrefab;
        }
        else
            return null;
    }
}
