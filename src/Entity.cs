/*
 * The player's per-frame controller. Each Update snaps the body above the terrain, reads the
 * movement stick and the attack, roll and jump buttons, and spends stamina through the
 * SetXThisFrame gates. It then updates grounding, moves the body with repeated sphere-cast
 * collide-and-slide, resolves the state and picks a directional animator state. Attacks and rolls
 * set a state that a coroutine later returns to Idle unless the player died meanwhile. Health,
 * stamina and jump stats live in PlayerStatManager.instance, and the static events let other code
 * react to landing, attacks, rolls, hits and death.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;


namespace CALBERIA
{
	public class Entity : MonoBehaviour
	{
		// Static
		public static UnityEvent<Vector3> playerLand = new UnityEvent<Vector3>();
		/// <summary>
		/// These events and the two cooldown timestamps below are static, so every Entity instance
		/// shares them and their listeners.
		/// </summary>
		public static UnityEvent playerAttacked = new UnityEvent();
		public static UnityEvent<Vector3> playerRolled = new UnityEvent<Vector3>();
		public static UnityEvent playerHit = new UnityEvent();
		public static UnityEvent playerDeath = new UnityEvent();
		public static UnityEvent<bool> playerHitByBoss = new UnityEvent<bool>();
		/// <summary>
		/// Timestamp of the last accepted attack; SetAttackedThisFrame compares it against
		/// attackResetTime as a cooldown.
		/// </summary>
		protected static float lastAttackedTime = 0f;
		private static float lastRolledTime = 0f;

		// Stats
		[Header("Stats")]
		public bool grounded;
		/// <summary>
		/// Angle in degrees between world up and the ground normal under the player; DetectGround
		/// sets it, jumping is refused from 50° and Move pushes the body down on slopes steeper
		/// than 55°.
		/// </summary>
		public float groundAngleFromNormal;
		private const float MAX_MOVESPEED = 5f;
		/// <summary>
		/// Scales MAX_MOVESPEED; Move rewrites it every frame from input, grounding, state and
		/// surface, and values below 0.1 are snapped to zero.
		/// </summary>
		public float moveSpeedMultiplier;
		/// <summary>
		/// Total velocity in units per second, integrated into the position at the end of Move; the
		/// vertical and horizontal fields below are Move's working parts.
		/// </summary>
		private Vector3 velocity;
		private Vector3 externalVelocity;
		private Vector3 InputVector;
		private Vector3 horizontalVelocity;
		private Vector3 verticalVelocity;

		// Jumping
		[Header("Jumping")]
		[Space]
		[SerializeField] private int currentMaxJumps;

		// Health
		[Header("Health")]
		private float timeSinceAplhaIsLow = -1f;

		// Damage
		[Header("Damage")]
		private const float currentDamage = 20f;
		/// <summary>
		/// Half a second between attacks; protected, so derived types can use it.
		/// </summary>
		protected const float attackResetTime = 0.5f;

		// States
		[Header("States")]
		[Space]
		public State state;

		// Animation
		[Header("Animation")]
		public Animator _anim;
		[SerializeField] private SpriteRenderer PlayerFX;

		/// <summary>
		/// Animator state id currently playing; Update compares new picks against it so CrossFade
		/// only runs when the state changes.
		/// </summary>
		public int _currentState;
		/// <summary>
		/// Time until which GetAnimState keeps returning _currentState, so an attack or roll
		/// animation cannot be cut off.
		/// </summary>
		protected float _lockedTill;
		[SerializeField] private Transform _weapon;
		private Animator _weaponAnim;
		public float lastPlayedLandingSoundTime;

		// Stamina
		private float MaxStamina =>
			Mathf.Min(PlayerStatManager.instance.playerStats.staminaBaseMultiplier * PlayerStatManager.instance.playerStats.MAX_STAMINA, PlayerStatManager.instance.playerStats.MAX_STAMINA);
		/// <summary>
		/// Current stamina as a fraction of MaxStamina, which is the base multiplier times
		/// MAX_STAMINA capped at MAX_STAMINA; for example 50 of 100 gives 0.5.
		/// </summary>
		private float StaminaFactor => PlayerStatManager.instance.playerStats.currentStamina / MaxStamina;
		/// <summary>
		/// Base stamina costs; each is multiplied by staminaConsumptionMultiplier before it is
		/// checked and spent.
		/// </summary>
		private const float jumpStaminaValue = 6f;
		private const float rollStaminaValue = 9f;
		private const float attackStaminaValue = 12f;

		// Bliking
		private float blinkTimeStarted;
		/// <summary>
		/// Roll cooldown in seconds, enforced by SetRolledThisFrame.
		/// </summary>
		private const float rollResetTime = 0.35f;

		// Properties
		private float currentMoveSpeed => MAX_MOVESPEED * moveSpeedMultiplier * PlayerStatManager.instance.playerStats.moveSpeedBaseMultiplier;
		/// <summary>
		/// Units per second; for example 5 × 0.75 (rolling) × a base multiplier of 1 gives 3.75.
		/// </summary>
		public float _currentMoveSpeed => currentMoveSpeed;
		/// <summary>
		/// Last input direction longer than 0.2; Move uses it as the heading, so the player keeps
		/// facing and sliding the same way after the stick is released.
		/// </summary>
		public Vector3 inputVector { get; private set; }
		public bool attackLanded { get; private set; }


		// Unity Methods
		public void Start()
		{
			// Reset Jump
			ResetJump();

			// Falls back to the Animator on the first child when none is assigned.
			if (!_anim)
				_anim = transform.GetChild(0).GetComponent<Animator>();

			// The three durations are cleared before the scan so the `== 0f` tests below keep only
			// the first clip whose name contains each word; each is stored as half the clip
			// length.
			AnimationClip[] clips = _anim.runtimeAnimatorController.animationClips;
			PlayerAnimationHolder._attackAnimTime = PlayerAnimationHolder._rollAnimDuration =
				PlayerAnimationHolder._runAnimTime = 0f;

			foreach (var clip in clips)
			{
				if (clip.name.Contains("Run") && PlayerAnimationHolder._runAnimTime == 0f)
				{
					PlayerAnimationHolder._runAnimTime = clip.length * 0.5f;
				}
				else if (clip.name.Contains("Roll") && PlayerAnimationHolder._rollAnimDuration == 0f)
				{
					PlayerAnimationHolder._rollAnimDuration = clip.length * 0.5f;
				}
				else if (clip.name.Contains("Attack") && PlayerAnimationHolder._attackAnimTime == 0f)
				{
					PlayerAnimationHolder._attackAnimTime = clip.length * 0.5f;
				}

				// Stops scanning once all three durations are found.
				if (PlayerAnimationHolder._runAnimTime != 0f && PlayerAnimationHolder._rollAnimDuration != 0f && PlayerAnimationHolder._attackAnimTime != 0f)
					break;
			}

			// Weapon animation is enabled only when the weapon transform exists and carries an
			// Animator.
			if (_weapon)
				PlayerAnimationHolder.canAnimateWeapon = _weapon.TryGetComponent<Animator>(out _weaponAnim);
			else
				PlayerAnimationHolder.canAnimateWeapon = false;

			if (PlayerAnimationHolder.canAnimateWeapon)
			{
				// The weapon Animator starts frozen at speed 0 and only runs while an attack is
				// active.
				PlayerAnimationHolder._WeaponTime = _weaponAnim.runtimeAnimatorController.animationClips[0].length * 0.5f;
				_weaponAnim.speed = 0f;
			}

			attackLanded = false;
		}

		public void Update()
		{
			// If the body has sunk below the terrain height sampled at the truncated x and z,
			// velocity is cleared and the body is lifted to 3 units above it; for example y 10
			// with height 12 moves it by 12 − 10 + 3 = 5 to y 15.
			if (transform.position.y < TerrainNoiseGen.instance.terrainData.GetHeight((int)transform.position.x, (int)transform.position.z))
			{
				ResetVelocity();
				transform.position += Vector3.up * (TerrainNoiseGen.instance.terrainData.GetHeight((int)transform.position.x, (int)transform.position.z) -
					transform.position.y + 3f);
			}

			// While a UI is open, the terrain snap still runs but input, movement and animation
			// are all skipped.
			if (WorldInfo.inUI)
				return;

			Color color = PlayerFX.color;
			// Once alpha drops below 1, a timer starts; three seconds later opacity is forced back
			// to full and the timer is reset to -1 as a fallback to the blink coroutine.
			if (color.a < 1f && timeSinceAplhaIsLow == -1f)
				timeSinceAplhaIsLow = Time.time;
			if (Time.time > timeSinceAplhaIsLow + 3f)
			{
				color.a = 1f;
				PlayerFX.color = color;

				timeSinceAplhaIsLow = -1f;
			}

			// Animation Update
			int newState;
			// A dead player skips input but still detects ground and moves with zero input, so
			// gravity and collision still act on the body.
			if (state == State.Dead)
			{
				DetectGround();
				Move(Vector3.zero);

				newState = GetAnimState(velocity);

				// If the state is the same as previous state, return
				if (newState == _currentState)
					return;

				_anim.CrossFade(newState, 0f, 0); // 0f for immediate transition
				_currentState = newState;
				return;
			}

			if (transform.position.y < TerrainNoiseGen.instance.terrainData.GetHeight((int)transform.position.x, (int)transform.position.z))
			{
				ResetVelocity();
				transform.position += Vector3.up * (TerrainNoiseGen.instance.terrainData.GetHeight((int)transform.position.x, (int)transform.position.z) -
					transform.position.y + 3f);
			}

			// Velocity Calculations
			InputVector = new(Input.GetAxisRaw("Horizontal"), 0, Input.GetAxisRaw("Vertical"));
			// To make Player Movement look like 3D Iso Movement, rotate by 45 degrees on the Y axis because SC_CamController is not a perfect 45
			InputVector = Matrix4x4.Rotate(Quaternion.Euler(0f, 45f, 0f)).MultiplyPoint3x4(InputVector).normalized;

			// Small stick deflections leave the stored heading unchanged.
			if (InputVector.magnitude > 0.2f)
				inputVector = InputVector;

			// Attacking
			if (Input.GetKeyDown(KeyCode.JoystickButton7))
			{
				if (state == State.Idle || state == State.Moving)
				{
					// Attacks need Idle or Moving, ground contact, an expired cooldown and enough
					// stamina; on success the weapon animator starts, stamina refill is delayed,
					// and ResetAttacking runs the hit check and the return to Idle.
					if (grounded && SetAttackedThisFrame(Time.time, ref PlayerStatManager.instance.playerStats.currentStamina,
						attackStaminaValue * PlayerStatManager.instance.playerStats.staminaConsumptionMultiplier))
					{
						state = State.Attacking;

						if (PlayerAnimationHolder.canAnimateWeapon)
						{
							_weapon.gameObject.SetActive(true);
							_weaponAnim.speed = 1f;
						}

						playerAttacked?.Invoke();
						PlayerStatManager.instance.ResetRefillStamina(1.25f);

						StartCoroutine(ResetAttacking(PlayerAnimationHolder._attackAnimTime));
					}
				}
			}

			// Rolling
			if (Input.GetKeyDown(KeyCode.JoystickButton6))
			{
				if (state == State.Idle || state == State.Moving)
				{
					// A roll needs stick input in this frame, not only a stored heading, plus the
					// grounded, cooldown and stamina checks in SetRolledThisFrame.
					if (InputVector.magnitude > 0.2f && SetRolledThisFrame(Time.time, ref PlayerStatManager.instance.playerStats.currentStamina,
						rollStaminaValue * PlayerStatManager.instance.playerStats.staminaConsumptionMultiplier))
					{
						state = State.Rolling;
						playerRolled?.Invoke(transform.position);
						StartCoroutine(ResetRolling(PlayerAnimationHolder._rollAnimDuration));
						PlayerStatManager.instance.ResetRefillStamina(1.25f);
					}
				}
			}

			// Jumping Check
			if (Input.GetKeyDown(KeyCode.JoystickButton1))
			{
				if (state == State.Idle || state == State.Moving || state == State.Jumping)
				{
					// Jumping is also allowed from Jumping, so extra air jumps are limited by
					// currentMaxJumps.
					if (SetJumpedThisFrame(ref PlayerStatManager.instance.playerStats.currentStamina,
						jumpStaminaValue * PlayerStatManager.instance.playerStats.staminaConsumptionMultiplier,
						groundAngleFromNormal))
					{
						state = State.Jumping;
						// Stamina was already deducted, so jump height uses the remaining
						// fraction: at half stamina 0.5^0.23 ≈ 0.85 of the jump force.
						float staminaEffectorOnJump = Mathf.Pow(StaminaFactor, 0.23f);
						velocity.y = PlayerStatManager.instance.playerStats.currentJumpForce * staminaEffectorOnJump;
						PlayerStatManager.instance.ResetRefillStamina(1.25f);
					}
				}
			}

			// This pre-move pass uses last frame's velocity; ResolveState settles the state again
			// after Move.
			if (state != State.Jumping && state != State.Attacking && state != State.Rolling)
			{
				if (grounded)
				{
					if (velocity.magnitude > 0.1f)
						state = State.Moving;
					else
						state = State.Idle;
				}
			}

			// Velocity Modification
			DetectGround();
			// Order matters: DetectGround sets grounded and the slope angle that Move reads, and
			// ResolveState reads the horizontal velocity that Move produces.
			Move(InputVector);

			// State
			state = ResolveState();

			// Animation Update
			newState = GetAnimState(velocity);

			if (newState == _currentState)
				return;

			_anim.CrossFade(newState, 0f, 0); // 0f for immediate transition
			_currentState = newState;
		}

		/// <summary>
		/// Action states such as Attacking, Rolling, Hurting, Wander and Jumping persist here and
		/// end through the coroutines or through DetectGround on landing; only the others are
		/// derived from grounding and horizontal speed.
		/// </summary>
		private State ResolveState()
		{
			if (state == State.Dead)
				return State.Dead;

			if (state == State.Attacking || state == State.Attacking
				|| state == State.Rolling || state == State.Hurting
				|| state == State.Wander || state == State.Jumping)
				return state;

			if (grounded)
			{
				if (horizontalVelocity.magnitude > 0.1f)
					return State.Moving;

				return State.Idle;
			}
			else
				return State.InAir;
		}

		/// <summary>
		/// A broad sphere check half a unit below the body with radius 1 comes first; only if it
		/// finds ground layer geometry does a narrower sphere cast measure the ground normal.
		/// </summary>
		public void DetectGround()
		{
			LayerMask gLayer = WorldInfo.instance.worldSettings.GROUND_LAYER;

			if (Physics.CheckSphere(transform.position + Vector3.down * 0.5f, 1f, gLayer))
			{
				if (Physics.SphereCast(transform.position, 0.5f, Vector3.down, out var hit, 0.65f, gLayer))
				{
					groundAngleFromNormal = Vector3.Angle(Vector3.up, hit.normal);

					// On the first grounded frame jumps are refilled and the state becomes Idle;
					// playerLand fires from any state but InAir, for example after a jump.
					if (state != State.Dead && !grounded)
					{
						ResetJump();

						if (state != State.InAir)
							playerLand?.Invoke(transform.position);

						state = State.Idle;
					}

					grounded = true;
					return;
				}
				else
				{
					grounded = false;
					return;
				}
			}

			grounded = false;
			groundAngleFromNormal = 0f;
		}

		/// <summary>
		/// Splits velocity into vertical and horizontal parts, picks the speed multiplier from
		/// input, grounding and state, then runs collide-and-slide several times before moving the
		/// transform by velocity × deltaTime.
		/// </summary>
		public void Move(Vector3 input)
		{
			float gravity = WorldInfo.instance.worldSettings.gravityForce;

			// Vertical
			verticalVelocity = Vector3.Project(velocity, Vector3.up);

			if (!grounded)
			{
				// While InAir, gravity is added on both lines, so the fall speed grows twice as
				// fast per frame as in Jumping.
				if (state == State.InAir)
					verticalVelocity += Vector3.down * gravity * Time.deltaTime;

				verticalVelocity += Vector3.down * gravity * Time.deltaTime;


			}

			// On slopes steeper than 55° the vertical velocity is replaced by a constant downward
			// speed of a quarter of gravity.
			if (grounded && groundAngleFromNormal > 55f)
			{
				verticalVelocity = Vector3.down * gravity * 0.25f;
			}

			// Horizontal 
			bool verticalPlane = false;
			// With no input the multiplier decays by the surface friction factor each frame; with
			// a factor of 0.9 it goes 1, 0.9, 0.81 … and is zeroed once below 0.1.
			if (input.magnitude < 0.1f)
			{
				Vector3 groundedVelocity = Vector3.ProjectOnPlane(velocity, Vector3.up);


				if (groundedVelocity.magnitude < 0.1f)
				{
					moveSpeedMultiplier = 0f;
				}
				else
				{
					horizontalVelocity = groundedVelocity;
				}

				moveSpeedMultiplier *= WorldInfo.instance.GetSurfaceFrictionFactor(transform.position);

				verticalPlane = true;
			}
			else if (!grounded)
			{
				// In the air the multiplier runs from 0.45 at the apex (y speed 0) to 1 when
				// vertical speed equals the jump force.
				moveSpeedMultiplier = Mathf.Lerp(0.45f, 1f, Mathf.Abs(velocity.y) / PlayerStatManager.instance.playerStats.currentJumpForce);
			}
			else if (state == State.Rolling)
			{
				moveSpeedMultiplier = 0.75f;
			}
			else if (state == State.Attacking)
			{
				moveSpeedMultiplier = 0.15f;
			}
			else
			{
				moveSpeedMultiplier = WorldInfo.instance.GetSurfaceFactor(transform.position);
			}

			if (moveSpeedMultiplier < 0.1f)
				moveSpeedMultiplier = 0f;

			// Horizontal speed always follows the stored heading; a zero multiplier is what stops
			// the player.
			horizontalVelocity = inputVector.normalized * currentMoveSpeed;

			// Collide and Slide
			horizontalVelocity = CollideAndSlide(transform.position, horizontalVelocity, grounded);

			// Collide-and-slide may tilt horizontal motion along a slope; that upward part is
			// moved into the vertical pass and the horizontal part is flattened.
			Vector3 verticalVelocitySlope = Vector3.Project(horizontalVelocity, Vector3.up);
			horizontalVelocity = Vector3.ProjectOnPlane(horizontalVelocity, Vector3.up);

			verticalVelocity = CollideAndSlide(transform.position, verticalVelocity + verticalVelocitySlope, grounded);

			if (verticalPlane)
			{
				horizontalVelocity = Vector3.ProjectOnPlane(horizontalVelocity, Vector3.up);
			}

			// Apply Velocity
			velocity = verticalVelocity + horizontalVelocity;

			// External push, such as knockback, is slid against walls while it is above 0.2 and
			// cleared below that.
			if (externalVelocity.magnitude > 0.2f)
				externalVelocity = CollideAndSlide(transform.position, externalVelocity, grounded);
			else
				externalVelocity = Vector3.zero;

			velocity = CollideAndSlide(transform.position, velocity, grounded);
			verticalVelocitySlope = Vector3.Project(velocity, Vector3.up);

			// After the push is added, any vertical speed larger than the slope-induced part
			// removes that part once more, and a final collide-and-slide is run.
			velocity += externalVelocity;
			velocity = CollideAndSlide(transform.position, velocity, grounded);

			if (Vector3.Project(velocity, Vector3.up).magnitude > verticalVelocitySlope.magnitude)
			{
				velocity = velocity - verticalVelocitySlope;
			}

			velocity = CollideAndSlide(transform.position, velocity, grounded);
			// Knockback decays each frame by the surface friction factor.
			externalVelocity *= WorldInfo.instance.GetSurfaceFrictionFactor(transform.position);

			transform.position += velocity * Time.deltaTime;
		}

		/// <summary>
		/// Grounded jumps are not limited by the counter, only airborne ones; every accepted jump
		/// decrements it and spends minJumpStamina from the referenced stamina.
		/// </summary>
		public bool SetJumpedThisFrame(ref float stamina, float minJumpStamina, float groundAngle)
		{
			if (!grounded && currentMaxJumps <= 0)
				return false;

			if (stamina < minJumpStamina)
				return false;

			// Ground at 50° or steeper from up refuses a jump.
			if (groundAngle >= 50f && grounded)
				return false;

			currentMaxJumps--;

			stamina -= minJumpStamina;
			return true;
		}

		public void ResetJump()
		{
			currentMaxJumps = (int)PlayerStatManager.instance.playerStats.currentJumpCount;
		}

		/// <summary>
		/// Accepts a roll only when grounded, 0.35 s after the last one and with enough stamina; it
		/// then records the time in the shared static and spends the stamina through the ref.
		/// </summary>
		public bool SetRolledThisFrame(float time, ref float stamina, float minRollStamina = 0f)
		{
			if (!grounded)
				return false;

			if (time < lastRolledTime + rollResetTime)
				return false;

			if (stamina < minRollStamina)
				return false;

			lastRolledTime = time;
			stamina -= minRollStamina;
			return true;
		}

		/// <summary>
		/// Same gate as rolling, with the 0.5 s attack cooldown.
		/// </summary>
		public bool SetAttackedThisFrame(float time, ref float stamina, float minAttackStamina = 0f)
		{
			if (!grounded)
				return false;

			if (time < lastAttackedTime + attackResetTime)
				return false;

			if (stamina < minAttackStamina)
				return false;

			lastAttackedTime = time;
			stamina -= minAttackStamina;
			return true;
		}

		/// <summary>
		/// Called halfway through ResetAttacking. It damages every EnemyEntity hit that isn't
		/// rolling and sets attackLanded when at least one takes damage.
		/// </summary>
		public void Attack()
		{
			// The box has half extents of 2 and sits 2 units ahead along the horizontal velocity.
			// It is rotated to the 45° sector of that velocity around rotatedForward, and the cast
			// distance is 0.
			RaycastHit[] hits = Physics.BoxCastAll(transform.position + Vector3.ProjectOnPlane(velocity, Vector3.up).normalized * 2f, Vector3.one * 2f,
				Vector3.ProjectOnPlane(velocity, Vector3.up).normalized, Quaternion.Euler(0f,
				GetDirectionIndex(velocity, 45f, rotatedForward) * 45f, 0f), 0f, WorldInfo.instance.worldSettings.ENEMY_LAYER);

			if (hits.Length == 0)
			{
				attackLanded = false;
				return;
			}

			for (int i = 0; i < hits.Length; i++)
			{
				hits[i].transform.TryGetComponent<EnemyEntity>(out var receiver);
				if (receiver != null && receiver.state != State.Rolling)
				{
					DealDamage(ref receiver, transform.position);
					attackLanded = true;
				}
			}
		}

		public void StopAttack()
		{
			attackLanded = false;
		}

		/// <summary>
		/// Up to three sphere casts with radius 0.525 and length 0.5, all from the same start,
		/// project the velocity onto each surface hit so it slides along it.
		/// </summary>
		private Vector3 CollideAndSlide(Vector3 position, Vector3 velocity, bool grounded)
		{
			Vector3 vel = velocity;
			Vector3 startPosition = position;

			for (int i = 0; i < 3; i++)
			{
				if (Physics.SphereCast(startPosition, 0.525f, vel, out var hit, 0.5f, WorldInfo.instance.worldSettings.GROUND_LAYER))
				{
					vel = Vector3.ProjectOnPlane(vel, hit.normal);

					// Touching a surface (under 0.05) with almost no slide speed left returns
					// zero.
					if (hit.distance < 0.05f)
						if (vel.magnitude <= 0.1f)
							return Vector3.zero;

					// When grounded, a normal whose dot with up lies between 0.2 and 0.85, about
					// 32° to 78° from vertical, stops the motion completely.
					if (grounded && Vector3.Dot(hit.normal, Vector3.up) < 0.85f && Vector3.Dot(hit.normal, Vector3.up) > 0.2f)
					{
						vel = Vector3.zero;
						break;
					}
				}
			}

			// On the ground, a vertical part below 0.1 is flattened away.
			if (Vector3.Project(vel, Vector3.up).magnitude < 0.1f && grounded)
			{
				if (vel.magnitude != 0f)
					return Vector3.ProjectOnPlane(vel, Vector3.up);
			}
			return vel;
		}


		// Functional Methods
		public void TakeDamage(float damage, Vector3 position, bool isBoss = false)
		{
			// Knockback of 5 units per second away from the damage source is applied even during a
			// roll.
			externalVelocity += Vector3.ProjectOnPlane(transform.position - position, Vector3.up).normalized * 5f;

			// Rolling avoids damage entirely and reports false to playerHitByBoss, whatever isBoss
			// is.
			if (state == State.Rolling)
			{
				playerHitByBoss?.Invoke(false);
				return;
			}

			if (isBoss)
				playerHitByBoss?.Invoke(true);

			StopCoroutine(BlinkPlayerOnHurt());
			Color c = PlayerFX.color;
			c.a = 1f;
			PlayerFX.color = c;
			// Resetting the start time extends any blink that is already running to 1.5 s from
			// now.
			blinkTimeStarted = Time.time;
			StartCoroutine(BlinkPlayerOnHurt());

			playerHit?.Invoke();

			// Damage is divided by the negation multiplier; 30 damage at 1.5 removes 20 health.
			PlayerStatManager.instance.playerStats.currentHealth -= damage / PlayerStatManager.instance.playerStats.damageNegationMultiplier;

			if (PlayerStatManager.instance.playerStats.currentHealth <= 0)
				Die();
		}

		/// <summary>
		/// Turns off health and stamina refill, clamps health to 0 and sets Dead, which Update and
		/// the reset coroutines check.
		/// </summary>
		public void Die()
		{
			PlayerStatManager.refillHealth = false;
			PlayerStatManager.refillStamina = false;

			PlayerStatManager.instance.playerStats.currentHealth = 0f;
			state = State.Dead;

			playerDeath?.Invoke();
		}

		/// <summary>
		/// Alpha follows (sin(22.5 t) + 1) / 2 within 0..1, one cycle about every 0.28 s, for 1.5 s
		/// after blinkTimeStarted, then returns to opaque.
		/// </summary>
		public IEnumerator BlinkPlayerOnHurt()
		{
			while (Time.time < blinkTimeStarted + 1.5f)
			{
				float sineVal = Mathf.Sin(Time.time * 22.5f);
				sineVal = (sineVal + 1f) * 0.5f;

				Color c = PlayerFX.color;
				c.a = sineVal;
				PlayerFX.color = c;

				yield return null;
			}

			Color c2 = PlayerFX.color;
			c2.a = 1f;
			PlayerFX.color = c2;
		}

		/// <summary>
		/// Targets with no health left are ignored; otherwise 20 × damageDealMultiplier is dealt.
		/// </summary>
		public void DealDamage(ref EnemyEntity target, Vector3 position)
		{
			if (target.currentHealth <= 0)
				return;

			float damage = currentDamage * PlayerStatManager.instance.playerStats.damageDealMultiplier;
			target.TakeDamage(damage, position);
		}

		/// <summary>
		/// World forward turned 45° about Y, about (0.707, 0, 0.707); it is the "up" reference for
		/// the direction buckets and for attack orientation.
		/// </summary>
		protected readonly Vector3 rotatedForward = Matrix4x4.Rotate(Quaternion.Euler(0f, 45f, 0f)).MultiplyPoint3x4(Vector3.forward).normalized;

		/// <summary>
		/// Returns an animator state for this frame. Locks take priority, then a still pose when
		/// horizontal speed is below 0.1, outside attacks and rolls. Attacks and rolls lock
		/// themselves for their duration, and anything else picks a run direction.
		/// </summary>
		private int GetAnimState(Vector3 velocity)
		{
			int LockState(int s, float t)
			{
				_lockedTill = Time.time + t;
				return s;
			}

			if (Time.time < _lockedTill)
				return _currentState;

			Vector3 horizontalVelocity = Vector3.ProjectOnPlane(velocity, Vector3.up);

			if (state != State.Attacking && state != State.Rolling)
			{
				// Grounded playback speed is the smaller of the move multiplier and the velocity
				// magnitude; in the air the animation is frozen.
				_anim.speed = grounded ? Mathf.Min(moveSpeedMultiplier, velocity.magnitude) : 0f;

				if (horizontalVelocity.magnitude < 0.1f)
				{
					_anim.speed = 0f;
					return PlayerAnimationHolder.Run_Down;
				}
			}

			if (state == State.Attacking)
			{
				return LockState(Attack(velocity), PlayerAnimationHolder._attackAnimTime);
			}
			else if (state == State.Rolling)
			{
				// Low stamina speeds the roll animation and shortens its lock: at half stamina
				// 0.5^0.125 ≈ 0.92, so speed ≈ 1.09 and lock ≈ 0.92 of the roll duration.
				float staminaEffector = 1f / Mathf.Pow(StaminaFactor, 0.125f);
				_anim.speed = staminaEffector;

				return LockState(Roll(velocity), PlayerAnimationHolder._rollAnimDuration * Mathf.Pow(StaminaFactor, 0.125f));
			}

			return Run(velocity, grounded);
		}

		private int Attack(Vector3 velocity)
		{
			// Buckets the horizontal direction into eight: the dot with rotatedForward picks the
			// band (above 0.75 is up, below -0.75 down), and the sign of the cross product's y
			// picks right when negative. Zero velocity gives 0 for both and falls in the Left
			// band.
			Vector3 normalized = Vector3.ProjectOnPlane(velocity, Vector3.up).normalized;
			float directionToKnowX = Vector3.Dot(normalized, rotatedForward);
			Vector3 directionToKnowZ = Vector3.Cross(normalized, rotatedForward).normalized;
			float directionToKnowY = Vector3.Dot(directionToKnowZ, Vector3.up.normalized);

			// The weapon animator is switched to the matching direction alongside the body.
			if (PlayerAnimationHolder.canAnimateWeapon)
				_weaponAnim.CrossFade(Sword(normalized), 0f, 0);

			// Where -1f == left, 1f == up and other signs are interpolated
			if (directionToKnowX > 0.75f) //Up
				return PlayerAnimationHolder.Attack_Up;
			else if (directionToKnowX <= 0.75f && directionToKnowX > 0.25f)
				return directionToKnowY < 0f ? PlayerAnimationHolder.Attack_Up_Right : PlayerAnimationHolder.Attack_Up_Left;
			else if (directionToKnowX <= 0.25f && directionToKnowX > -0.25f)
				return directionToKnowY < 0f ? PlayerAnimationHolder.Attack_Right : PlayerAnimationHolder.Attack_Left;
			else if (directionToKnowX <= -0.25f && directionToKnowX > -0.75f)
				return directionToKnowY < 0 ? PlayerAnimationHolder.Attack_Down_Right : PlayerAnimationHolder.Attack_Down_Left;
			else
				return PlayerAnimationHolder.Attack_Down;
		}

		/// <summary>
		/// Same eight-way bucketing as Attack, returning weapon states.
		/// </summary>
		private int Sword(Vector3 velocity)
		{
			Vector3 normalized = Vector3.ProjectOnPlane(velocity, Vector3.up).normalized;
			float directionToKnowX = Vector3.Dot(normalized, rotatedForward);
			Vector3 directionToKnowZ = Vector3.Cross(normalized, rotatedForward).normalized;
			float directionToKnowY = Vector3.Dot(directionToKnowZ, Vector3.up.normalized);

			// Where -1f == left, 1f == up and other signs are interpolated
			if (directionToKnowX > 0.75f) //Up
				return PlayerAnimationHolder.Weapon_Up;
			else if (directionToKnowX <= 0.75f && directionToKnowX > 0.25f)
				return directionToKnowY < 0f ? PlayerAnimationHolder.Weapon_Up_Right : PlayerAnimationHolder.Weapon_Up_Left;
			else if (directionToKnowX <= 0.25f && directionToKnowX > -0.25f)
				return directionToKnowY < 0f ? PlayerAnimationHolder.Weapon_Right : PlayerAnimationHolder.Weapon_Left;
			else if (directionToKnowX <= -0.25f && directionToKnowX > -0.75f)
				return directionToKnowY < 0 ? PlayerAnimationHolder.Weapon_Down_Right : PlayerAnimationHolder.Weapon_Down_Left;
			else
				return PlayerAnimationHolder.Weapon_Down;
		}

		/// <summary>
		/// Same bucketing, returning roll states.
		/// </summary>
		private int Roll(Vector3 velocity)
		{
			Vector3 normalized = Vector3.ProjectOnPlane(velocity, Vector3.up).normalized;
			float directionToKnowX = Vector3.Dot(normalized, rotatedForward);
			Vector3 directionToKnowZ = Vector3.Cross(normalized, rotatedForward).normalized;
			float directionToKnowY = Vector3.Dot(directionToKnowZ, Vector3.up.normalized);

			// Where -1f == left, 1f == up and other signs are interpolated
			if (directionToKnowX > 0.75f) //Up
				return PlayerAnimationHolder.Roll_Up;
			else if (directionToKnowX <= 0.75f && directionToKnowX > 0.25f)
				return directionToKnowY < 0f ? PlayerAnimationHolder.Roll_Up_Right : PlayerAnimationHolder.Roll_Up_Left;
			else if (directionToKnowX <= 0.25f && directionToKnowX > -0.25f)
				return directionToKnowY < 0f ? PlayerAnimationHolder.Roll_Right : PlayerAnimationHolder.Roll_Left;
			else if (directionToKnowX <= -0.25f && directionToKnowX > -0.75f)
				return directionToKnowY < 0 ? PlayerAnimationHolder.Roll_Down_Right : PlayerAnimationHolder.Roll_Down_Left;
			else
				return PlayerAnimationHolder.Roll_Down;
		}

		/// <summary>
		/// Same bucketing for running; in the air it also freezes the animator and jumps straight
		/// to a quarter of the way into the chosen state.
		/// </summary>
		private int Run(Vector3 velocity, bool grounded)
		{
			Vector3 normalized = Vector3.ProjectOnPlane(velocity, Vector3.up).normalized;
			float directionToKnowX = Vector3.Dot(normalized, rotatedForward);
			Vector3 directionToKnowZ = Vector3.Cross(normalized, rotatedForward).normalized;
			float directionToKnowY = Vector3.Dot(directionToKnowZ, Vector3.up.normalized);

			int animState = -1;
			// Where -1f == left, 1f == up and other signs are interpolated
			if (directionToKnowX > 0.75f) //Up
				animState = PlayerAnimationHolder.Run_Up;
			else if (directionToKnowX <= 0.75f && directionToKnowX > 0.25f)
				animState = directionToKnowY < 0f ? PlayerAnimationHolder.Run_Up_Right : PlayerAnimationHolder.Run_Up_Left;
			else if (directionToKnowX <= 0.25f && directionToKnowX > -0.25f)
				animState = directionToKnowY < 0f ? PlayerAnimationHolder.Run_Right : PlayerAnimationHolder.Run_Left;
			else if (directionToKnowX <= -0.25f && directionToKnowX > -0.75f)
				animState = directionToKnowY < 0 ? PlayerAnimationHolder.Run_Down_Right : PlayerAnimationHolder.Run_Down_Left;
			else
				animState = PlayerAnimationHolder.Run_Down;

			if (!grounded)
			{
				_anim.speed = 0f;
				_anim.CrossFade(animState, 0f, 0, 0.25f);
			}

			return animState;
		}

		/// <summary>
		/// Same bucketing as Roll, returning the same roll states.
		/// </summary>
		private int Dash(Vector3 velocity)
		{
			Vector3 normalized = Vector3.ProjectOnPlane(velocity, Vector3.up).normalized;
			float directionToKnowX = Vector3.Dot(normalized, rotatedForward);
			Vector3 directionToKnowZ = Vector3.Cross(normalized, rotatedForward).normalized;
			float directionToKnowY = Vector3.Dot(directionToKnowZ, Vector3.up.normalized);

			// Where -1f == left, 1f == up and other signs are interpolated
			if (directionToKnowX > 0.75f) //Up
				return PlayerAnimationHolder.Roll_Up;
			else if (directionToKnowX <= 0.75f && directionToKnowX > 0.25f)
				return directionToKnowY < 0f ? PlayerAnimationHolder.Roll_Up_Right : PlayerAnimationHolder.Roll_Up_Left;
			else if (directionToKnowX <= 0.25f && directionToKnowX > -0.25f)
				return directionToKnowY < 0f ? PlayerAnimationHolder.Roll_Right : PlayerAnimationHolder.Roll_Left;
			else if (directionToKnowX <= -0.25f && directionToKnowX > -0.75f)
				return directionToKnowY < 0 ? PlayerAnimationHolder.Roll_Down_Right : PlayerAnimationHolder.Roll_Down_Left;
			else
				return PlayerAnimationHolder.Roll_Down;
		}

		/// <summary>
		/// Returns the signed sector index of a direction around Y relative to the reference: the
		/// sector within half a sectorAngle of it, the later one on a boundary. For example, with
		/// 45 degree sectors, 100 degrees returns 2.
		/// </summary>
		private int GetDirectionIndex(Vector3 direction, float sectorAngle, Vector3 reference)
		{
			// The unsigned angle gets the sign of the direction's dot with the reference's
			// horizontal side vector.
			float angle = Vector3.Angle(direction, reference);
			float angleSigned = Vector3.Dot(-Vector3.Cross(reference, Vector3.up), direction);

			//get integer angle
			float angleOnAroundY = angle * Mathf.Sign(angleSigned);

			// Sectors run from -180/sectorAngle to +180/sectorAngle, -4 to 4 for 45°; later
			// matches overwrite earlier ones, so a boundary angle takes the higher index.
			int iterationCount = (int)(180f / sectorAngle);

			int orientationIndex = 0;
			for (int i = -iterationCount; i <= iterationCount; i++)
			{
				if (Mathf.Abs(angleOnAroundY - i * sectorAngle) <= sectorAngle * 0.5f)
				{
					orientationIndex = i;
				}
			}

			return orientationIndex;
		}

		public void ResetVelocity()
		{
			velocity = Vector3.zero;

			return;
		}

		/// <summary>
		/// Ends the roll after the given time.
		/// </summary>
		IEnumerator ResetRolling(float time)
		{
			yield return new WaitForSeconds(time);

			// A player who died during the roll stays dead.
			if (state != State.Dead)
				state = State.Idle;
		}

		/// <summary>
		/// With _attackAnimTime at half the clip length, a 0.8 s clip gives the hit check at 0.2 s
		/// and the end at 0.4 s, when the weapon is frozen and hidden and attackLanded is cleared.
		/// </summary>
		IEnumerator ResetAttacking(float time)
		{
			yield return new WaitForSeconds(time * 0.5f);

			Attack();
			yield return new WaitForSeconds(time * 0.5f);

			if (PlayerAnimationHolder.canAnimateWeapon)
			{
				_weaponAnim.speed = 0f;
				_weapon.gameObject.SetActive(false);
			}

			// A player who died during the attack stays dead.
			if (state != State.Dead)
				state = State.Idle;

			StopAttack();
		}

		/// <summary>
		/// Debug overlay drawn only when WorldInfo.showGUI is set; shows state, speed, grounding
		/// and ground angle in 50 pt bold white.
		/// </summary>
		void OnGUI()
		{
			if (!WorldInfo.showGUI)
				return;

			GUIStyle style = new GUIStyle();
			style.fontSize = 50;
			style.normal.textColor = Color.white;
			style.fontStyle = FontStyle.Bold;

			UnityEngine.GUI.Label(new Rect(10, 120, 200, 400), "Current State : " + state.ToString() +
				"\nMove Speed : " + currentMoveSpeed.ToString() + "\nGrounded : " + grounded.ToString()
				+ "\nGround Normal : " + groundAngleFromNormal.ToString(), style);
		}
	}
}
