/*
 * Mirrors the world's player slots as scene objects. For each occupied slot that is not the local
 * player, sync finds or instantiates an OtherPlayerBehaviour under the live list object and copies
 * position, crouch state, name and head rotation onto it. It then destroys objects whose id is no
 * longer in any slot. livePlayers keeps the id-to-object pairing between calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class OtherPlayerSyncer
{
    private struct LivePlayer
    {
        public NetUid playerId;
        public OtherPlayerBehaviour playerGameObject;
    }

    World world;
    List<LivePlayer> livePlayers;
    OtherPlayerBehaviour otherPlayerPrefab;
    
    public bool showOtherPlayers = true;

    public OtherPlayerSyncer(World world)
    {
        this.world = world;
        livePlayers = new List<LivePlayer>();
        otherPlayerPrefab = Resources.Load<OtherPlayerBehaviour>("OtherPlayer");
        SUtil.ReleaseAssert(otherPlayerPrefab != null);
    }

    public void sync()
    {
        // Every slot is scanned, and empty slots are marked by NetUid.Empty.
        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
        {
            PlayerData playerData = world.data.players.get(i);
            if (playerData.id.Equals(NetUid.Empty)) continue;
            if (playerData.id.Equals(PiperMain.p.game.playerId)) continue;    // that's us
            
            // find player in existing list
            int artifactIndex = -1;
            // This is a linear search by id, and artifactIndex stays -1 when the id has no object
            // yet.
            for (int j = 0; j < livePlayers.Count; j++)
            {
                LivePlayer existingPlayer = livePlayers[j];
                if (existingPlayer.playerId.Equals(playerData.id))
                {
                    artifactIndex = j;
                    break;
                }
            }

            if (artifactIndex == -1)
            {
                // not found, make a new artifact
                artifactIndex = livePlayers.Count;
                LivePlayer newLivePlayer = new LivePlayer()
                {
                    playerId = playerData.id,
                    playerGameObject = GameObject.Instantiate(otherPlayerPrefab,
                         PiperMain.p.game.liveListObject.transform),
                };
                livePlayers.Add(newLivePlayer);
            }
            var artifact = livePlayers[artifactIndex].playerGameObject;
            artifact.transform.transform.position = playerData.position;   // root position (feet)
            artifact.SetCrouching(playerData.isCrouching);
            artifact.playerText.setText(playerData.getName());
            // Setting eulerAngles replaces the whole head rotation. The root object only receives
            // the position, so the body does not turn.
            Quaternion headRotation = artifact.head.transform.rotation;
            headRotation.eulerAngles = playerData.rotation;  // only rotate head
            artifact.head.transform.rotation = headRotation;
        }

        // remove artifacts of players whose slot is no longer occupied
        for (int j = livePlayers.Count - 1; j >= 0; j--)
        {
            // The backward loop means RemoveAt(j) only shifts entries that have already been
            // checked. The local player's id never enters livePlayers, so it is never removed
            // here.
            bool stillPresent = false;
            for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
            {
                if (world.data.players.get(i).id.Equals(livePlayers[j].playerId))
                {
                    stillPresent = true;
                    break;
                }
            }
            if (!stillPresent)
            {
                // The list entry is removed too, so a returning id gets a fresh instance.
                GameObject.Destroy(livePlayers[j].playerGameObject.gameObject);
                livePlayers.RemoveAt(j);
            }
        }
    }
}
