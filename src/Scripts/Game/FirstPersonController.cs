using System;
using UnityEngine;

/// <summary>
/// The local player.
/// Walks, looks, crouches and flies (noclip) from the game's input, and aims the look-ray that every
/// interaction mode reads (<see cref="raycastHits"/>, sorted by distance).
/// 
/// The transform is the player's feet and carries the yaw; <see cref="characterCamera"/> (a child) is the
/// eye and carries the pitch.
/// </summary>
public class FirstPersonController : MonoBehaviour
{
    /// <summary>
    /// The eye. A child of this object.
    /// </summary>
    public Camera characterCamera;

    [Header("Movement")]
    public float moveSpeed = 9f;
    public float crouchSpeedFactor = 0.5f;
    public float noclipSpeedFactor = 2f;
    public float gravity = 20f;
    public float maxFallSpeed = 50f;
    public float radius = 0.4f;
    public float stepHeight = 0.4f;
    public float groundProbeDistance = 1000f;

    [Header("Look")]
    public float mouseSensitivity = 2f;
    /// <summary>
    /// Degrees per second when looking with the arrow keys
    /// </summary>
    public float lookKeySpeed = 120f;
    public float eyeBelowTop = 0.1f;

    [Header("Crouch")]
    public KeyCode crouchKey = KeyCode.LeftControl;
    public float crouchTweenSpeed = 4f;

    [Header("Footsteps")]
    public float footstepStride = 2.2f;

    [Header("Interaction ray")]
    public float raycastDistance = 100f;

    /// <summary>
    /// Everything under the crosshair this tick, nearest first. Only the first <see cref="raycastHitsCount"/> are valid.
    /// </summary>
    public RaycastHit[] raycastHits = new RaycastHit[50];
    public int raycastHitsCount = 0;

    public bool noclip { get; set; }

    /// <summary>
    /// True while the player moves on its own input
    /// </summary>
    public bool IsWalking { get; private set; }

    public bool isCrouching;

    /// <summary>
    /// Everything the player collides with: not itself, holograms or interaction-only colliders
    /// </summary>
    private const int collisionMask = Constants.LAYER_ALL & ~(Constants.LAYER_PLAYER | Constants.LAYER_IGNORE_RAYCAST |
                                                               Constants.LAYER_HOLOGRAM | Constants.LAYER_INTERACTION_ONLY);

    private static readonly RaycastHitComparer hitComparer = new RaycastHitComparer();
    private readonly System.Random footstepRandom = new System.Random();

    private PiperGame game;
    private TeleportEffectsDirector teleportEffects;
    private LocationChangeTracker locationChangeTracker;

    private bool setupDone = false;
    private bool startPending = false;
    private bool menuOpen = false;
    private bool wakeUpBlocksInput = false;
    private bool crouchToggleMode = false;
    private bool crouchToggled = false;
    private bool crouchKeyWasHeld = false;

    private float yaw;
    private float pitch;
    private float verticalSpeed;
    private float crouchProgress;
    private float footstepDistance;

    public void Setup()
    {
        SUtil.ReleaseAssert(characterCamera != null, "FirstPersonController needs its characterCamera");
        game = PiperMain.p.game;

        ApplySettings(PiperMain.p.settings);

        yaw = transform.eulerAngles.y;
        pitch = Mathf.DeltaAngle(0f, characterCamera.transform.localEulerAngles.x);
        applyLook();
        applyHeight();

        teleportEffects = FindFirstObjectByType<TeleportEffectsDirector>();
        locationChangeTracker = FindFirstObjectByType<LocationChangeTracker>();

        if (game.mainMenuMode)
        {
            // No location HUD in the menu
            if (locationChangeTracker != null)
            {
                locationChangeTracker.enabled = false;
            }
        }
        else
        {
            SUtil.ReleaseAssert(teleportEffects != null, "FirstPersonController needs a TeleportEffectsDirector in the scene");
            if (locationChangeTracker != null)
            {
                locationChangeTracker.Setup();
            }

            // The HUD and the screen effects are set up after us: start playing on our first Update
            startPending = true;
        }

        setupDone = true;
    }

    /// <summary>
    /// A new game opens with the wake-up; any other way into a world goes straight to the HUD.
    /// </summary>
    private void beginPlay()
    {
        if (PiperMain.p.gameState == GameState.Local)
        {
            playWakeUp(true, null);
        }
        else
        {
            game.hud.SetGameplayHudVisible(true);
            if (locationChangeTracker != null)
            {
                locationChangeTracker.ForceShowCurrentLocation();
            }
        }
    }

    /// <summary>
    /// Eyes closed (from open, or closing first), then the "Wake Up" prompt, and the HUD and input come back
    /// once the player confirms.
    /// </summary>
    private void playWakeUp(bool alreadyClosed, Action atBlackout)
    {
        Action onFullyOpen = () =>
        {
            atBlackout?.Invoke();
            game.hud.ShowWakeUpPrompt();
        };
        Action onInputReturned = () =>
        {
            game.hud.HideWakeUpPrompt();
            game.hud.SetGameplayHudVisible(true);
            if (locationChangeTracker != null)
            {
                locationChangeTracker.ForceShowCurrentLocation();
            }
            wakeUpBlocksInput = false;
            updateInteractionActive();
        };

        bool started = alreadyClosed
            ? teleportEffects.PlayRespawnSequenceFromOpen(onFullyOpen, onInputReturned)
            : teleportEffects.PlayRespawnSequence(onFullyOpen, onInputReturned);
        if (!started)
        {
            return;
        }

        wakeUpBlocksInput = true;
        updateInteractionActive();
        game.hud.SetGameplayHudVisible(false);
    }

    /// <summary>
    /// Fade out, run atBlackout (which moves the player), and wake up again.
    /// </summary>
    public void respawnWithWakeupEffect(Action atBlackout)
    {
        playWakeUp(false, atBlackout);
    }

    /// <summary>
    /// Died (kill zone): wake up at the respawn point as a fresh human.
    /// </summary>
    public void Respawn()
    {
        Transform respawn = FindFirstObjectByType<RespawnTransform>().transform;
        respawnWithWakeupEffect(() =>
        {
            game.inputActionManager.add(new RespawnData
            {
                respawnPosition = (Vec3f)respawn.position,
                respawnRotation = (Vec3f)respawn.rotation.eulerAngles,
                wasted = true
            });
        });
    }

    public void teleport(Vector3 position)
    {
        transform.position = position;
        verticalSpeed = 0f;
    }

    public void teleportViaPad(Vec3f position)
    {
        Vector3 destination = position;
        teleportEffects.PlayTeleportSequence(() => teleport(destination));
    }

    /// <summary>
    /// Feet position, and the look as euler angles (x = pitch, y = yaw), as stored for the player in the world.
    /// </summary>
    public void setPosition(Vector3 position, Vector3 eulerRotation)
    {
        teleport(position);
        yaw = eulerRotation.y;
        pitch = Mathf.Clamp(Mathf.DeltaAngle(0f, eulerRotation.x), -89f, 89f);
        applyLook();
    }

    /// <summary>
    /// An open menu takes the cursor and stops the player and its tools.
    /// </summary>
    public void SetMenuState(bool state)
    {
        menuOpen = state;
        Cursor.lockState = state ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = state;
        updateInteractionActive();
    }

    public void ApplySettings(Settings settings)
    {
        moveSpeed = settings.moveSpeed;
        mouseSensitivity = settings.mouseSensitivity;
        characterCamera.fieldOfView = settings.fieldOfView;
        if (crouchToggleMode != settings.crouchToggleMode)
        {
            crouchToggled = false;
        }
        crouchToggleMode = settings.crouchToggleMode;
    }

    /// <summary>
    /// Casts the look-ray. Called each tick before the interaction modes run.
    /// </summary>
    public void updateRaycast()
    {
        Transform eye = characterCamera.transform;
        raycastHitsCount = Physics.RaycastNonAlloc(eye.position, eye.forward, raycastHits, raycastDistance,
            Constants.LAYER_INTERACTION_RAYCAST, QueryTriggerInteraction.Collide);
        Array.Sort(raycastHits, 0, raycastHitsCount, hitComparer);
    }

    private void updateInteractionActive()
    {
        if (game != null && game.interactionModeSelector != null)
        {
            game.interactionModeSelector.interactionActive = !menuOpen && !wakeUpBlocksInput;
        }
    }

    private void Update()
    {
        if (!setupDone)
        {
            return;
        }

        if (startPending)
        {
            startPending = false;
            beginPlay();
        }

        bool inputAllowed = !menuOpen && !wakeUpBlocksInput;
        float dt = Time.deltaTime;

        updateLook(inputAllowed, dt);
        updateCrouch(inputAllowed, dt);
        updateMovement(inputAllowed, dt);
    }

    private void updateLook(bool inputAllowed, float dt)
    {
        if (!inputAllowed)
        {
            return;
        }

        float lookX = Input.GetAxisRaw("Mouse X") * mouseSensitivity;
        float lookY = Input.GetAxisRaw("Mouse Y") * mouseSensitivity;
        if (InputFixed.GetKey(KeyCode.LeftArrow)) lookX -= lookKeySpeed * dt;
        if (InputFixed.GetKey(KeyCode.RightArrow)) lookX += lookKeySpeed * dt;
        if (InputFixed.GetKey(KeyCode.UpArrow)) lookY += lookKeySpeed * dt;
        if (InputFixed.GetKey(KeyCode.DownArrow)) lookY -= lookKeySpeed * dt;

        if (lookX == 0f && lookY == 0f)
        {
            return;
        }

        yaw = Mathf.Repeat(yaw + lookX, 360f);
        pitch = Mathf.Clamp(pitch - lookY, -89f, 89f);
        applyLook();
    }

    private void applyLook()
    {
        transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        characterCamera.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
    }

    private void updateCrouch(bool inputAllowed, float dt)
    {
        bool crouchHeld = inputAllowed && InputFixed.GetKey(crouchKey);
        if (crouchToggleMode && crouchHeld && !crouchKeyWasHeld)
        {
            crouchToggled = !crouchToggled;
        }
        crouchKeyWasHeld = crouchHeld;

        bool wantsCrouch = !noclip && (crouchToggleMode ? crouchToggled : crouchHeld);

        // Standing up needs room above the head
        if (!wantsCrouch && isCrouching)
        {
            float headroom = Constants.PLAYER_STAND_HEIGHT - currentHeight();
            Vector3 head = transform.position + Vector3.up * (currentHeight() - radius);
            if (Physics.SphereCast(head, radius, Vector3.up, out RaycastHit _, headroom, collisionMask))
            {
                wantsCrouch = true;
            }
        }

        isCrouching = wantsCrouch;
        crouchProgress = Mathf.MoveTowards(crouchProgress, isCrouching ? 1f : 0f, crouchTweenSpeed * dt);
        applyHeight();
    }

    private float currentHeight()
    {
        return Mathf.Lerp(Constants.PLAYER_STAND_HEIGHT, Constants.PLAYER_CROUCH_HEIGHT, crouchProgress);
    }

    private void applyHeight()
    {
        characterCamera.transform.localPosition = new Vector3(0f, currentHeight() - eyeBelowTop, 0f);
    }

    private void updateMovement(bool inputAllowed, float dt)
    {
        Vector3 input = Vector3.zero;
        if (inputAllowed)
        {
            if (InputFixed.GetKey(KeyCode.W)) input.z += 1f;
            if (InputFixed.GetKey(KeyCode.S)) input.z -= 1f;
            if (InputFixed.GetKey(KeyCode.D)) input.x += 1f;
            if (InputFixed.GetKey(KeyCode.A)) input.x -= 1f;
            if (input.sqrMagnitude > 1f)
            {
                input = input.normalized;
            }
        }

        if (noclip)
        {
            // Fly where the eye looks, through everything
            transform.position += characterCamera.transform.rotation * input * (moveSpeed * noclipSpeedFactor * dt);
            verticalSpeed = 0f;
            IsWalking = input != Vector3.zero;
            return;
        }

        float speed = moveSpeed * (isCrouching ? crouchSpeedFactor : 1f);
        Vector3 move = sweep(transform.rotation * input * (speed * dt));
        transform.position += move;
        IsWalking = move != Vector3.zero;

        bool grounded = updateGravity(dt);

        if (grounded && IsWalking)
        {
            footstepDistance += move.magnitude;
            if (footstepDistance >= footstepStride)
            {
                footstepDistance -= footstepStride;
                game.soundEffectManager.playOnce("footstep0" + footstepRandom.Next(10));
            }
        }
    }

    /// <summary>
    /// Cuts a horizontal move short at a wall and slides along it. Low obstacles (below the step height) are walked over.
    /// </summary>
    private Vector3 sweep(Vector3 move)
    {
        const float skin = 0.02f;
        float distance = move.magnitude;
        if (distance < 0.0001f)
        {
            return Vector3.zero;
        }

        Vector3 direction = move / distance;
        Vector3 body = transform.position + Vector3.up * (stepHeight + radius);
        if (!Physics.SphereCast(body, radius, direction, out RaycastHit hit, distance + skin, collisionMask))
        {
            return move;
        }

        Vector3 allowed = direction * Mathf.Max(0f, hit.distance - skin);
        Vector3 slide = Vector3.ProjectOnPlane(move - allowed, hit.normal);
        slide.y = 0f;
        float slideDistance = slide.magnitude;
        if (slideDistance < 0.0001f ||
            Physics.SphereCast(body + allowed, radius, slide / slideDistance, out RaycastHit _, slideDistance + skin, collisionMask))
        {
            return allowed;
        }
        return allowed + slide;
    }

    /// <summary>
    /// Falls onto the ground below, and steps up onto ground just above the feet. Over a void (nothing below at all,
    /// e.g. before the level around the player exists) the player holds its height.
    /// Returns whether the player stands on the ground.
    /// </summary>
    private bool updateGravity(float dt)
    {
        Vector3 probe = transform.position + Vector3.up * stepHeight;
        if (!Physics.Raycast(probe, Vector3.down, out RaycastHit ground, groundProbeDistance, collisionMask))
        {
            verticalSpeed = 0f;
            return false;
        }

        Vector3 position = transform.position;
        float heightAboveGround = position.y - ground.point.y;
        if (heightAboveGround <= 0.05f)
        {
            position.y = ground.point.y;
            transform.position = position;
            verticalSpeed = 0f;
            return true;
        }

        verticalSpeed = Mathf.Max(verticalSpeed - gravity * dt, -maxFallSpeed);
        float drop = Mathf.Min(-verticalSpeed * dt, heightAboveGround);
        position.y -= drop;
        transform.position = position;
        if (drop >= heightAboveGround)
        {
            verticalSpeed = 0f;
            return true;
        }
        return false;
    }
}
