/*
 * Component holding only a room identifier, which defaults to room.
 */
using UnityEngine;

public class SaveRoomLayout : MonoBehaviour
{
	public string RoomIdentifier = "room";
}
