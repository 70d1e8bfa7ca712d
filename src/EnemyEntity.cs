/*
 * Drives one enemy each frame: it picks an input direction and a state from its distance to the
 * player, either through fixed distance bands or through probabilityState set from outside, then
 * moves itself with its own gravity and sphere-cast collide-and-slide, resolves its state and
 * crossfades to a directional animation. An attack is a delayed coroutine that stores a box
 * centre, waits out a wind-up, then box-casts the player layer and calls DealDamage. Hits taken
 * are divided by damageNegationMultiplier and blink the sprite alpha; at zero health the enemy
 * turns Dead, raises OnEnemyDeath with EnemyType and destroys itself a second later. Start must
 * run before Update, since it fills health, finds the player and writes the clip timings into
 * EnemyAnimationHolder's static fields, which every enemy shares.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace CALBERIA
{
    public class EnemyEntity : MonoBehaviour
    {
        /// <summary>
        /// Scales MAX_HEALTH through _maxHealth; with the default 10 the enemy starts with 10 × 500
        /// = 5000 health.
        /// </summary>
        public float healthMultiplier { get; private set; } = 10f;
        public float moveSpeedMultiplier { get; private set; } = 1f;
        public float damageMultiplier { get; private set; } = 1.5f;
        /// <summary>
        /// Incoming damage is divided by this, so with the default 5 a hit of 100 removes 20
        /// health.
        /// </summary>
        public float damageNegationMultiplier { get; private set; } = 5f;

        /// <summary>
        /// Filled in Start with the first Entity found; both input methods read its position every
        /// frame.
        /// </summary>
        public Entity player;

        // Probability map values
        public bool useProbabiltyMapForDecisions;
        /// <summary>
        /// Read only by ProbabilityMapBasedInput, which runs instead of StateMachineInput when
        /// useProbabiltyMapForDecisions is set.
        /// </summary>
        public State probabilityState;
        /// <summary>
        /// Multiplies InputVector when a roll starts; Move normalizes the input, so only the sign
        /// counts: -1 reverses the roll, 0 stops it, 0.5 changes nothing.
        /// </summary>
        public float probabilityDirection;

        public const float MAX_HEALTH = 500f;
        /// <summary>
        /// Set to _maxHealth once in Start, so a later SetHealthMultiplier changes the maximum but
        /// not the health already held.
        /// </summary>
        public float currentHealth;

        public void SetHealthMultiplier(float _healthMultiplier)
        {
            healthMultiplier = _healthMultiplier;
        }        
        public float _maxHealth
        {
            get
            {
                return healthMultiplier * MAX_HEALTH;
            }
        }

        public const float MAX_MOVESPEED = 3f;
        public void SetMoveSpeedMultiplier(float _moveSpeedMultiplier)
        {
            moveSpeedMultiplier = _moveSpeedMultiplier;
        }
        /// <summary>
        /// Move multiplies this by a ground factor, so at multiplier 1 a grounded roll moves 3 ×
        /// 1.75 = 5.25 units per second before collision.
        /// </summary>
        public float currentMoveSpeed
        {
            get
            {
                return MAX_MOVESPEED * moveSpeedMultiplier;
            }
        }

        public const float MAX_DAMAGE = 20f;
        public void SetDamageMultiplier(float _damageMultiplier)
        {
            damageMultiplier = _damageMultiplier;
        }
        public float currentDamage
        {
            get
            {
                return MAX_DAMAGE * damageMultiplier;
            }
        }

        public void SetDamageNegationMultiplier(float _damageNegationMultiplier)
        {
            damageNegationMultiplier = _damageNegationMultiplier;
        }

        /// <summary>
        /// Centre of the attack box; every cancelled, missed or finished attack parks it at (-256,
        /// -256, -256) until the next wind-up sets it again.
        /// </summary>
        private Vector3 attackDetectPosition = Vector3.zero;

        /// <summary>
        /// While true, neither input method re-aims InputVector at the player and no new attack
        /// starts; every cancel path, a miss in Attack and the end of DealDamage clear it.
        /// </summary>
        public bool begunAttackCoroutine;
        /// <summary>
        /// The pending wind-up, kept so that leaving the attack band can stop it.
        /// </summary>
        private Coroutine attackCoroutine;
        /// <summary>
        /// The cooldown runs from when the wind-up starts, not from the hit, so a new attack may
        /// begin 3 seconds after the last one began.
        /// </summary>
        private float lastAttackedTIme = -1, canAttackAgainTime = 3f;

        [Space]
        [Header("States")]
        public State state;
        /// <summary>
        /// Forward turned 45° about Y, about (0.707, 0, 0.707); it is the "up" reference for every
        /// directional animation pick and for the attack box yaw.
        /// </summary>
        protected readonly Vector3 rotatedForward = Matrix4x4.Rotate(Quaternion.Euler(0, 45, 0)).MultiplyPoint3x4(Vector3.forward).normalized;


        [Header("Stats")]
        private bool grounded;
        /// <summary>
        /// Kept from the last DetectGround; Move treats more than 55° as too steep to stand on, and
        /// the value is reset to 0 only when no ground is near at all.
        /// </summary>
        public float groundAngleFromNormal;
        /// <summary>
        /// velocity persists between frames, so its vertical part carries accumulated gravity into
        /// the next Move.
        /// </summary>
        private Vector3 verticalVelocity, horizontalVelocity, velocity, InputVector;

        /// <summary>
        /// A value of 2 makes Update push bossData colours into the sprite material and makes
        /// DealDamage pass true as the target's third TakeDamage argument; it is also the
        /// OnEnemyDeath payload.
        /// </summary>
        public int EnemyType { get; private set; }
        public void SetQuestEnemy(int _isQuestEnemy = 0)
        {
            EnemyType = _isQuestEnemy;
        }

        [Header("Animation")]
        public Animator _anim;
        public SpriteRenderer FX;
        /// <summary>
        /// Last animator state id crossfaded to; Update only crossfades when GetAnimState returns a
        /// different id.
        /// </summary>
        public int _currentState;
        /// <summary>
        /// Until Time.time passes this, GetAnimState keeps returning _currentState so an attack or
        /// roll clip is not cut short.
        /// </summary>
        protected float _lockedTill;
        /// <summary>
        /// Every running BlinkOnHurt reads this one time, so a fresh hit extends all of them and
        /// they end together 1.5 seconds later.
        /// </summary>
        float blinkTimeStarted;
        /// <summary>
        /// -1 means no low alpha is being tracked; otherwise it holds when Update first saw alpha
        /// below 1, and alpha is forced back to 1 three seconds after that.
        /// </summary>
        float timeSinceAlphaIsLow;
        public BossData bossData;
        public Material ColorSwap;

        /// <summary>
        /// Static, so one listener hears the deaths of all enemies and tells them apart only by the
        /// EnemyType argument.
        /// </summary>
        public static UnityEvent<int> OnEnemyDeath = new UnityEvent<int>();

        /// <summary>
        /// Paired with OnDisable so a disabled or destroyed enemy is removed from the static player
        /// event.
        /// </summary>
        private void OnEnable()
        {
            Entity.playerHitByBoss.AddListener(AlterBehaviour);
        }

        private void OnDisable()
        {
            Entity.playerHitByBoss.RemoveListener(AlterBehaviour);
        }

        void Start()
        {
            // Without an assigned Animator the first child must carry one, or the next line fails.
            if (!_anim)
                _anim = transform.GetChild(0).GetComponent<Animator>();

            AnimationClip[] animClips = _anim.runtimeAnimatorController.animationClips;

            // The timings are static and shared; each enemy zeroes them and refills them from its
            // own controller, so the last enemy to start sets them for all.
            EnemyAnimationHolder._attackAnimTime = EnemyAnimationHolder._rollAnimDuration = EnemyAnimationHolder._walkAnimTime = 0;

            // Takes the first clip matching each keyword at half its length, so a 0.8 s Run clip
            // gives a walk time of 0.4; with else-if a clip named with both Run and Attack counts
            // only as Run, and the loop stops once all three are found.
            foreach (AnimationClip clip in animClips)
            {
                if (clip.name.Contains("Run") && EnemyAnimationHolder._walkAnimTime == 0)
                    EnemyAnimationHolder._walkAnimTime = clip.length * .5f;
                else if (clip.name.Contains("Roll") && EnemyAnimationHolder._rollAnimDuration == 0)
                    EnemyAnimationHolder._rollAnimDuration = clip.length * .5f;
                else if (clip.name.Contains("Attack") && EnemyAnimationHolder._attackAnimTime == 0)
                    EnemyAnimationHolder._attackAnimTime = clip.length * .5f;

                if (EnemyAnimationHolder._walkAnimTime != 0 && EnemyAnimationHolder._rollAnimDuration != 0 && EnemyAnimationHolder._attackAnimTime != 0)
                    break;
            }

            currentHealth = _maxHealth;
            player = FindFirstObjectByType<Entity>();
        }

        private void Update()
        {
            // Sampling the terrain at truncated x and z: at y 10 over a height of 12 the enemy is
            // lifted by 12 − 10 + 3 = 5 to y 15 with velocity zeroed; this runs before the UI
            // check, so it applies even while a UI is open.
            if (transform.position.y < TerrainNoiseGen.instance.terrainData.GetHeight((int)transform.position.x, (int)transform.position.z))
            {
                ResetVelocity();
                transform.position += Vector3.up * (TerrainNoiseGen.instance.terrainData.GetHeight((int)transform.position.x, (int)transform.position.z) - transform.position.y + 3f);
            }

            // While a UI is open nothing below runs: no blink recovery, no decisions, no movement
            // and no animation.
            if (WorldInfo.inUI) return;

            Color tempColor = FX.color;
            // Only the first frame with low alpha records a time, since it must still be -1.
            if (tempColor.a < 1 && timeSinceAlphaIsLow == -1)
                timeSinceAlphaIsLow = Time.time;
            if (Time.time > timeSinceAlphaIsLow + 3)
            {
                tempColor.a = 1;
                FX.color = tempColor;
                timeSinceAlphaIsLow = -1;
            }

            // Renderer.material gives this sprite its own material instance, so the boss colours
            // set each frame do not reach other sprites; bossData.colorsData needs at least five
            // entries.
            if (EnemyType == 2)
            {
                FX.material.SetColor("_SpriteColor", FX.color);
                FX.material.SetColor("_toColor1", bossData.colorsData[0]);
                FX.material.SetColor("_toColor2", bossData.colorsData[1]);
                FX.material.SetColor("_toColor3", bossData.colorsData[2]);
                FX.material.SetColor("_toColor4", bossData.colorsData[3]);
                FX.material.SetColor("_toColor5", bossData.colorsData[4]);
            }

            // A dead enemy takes no decisions but still falls under gravity with zero input and
            // still picks an animation.
            if (state == State.Dead)
            {
                DetectGround();
                Move(Vector3.zero);

                int stateDead = GetAnimState(velocity);

                if (stateDead == _currentState) return;

                _anim.CrossFade(stateDead, 0, 0);
                _currentState = stateDead;

                return;
            }

            // The same terrain lift repeats here after the Dead branch.
            if (transform.position.y < TerrainNoiseGen.instance.terrainData.GetHeight((int)transform.position.x, (int)transform.position.z))
            {
                ResetVelocity();
                transform.position += Vector3.up * (TerrainNoiseGen.instance.terrainData.GetHeight((int)transform.position.x, (int)transform.position.z) - transform.position.y + 3f);
            }

            if (useProbabiltyMapForDecisions)
                ProbabilityMapBasedInput();
            else
                StateMachineInput();

            // The order matters: ground is detected before Move reads grounded, and ResolveState
            // and GetAnimState read the velocity and grounded values Move has just produced.
            DetectGround();
            Move(InputVector);

            state = ResolveState();

            // GetAnimState may already crossfade and set _currentState itself for a standing
            // enemy, which makes the check below return early.
            int newState = GetAnimState(velocity);

            if (newState == _currentState) return;

            _anim.CrossFade(newState, 0, 0);
            _currentState = newState;
        }

        //Input Callcations
        public void StateMachineInput()
        {
            // Aims at the player only while no wind-up is pending, so a started attack keeps the
            // direction it had.
            if (!begunAttackCoroutine)
                InputVector = Vector3.ProjectOnPlane((player.transform.position - transform.position), Vector3.up);

            float distanceFromPlayer = Vector3.Distance(transform.position, player.transform.position);
            // Bands by distance d: 7 < d < 12 rolls, 2 < d ≤ 7 may start an attack, d > 12 or d <
            // 2 idles; at exactly 12 or exactly 2 no branch matches and state and InputVector keep
            // their last values.
            if (distanceFromPlayer < 12 && distanceFromPlayer > 7)
            {
                if (attackCoroutine != null) StopCoroutine(attackCoroutine);
                state = State.Rolling;
                begunAttackCoroutine = false;
                attackDetectPosition = Vector3.one * -256f;
            }
            else if (distanceFromPlayer < 12 && distanceFromPlayer > 2)
            {
                // An attack starts only after the cooldown and with no wind-up pending; otherwise
                // this band leaves state and input as they were.
                if (Time.time > lastAttackedTIme + canAttackAgainTime && !begunAttackCoroutine)
                {
                    // The box centre sits 0.2 ahead along the current horizontal velocity, fixed
                    // for the whole wind-up.
                    attackDetectPosition = transform.position + Vector3.ProjectOnPlane(velocity, Vector3.up).normalized * .2f;
                    // Waits twice the stored half clip length, so a 1.2 s attack clip gives a 1.2
                    // s wind-up before Attack runs.
                    attackCoroutine = StartCoroutine(ResetAttacking(EnemyAnimationHolder._attackAnimTime * 2));
                    state = State.Attacking;
                    begunAttackCoroutine = true;
                }
            }
            else if (distanceFromPlayer < 12 && distanceFromPlayer > 3)
            {
                if (attackCoroutine != null) StopCoroutine(attackCoroutine);
                state = State.Moving;
                begunAttackCoroutine = false;
                attackDetectPosition = Vector3.one * -256f;
            }
            else if (distanceFromPlayer > 12 || distanceFromPlayer < 2)
            {
                // Stops the pending wind-up so its Attack never fires once the player is out of
                // range.
                if (attackCoroutine != null) StopCoroutine(attackCoroutine);

                InputVector = Vector3.zero;
                state = State.Idle;
                begunAttackCoroutine = false;
                attackDetectPosition = Vector3.one * -256f;
            }
        }

        public void ProbabilityMapBasedInput()
        {
            // Uses distance only for the 15-unit leash and the 3-unit floor on moving; the choice
            // of action comes from probabilityState.
            float distanceFromPlayer = Vector3.Distance(transform.position, player.transform.position);

            if(distanceFromPlayer > 15)
            {
                if (attackCoroutine != null) StopCoroutine(attackCoroutine);

                InputVector = Vector3.zero;
                state = State.Idle;
                begunAttackCoroutine = false;
                attackDetectPosition = Vector3.one * -256f;
                return;
            }

            if (!begunAttackCoroutine)
                InputVector = Vector3.ProjectOnPlane((player.transform.position - transform.position), Vector3.up);

            // An attack or roll already running is never replaced by a new one here.
            if(probabilityState == State.Attacking && (state != State.Attacking && state != State.Rolling))
            {
                if (Time.time > lastAttackedTIme + canAttackAgainTime && !begunAttackCoroutine)
                {
                    // Here the box centre sits 2 units ahead, not 0.2 as in StateMachineInput.
                    attackDetectPosition = transform.position + Vector3.ProjectOnPlane(velocity, Vector3.up).normalized * 2f;
                    attackCoroutine = StartCoroutine(ResetAttacking(EnemyAnimationHolder._attackAnimTime * 2));
                    state = State.Attacking;
                    begunAttackCoroutine = true;
                }
            }
            else if (probabilityState == State.Rolling && (state != State.Attacking && state != State.Rolling))
            {
                if (attackCoroutine != null) StopCoroutine(attackCoroutine);
                // Unlike StateMachineInput, the roll here ends by itself, since ResetRolling sets
                // Idle after the roll time.
                StartCoroutine(ResetRolling(EnemyAnimationHolder._rollAnimDuration));
                state = State.Rolling;
                begunAttackCoroutine = false;
                attackDetectPosition = Vector3.one * -256f;
                InputVector *= probabilityDirection;
            }
            else if (probabilityState == State.Moving && distanceFromPlayer > 3)
            {
                // Moving is taken only beyond 3 units; closer than that the previous state stays.
                if (attackCoroutine != null) StopCoroutine(attackCoroutine);
                state = State.Moving;
                begunAttackCoroutine = false;
                attackDetectPosition = Vector3.one * -256f;
            }
        }

        /// <summary>
        /// Works without a Rigidbody: velocity is assembled, filtered by repeated CollideAndSlide
        /// passes and added to the position directly.
        /// </summary>
        public void Move(Vector3 currentInputVector)
        {
            float gravityForce = WorldInfo.instance.worldSettings.gravityForce;

            // Keeps last frame's vertical speed, so falling speeds up frame by frame while
            // airborne.
            verticalVelocity = Vector3.Project(velocity, Vector3.up);

            //Calculate gravity
            if (!grounded)
                verticalVelocity += Vector3.down * gravityForce * Time.deltaTime;

            // On a slope steeper than 55° the vertical speed is replaced by a fixed push of a
            // quarter of gravity, for example 5 units per second down with a gravity of 20.
            if (grounded && groundAngleFromNormal > 55)
                verticalVelocity = 0.25f * gravityForce * Vector3.down;

            //Calulate speed factor of ground
            float groundSpeedFactor = 0;

            // Airborne speed grows with vertical speed: at 5 units per second the factor is 0.45 +
            // 0.55 × 0.5 = 0.725, reaching 1 at 10 or more, since Mathf.Lerp clamps.
            if (!grounded)
                groundSpeedFactor = Mathf.Lerp(0.45f, 1f, Mathf.Abs(velocity.y) / 10);
            else if (state == State.Rolling)
                groundSpeedFactor = 1.75f;
            else if (state == State.Attacking)
                groundSpeedFactor = .15f;
            else
                groundSpeedFactor = WorldInfo.instance.GetSurfaceFactor(transform.position);

            // combine inputs for velocity
            horizontalVelocity = currentInputVector.normalized * currentMoveSpeed * groundSpeedFactor;
            // Sliding along a slope can tilt the horizontal motion; the next lines move that
            // vertical part over to the vertical velocity.
            horizontalVelocity = CollideAndSlide(transform.position, horizontalVelocity, grounded);

            Vector3 verticalVelocityY = Vector3.Project(horizontalVelocity, Vector3.up);
            horizontalVelocity = Vector3.ProjectOnPlane(horizontalVelocity, Vector3.up);

            verticalVelocity = CollideAndSlide(transform.position, verticalVelocity + verticalVelocityY, grounded);

            velocity = verticalVelocity + horizontalVelocity;

            velocity = CollideAndSlide(transform.position, velocity, grounded);

            verticalVelocityY = Vector3.Project(velocity, Vector3.up);

            velocity = CollideAndSlide(transform.position, velocity, grounded);

            // If the last pass raised the vertical speed above what it was before that pass, the
            // vertical part measured before it is taken off.
            if (Vector3.Project(velocity, Vector3.up).magnitude > verticalVelocityY.magnitude)
                velocity -= verticalVelocityY;

            velocity = CollideAndSlide(transform.position, velocity, grounded);

            // Apply velocity to game object
            transform.position += velocity * Time.deltaTime;
        }

        private State ResolveState()
        {
            // Dead is final here; only the input methods and DetectGround ever write other states.
            if (state == State.Dead) return State.Dead;

            // These states stick until a coroutine, an input method or a landing in DetectGround
            // changes them.
            if (state == State.Attacking ||
                state == State.Rolling ||
                state == State.Hurting ||
                state == State.Wander ||
                state == State.Jumping)
                return state;

            if (grounded)
            {
                // A grounded speed of 0.1 or less counts as Idle.
                if (horizontalVelocity.magnitude > 0.1f)
                    return State.Moving;
                return State.Idle;
            }

            return State.InAir;
        }

        public void ResetVelocity()
        {
            velocity = Vector3.zero;
        }

        private IEnumerator ResetRolling(float time)
        {
            yield return new WaitForSeconds(time);
            state = State.Idle;
        }

        /// <summary>
        /// StartCoroutine runs this body up to its first yield at once, before the caller sets
        /// state to Attacking, so the check below sees the earlier state; the cooldown time is
        /// stamped even when it exits.
        /// </summary>
        private IEnumerator ResetAttacking(float time = 1f)
        {
            lastAttackedTIme = Time.time;
            if (state == State.Attacking) yield break;
            yield return new WaitForSeconds(time);
            Attack();
            state = State.Idle;
        }

        public void Attack()
        {
            // Half extents of 2 give a 4 × 4 × 4 box, yawed in 45° steps by GetDirectionIndex;
            // maxDistance 0 means it is not swept beyond attackDetectPosition, and only the player
            // layer is searched.
            RaycastHit[] hitEntities = Physics.BoxCastAll(attackDetectPosition, new Vector3(2, 2, 2), Vector3.ProjectOnPlane(velocity, Vector3.up).normalized, Quaternion.Euler(0, GetDirectionIndex(velocity, 45, rotatedForward) * 45, 0), 0, (int)WorldInfo.instance.worldSettings.PLAYER_LAYER);

            if (hitEntities.Length == 0)
            {
                begunAttackCoroutine = false;
                attackDetectPosition = Vector3.one * -256f;
                return;
            }

            // Only the first hit is considered.
            hitEntities[0].transform.TryGetComponent(out Entity _entity);

            // A dead or rolling player takes nothing and the attack is cleared as a miss.
            if (_entity != null && _entity.state != State.Dead && _entity.state != State.Rolling)
            {
                DealDamage(ref _entity, transform.position);
            }
            else
            {
                begunAttackCoroutine = false;
                attackDetectPosition = Vector3.one * -256f;
            }

        }

        public void DealDamage(ref Entity target, Vector3 position)
        {
            // Nothing happens once the player's stats show no health, and the attack flags stay as
            // they were.
            if (PlayerStatManager.instance.playerStats.currentHealth <= 0) return;
            // Checks the box again with the current velocity's yaw, so a player who left it or
            // started rolling is missed.
            if (!Physics.CheckBox(attackDetectPosition, new Vector3(2, 2, 2), Quaternion.Euler(0, GetDirectionIndex(velocity, 45, rotatedForward) * 45, 0), (int)WorldInfo.instance.worldSettings.PLAYER_LAYER) || target.state == State.Rolling)
            {
                begunAttackCoroutine = false;
                attackDetectPosition = Vector3.one * -256f;
                return;
            }

            // Base damage is 20 × 1.5 = 30 by default; the player's TakeDamage divides it by the
            // player's negation.
            float _damage = currentDamage;
            target.TakeDamage(_damage, position, EnemyType == 2);

            begunAttackCoroutine = false;
            attackDetectPosition = Vector3.one * -256f;
        }

        public void TakeDamage(float damage, Vector3 position)
        {
            // Rolling makes the enemy ignore the hit entirely, with no blink.
            if (state == State.Rolling) return;

            StopCoroutine(BlinkOnHurt());
            Color _color = FX.color;
            _color.a = 1f;
            FX.color = _color;

            // Restarting the time before starting a new blink keeps every running blink going for
            // the full 1.5 seconds.
            blinkTimeStarted = Time.time;
            StartCoroutine(BlinkOnHurt());

            // A 100 damage hit with negation 5 removes 20; health is clamped to 0 below, never
            // negative.
            currentHealth -= damage / damageNegationMultiplier;
            if (currentHealth <= 0)
            {
                currentHealth = 0;
                state = State.Dead;
                // Ends any pending wind-up, roll timer and blink, so a dying enemy cannot strike
                // after death.
                StopAllCoroutines();

                OnEnemyDeath?.Invoke(EnemyType);

                // The one-second delay lets the Dead branch in Update keep running and animating
                // before removal.
                Destroy(gameObject, 1f);
            }
        }

        public IEnumerator BlinkOnHurt()
        {
            // Alpha follows (sin(22.5 t) + 1) / 2, swinging from 0 to 1 about every 0.28 seconds,
            // then is set back to 1.
            while (Time.time < blinkTimeStarted + 1.5f)
            {
                float temp = Mathf.Sin(Time.time * 22.5f);
                temp = (temp + 1) * .5f;

                Color _color = FX.color;
                _color.a = temp;
                FX.color = _color;

                yield return null;
            }

            Color _color2 = FX.color;
            _color2.a = 1f;
            FX.color = _color2;
        }

        private void AlterBehaviour(bool successfulHit)
        {

        }


        // Physics and Collide and slide algorithm

        public void DetectGround()
        {
            RaycastHit hit;

            int layerMask = (int)WorldInfo.instance.worldSettings.GROUND_LAYER;

            // A sphere of radius 1 centred 1.75 below must touch the ground layer before the
            // longer cast is tried.
            if (Physics.CheckSphere(transform.position + (Vector3.down * 1.75f), 1, layerMask))
            {
                // A near ground with no cast hit clears grounded but keeps the last slope angle.
                if (Physics.SphereCast(transform.position, 1.75f, Vector3.down, out hit, .65f, layerMask))
                {
                    groundAngleFromNormal = Vector3.Angle(Vector3.up, hit.normal);

                    // The first grounded frame sets Idle even over Attacking or Rolling; a dead
                    // enemy stays Dead.
                    if (state != State.Dead && !grounded)
                        state = State.Idle;

                    grounded = true;
                }
                else
                {
                    grounded = false;
                }
            }
            else
            {
                grounded = false;
                groundAngleFromNormal = 0;
            }
        }

        /// <summary>
        /// velocity and grounded here are parameters that hide the fields of the same names, so
        /// each caller decides which velocity is filtered.
        /// </summary>
        private Vector3 CollideAndSlide(Vector3 position, Vector3 velocity, bool grounded)
        {
            Vector3 reflectedVelocity = velocity;
            Vector3 _position = position;

            // Up to five casts from the same start point, each along the last slid direction, so
            // one frame can slide off several surfaces.
            for (int i = 0; i < 5; i++)
            {
                if (Physics.SphereCast(_position, 1.75f, reflectedVelocity, out RaycastHit hit, 0.5f, (int)WorldInfo.instance.worldSettings.GROUND_LAYER))
                {
                    reflectedVelocity = Vector3.ProjectOnPlane(reflectedVelocity, hit.normal);

                    // Touching a surface with almost nothing left to slide stops all motion.
                    if (hit.distance < 0.05f && reflectedVelocity.magnitude <= 0.1f)
                    {
                        return Vector3.zero;
                    }

                    float hitAngle = Vector3.Angle(Vector3.up, hit.normal);

                    // Once the slide points downward no more surfaces are tested.
                    if (Vector3.Dot(reflectedVelocity.normalized, Vector3.up) < 0)
                        break;

                    // Slopes between 45° and 80° stop motion completely.
                    if (hitAngle > 45 && hitAngle <= 80)
                    {
                        return Vector3.zero;
                    }
                    else if (grounded && Vector3.Dot(hit.normal, Vector3.up) < 0.85f && Vector3.Dot(hit.normal, Vector3.up) > 0.2f)
                    {
                        // A grounded hit whose normal has an up dot between 0.2 and 0.85 stops
                        // motion too; as 45° to 80° is handled above, this catches about 31.8° to
                        // 45°.
                        reflectedVelocity = Vector3.zero;
                        break;
                    }
                }
            }

            // A grounded slide with less than 0.1 vertical speed is flattened onto the horizontal
            // plane.
            if (Vector3.Project(reflectedVelocity, Vector3.up).magnitude < 0.1f & grounded && reflectedVelocity.magnitude != 0)
                return Vector3.ProjectOnPlane(reflectedVelocity, Vector3.up);

            return reflectedVelocity;
        }

        //Animation Logic

        private int GetAnimState(Vector3 velocity)
        {
            // A locked attack or roll keeps its animation however the state changes.
            if (Time.time < _lockedTill) return _currentState;

            int LockState(int s, float t)
            {
                _lockedTill = Time.time + t;
                return s;
            }

            if (state != State.Attacking && state != State.Rolling)
            {
                // In the air the animator is frozen on its current frame.
                _anim.speed = grounded ? 1.0f : 0f;

                // A standing enemy shows Walk_Down paused; it crossfades and records the state
                // itself, so Update finds no change.
                if (velocity.magnitude < .1f)
                {
                    _anim.speed = 0;
                    _currentState = EnemyAnimationHolder.Walk_Down;
                    _anim.CrossFade(EnemyAnimationHolder.Walk_Down, 0, 0, 0);
                    return EnemyAnimationHolder.Walk_Down;
                }
            }

            if (state == State.Attacking)
            {
                _anim.speed = .5f;
                // At half speed the clip takes twice its length, while the lock covers only its
                // stored half length: a 1 s clip locks for 0.5 s but plays for 2 s.
                return LockState(Attack(velocity), EnemyAnimationHolder._attackAnimTime);
            }

            if (state == State.Rolling)
            {
                _anim.speed = 1f;
                return LockState(Roll(velocity), EnemyAnimationHolder._rollAnimDuration);
            }

            return Run(velocity, grounded);
        }

        /// <summary>
        /// Maps the horizontal direction to eight sectors around rotatedForward: alignment above
        /// 0.75 is Up, below −0.75 is Down, and between them the sign of the cross product picks
        /// left or right. Moving along +X gives alignment 0.707 and a cross of (0, −0.707, 0), so
        /// Attack_Up_Right.
        /// </summary>
        private int Attack(Vector3 velocity)
        {
            Vector3 moveVector = Vector3.ProjectOnPlane(velocity, Vector3.up).normalized;
            float alignment = Vector3.Dot(moveVector, rotatedForward);
            Vector3 right = Vector3.Cross(moveVector, rotatedForward).normalized;
            float facingSide = Vector3.Dot(right, Vector3.up.normalized);



            // A zero velocity gives alignment 0 and facingSide 0, which falls to Attack_Left.
            if (alignment > 0.75f)
            {
                return EnemyAnimationHolder.Attack_Up;
            }
            else if (alignment <= 0.75f && alignment > 0.25f)
            {
                if (facingSide >= 0)
                {
                    return EnemyAnimationHolder.Attack_Up_Left;
                }
                else
                {
                    return EnemyAnimationHolder.Attack_Up_Right;
                }
            }
            else if (alignment <= 0.25f && alignment > -0.25f)
            {
                if (facingSide >= 0)
                {
                    return EnemyAnimationHolder.Attack_Left;
                }
                else
                {
                    return EnemyAnimationHolder.Attack_Right;
                }
            }
            else if (alignment <= -0.25f && alignment > -0.75f)
            {
                if (facingSide >= 0)
                {
                    return EnemyAnimationHolder.Attack_Down_Left;
                }
                else
                {
                    return EnemyAnimationHolder.Attack_Down_Right;
                }
            }
            else
            {
                return EnemyAnimationHolder.Attack_Down;
            }
        }

        /// <summary>
        /// Uses the same eight sectors as Attack, so moving along +X gives Roll_Up_Right and a zero
        /// velocity gives Roll_Left.
        /// </summary>
        private int Roll(Vector3 velocity)
        {
            Vector3 moveVector = Vector3.ProjectOnPlane(velocity, Vector3.up).normalized;
            float alignment = Vector3.Dot(moveVector, rotatedForward);
            Vector3 right = Vector3.Cross(moveVector, rotatedForward).normalized;
            float facingSide = Vector3.Dot(right, Vector3.up.normalized);

            if (alignment > 0.75f)
            {
                return EnemyAnimationHolder.Roll_Up;
            }
            else if (alignment <= 0.75f && alignment > 0.25f)
            {
                if (facingSide >= 0)
                {
                    return EnemyAnimationHolder.Roll_Up_Left;
                }
                else
                {
                    return EnemyAnimationHolder.Roll_Up_Right;
                }
            }
            else if (alignment <= 0.25f && alignment > -0.25f)
            {
                if (facingSide >= 0)
                {
                    return EnemyAnimationHolder.Roll_Left;
                }
                else
                {
                    return EnemyAnimationHolder.Roll_Right;
                }
            }
            else if (alignment <= -0.25f && alignment > -0.75f)
            {
                if (facingSide >= 0)
                {
                    return EnemyAnimationHolder.Roll_Down_Left;
                }
                else
                {
                    return EnemyAnimationHolder.Roll_Down_Right;
                }
            }
            else
            {
                return EnemyAnimationHolder.Roll_Down;
            }
        }

        /// <summary>
        /// Uses the same sectors with the left-right test inverted in form; +X still gives
        /// Walk_Up_Right and a zero velocity gives Walk_Left.
        /// </summary>
        private int Run(Vector3 velocity, bool grounded)
        {
            Vector3 moveVector = Vector3.ProjectOnPlane(velocity, Vector3.up).normalized;
            float alignment = Vector3.Dot(moveVector, rotatedForward);
            Vector3 right = Vector3.Cross(moveVector, rotatedForward).normalized;
            float facingSide = Vector3.Dot(right, Vector3.up.normalized);

            int _state;
            if (alignment > 0.75f)
            {
                _state = EnemyAnimationHolder.Walk_Up;
            }
            else if (alignment <= 0.75f && alignment > 0.25f)
            {
                _state = (facingSide < 0) ? EnemyAnimationHolder.Walk_Up_Right : EnemyAnimationHolder.Walk_Up_Left;
            }
            else if (alignment <= 0.25f && alignment > -0.25f)
            {
                _state = (facingSide < 0) ? EnemyAnimationHolder.Walk_Right : EnemyAnimationHolder.Walk_Left;
            }
            else if (alignment <= -0.25f && alignment > -0.75f)
            {
                _state = (facingSide < 0) ? EnemyAnimationHolder.Walk_Down_Right : EnemyAnimationHolder.Walk_Down_Left;
            }
            else
            {
                _state = EnemyAnimationHolder.Walk_Down;
            }

            return _state;
        }

        private int GetDirectionIndex(Vector3 direction, float sectorAngle, Vector3 reference)
        {
            float directionAngle = Vector3.Angle(direction, reference);
            // The sign axis is the reference turned to its right, so with rotatedForward a
            // direction along +X has angle 45° and positive sign, giving index 1 and a box yaw of
            // 45°.
            float determinant = (Vector3.Dot(-Vector3.Cross(reference, Vector3.up), direction));
            float sectorAngleFromReference = directionAngle * Mathf.Sign(determinant);

            // A 45° sector gives indices from −4 to 4; at exactly 180° both −4 and 4 match and 4
            // is kept.
            int sectorCount = (int)(180 / sectorAngle);

            int sectorIndex = 0;
            // Only an index within half a sector of the angle matches, the later one on a boundary.
            // For 100°, index 2 differs by 10° and index 3 by 35°, so 2 is returned.
            for (int i = -sectorCount; i <= sectorCount; i++)
            {
                if (Mathf.Abs(sectorAngleFromReference - (i * sectorAngle)) <= sectorAngle * 0.5f)
                {
                    sectorIndex = i;
                }
            }

            return sectorIndex;
        }


        void OnDrawGizmosSelected()
        {
            // Draws an unrotated 2 × 2 × 4 box, not the oriented 4 × 4 × 4 box Attack casts.
            Gizmos.DrawWireCube(attackDetectPosition, new Vector3(2, 2, 4));
        }
    }
}
