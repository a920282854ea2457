using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

// Attached to the spawned valuable. Detect whoever grabs it, roll one event,
// then self-destruct.
public class LuckyBlock : MonoBehaviour
{
    private PhysGrabObject _grab;
    private PhysGrabObjectImpactDetector _impact;
    private bool _triggered;
    private void Awake()
    {
        RandomEventRoller.Init();
        _grab = GetComponent<PhysGrabObject>();
        _impact = GetComponent<PhysGrabObjectImpactDetector>();
    }

    // Open poll: host or single-player only, since roll & destroy are host-only.
    private void Update()
    {
        // Polls only on the host, since rolling and destroying are host-only; _triggered keeps the
        // block from firing again in the frames before destroy takes effect.
        if (_triggered) return;
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;

        if (_grab != null && _grab.grabbed)
            Trigger(ResolveGrabber());
    }

    private void Open()
    {
        Trigger(ResolveGrabber());
    }

    private void Trigger(PlayerAvatar grabber)
    {
        if (_triggered) return;
        _triggered = true;

        // Read grabber/position before destroying the block.
        if (grabber == null) grabber = PlayerAvatar.instance;
        Vector3 pos = transform.position;

        LuckyBlockEvents.Roll(grabber, pos);

        // DestroyObject kills it for everyone; fall back to a local destroy
        // if impact detection isn't available.
        if (_impact != null) _impact.DestroyObject(true);
        else Destroy(gameObject);
    }

    // Grabber from PhysGrabObject, then proximity, then single-player avatar.
    private PlayerAvatar ResolveGrabber()
    {
        if (_grab != null && _grab.playerGrabbing != null && _grab.playerGrabbing.Count > 0)
        {
            PhysGrabber pg = _grab.playerGrabbing[0];
            if (pg != null && pg.playerAvatar != null)
                return pg.playerAvatar;
        }

        List<PlayerAvatar> nearby = SemiFunc.PlayerGetAllPlayerAvatarWithinRange(
            8f, transform.position, false, default);
        if (nearby != null && nearby.Count > 0 && nearby[0] != null)
            return nearby[0];

        return PlayerAvatar.instance;
    }
}
