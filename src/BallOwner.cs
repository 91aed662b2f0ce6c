/*
 * Stores the player a ball belongs to and copies that player's name into a public field when set.
 */
using UnityEngine;

public class BallOwner : MonoBehaviour
{
    [SerializeField] PlayerMatch owner;

    public string ownerName;

    public void SetOwner(PlayerMatch player) 
    {
        owner = player;
        ownerName = player.Name;
    }

    public PlayerMatch GetOwner() 
    {
        return owner;
    }
}
