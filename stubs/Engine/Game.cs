// Stand-in of the game's own classes, which are not on this machine: plain components with only
// the members that the plugins, the start and the tests use, in the global namespace as in the game.
using System.Runtime.CompilerServices;
using UnityEngine;

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public GameObject LevelParent;
    public bool Generated;

    private void Awake() => Instance = this;
    private void OnDestroy() => Instance = null;

    // Not inlined, so that a caller compiled before the plugins patch it still reaches the patch.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateDone() => Generated = true;
}

public class Enemy : MonoBehaviour { private void Awake() { } }
public class ValuableObject : MonoBehaviour { private void Awake() { } }
public class PhysGrabObject : MonoBehaviour { private void Awake() { } }

public class PlayerAvatar : MonoBehaviour { }
public class PlayerAvatarVisuals : MonoBehaviour { }
public class PlayerHealth : MonoBehaviour { }
public class PlayerEyes : MonoBehaviour { }
public class PlayerAvatarRightArm : MonoBehaviour { }
public class PlayerAvatarLeftArm : MonoBehaviour { }
public class PlayerAvatarEyelids : MonoBehaviour { }
public class PlayerAvatarOverchargeVisuals : MonoBehaviour { }
public class CameraOverlay : MonoBehaviour { }
public class CameraTopFade : MonoBehaviour { }
public class SpiralOnScreen : MonoBehaviour { }
