/*
 * Item subtype with no members of its own beyond Item's.
 */
using UnityEngine;
using Mirror;

public class DraggableItem : Item
{
}
