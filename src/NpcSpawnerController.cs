/*
 * Runs the bot squad of one player or commander: it spawns bots on their create commands, forwards
 * their orders and tracks nearby enemies. Each frame it checks whether its own flag is within
 * purchase range. Once a second it drops the previous scan and collects enemy hitboxes, the enemy
 * flag and its own flag from a 50-unit sphere. It then gives every bot the nearest enemy and the
 * enemy flag. Spawning needs the own flag nearby, fewer than eight bots and a non-network game,
 * and dead bots and enemies are removed through their Died events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solrovik
{
    [RequireComponent(typeof(ITargetable))]
    public class NpcSpawnerController : MonoBehaviour
    {
        public event Action AreaScanned;
        public event Action NewBotCreated;
        public event Action BotsAmountChanged;

        /// <summary>
        /// Builds a new list on each read, with bots and commanders first and turrets after them.
        /// </summary>
        public List<ITakeDamage> Enemies
            => _enemyContainer.Concat(_turretContainer).ToList();
        public List<BotController> Bots => _botsContainer;
        public float BotBuyTime
        {
            get => 1.0f;
        }
        public int BotsAmount
        {
            get => _botsContainer.Count();
        }
        public int MaxBotsAmount
        {
            get => MAX_BOTS_COUNT;
        }
        public bool CanSpawnMore
        {
            get => BotsAmount < MAX_BOTS_COUNT;
        }
        public bool IsControlledByPlayer
        {
            get => _isControlledByPlayer;
        }
        public bool IsNearFlag
        {
            get => _isNearFlag;
        }

        [SerializeField] private LayerMask _layerMask;
        /// <summary>
        /// Half-width of the square around the own flag in which new bots appear.
        /// </summary>
        [SerializeField] private float _distanceToSpawnNear;

        private List<BotController> _botsContainer = new List<BotController>();
        private List<ITakeDamage> _enemyContainer = new List<ITakeDamage>();
        private List<ITakeDamage> _turretContainer = new List<ITakeDamage>();

        private NpcLocatorController _npcLocator;

        private ITargetable _self;
        private ITargetable _flag;
        private ITargetable _ownFlag;
        private PlayerController _playerSelf;
        private CommanderController _commanderSelf;
        private BotShopController _botShopController;
        private BotCommandType _currentCommand;

        /// <summary>
        /// Countdown to the next scan; it starts at zero, so the first Update scans at once.
        /// </summary>
        private float _currentTime;

        private const int MAX_BOTS_COUNT = 8;

        private const float UPDATE_TIMER = 1f;
        /// <summary>
        /// This is compared with a squared distance, so it means within 30 units of the own flag.
        /// </summary>
        private const float DISTANCE_TO_OWN_FLAG_FOR_PURCHASING = 900f;

        private bool _isControlledByPlayer;
        private bool _isNearFlag;

        private void Awake()
        {
            _botShopController = FindObjectOfType<BotShopController>();
            GetSelfContol();
            SubscribeEvents();

            _npcLocator = new NpcLocatorController();
        }

        private void Start()
        {

        }

        private void Update()
        {
            CheckDistanceToFlag();

            _currentTime -= Time.deltaTime;
            if (_currentTime <= 0.0f)
            {
                ClearLocationInfo();

                ScanLocation();

                SetNpcTargets();

                _currentTime = UPDATE_TIMER;
            }
        }

        private void OnDestroy()
        {
            UnsubscribeEvent();
        }

        private void DestroyAllBots()
        {
            for (int i = _botsContainer.Count - 1; i >= 0; i--)
            {
                if (_botsContainer[i] != null)
                    _botsContainer[i].TakeDamage(new Damage(100000, null));
            }
        }

        /// <summary>
        /// A PlayerController takes precedence over a CommanderController. _self supplies the team
        /// id for every scan, and a spawner with neither component throws.
        /// </summary>
        private void GetSelfContol()
        {
            if (TryGetComponent(out PlayerController playerController))
            {
                _playerSelf = playerController;
                _self = _playerSelf;
                _isControlledByPlayer = true;
                return;
            }

            if (TryGetComponent(out CommanderController commanderController))
            {
                _commanderSelf = commanderController;
                _self = _commanderSelf;
                _isControlledByPlayer = false;
                return;
            }

            throw new Exception($"There is no self control over spawner controller with id: {gameObject.GetInstanceID()}");
        }

        /// <summary>
        /// Awake finds the shop before this runs, because the player branch also listens to every
        /// registered shop item.
        /// </summary>
        private void SubscribeEvents()
        {
            if (_isControlledByPlayer)
            {
                _playerSelf.BotCreateCommand += CreateNewBot;
                _playerSelf.BotCommandSent += SetCurrentBotCommand;
                foreach (var item in _botShopController.RegisteredShopItems)
                {
                    item.BotCreateShopCommand += CreateNewBot;
                }
            }
            else
            {
                _commanderSelf.BotCreateCommand += CreateNewBot;
                _commanderSelf.BotCommandSent += SetCurrentBotCommand;
            }
        }

        /// <summary>
        /// Removes exactly the handlers SubscribeEvents added, branch for branch.
        /// </summary>
        private void UnsubscribeEvent()
        {
            if (_isControlledByPlayer)
            {
                _playerSelf.BotCreateCommand -= CreateNewBot;
                _playerSelf.BotCommandSent -= SetCurrentBotCommand;
                foreach (var item in _botShopController.RegisteredShopItems)
                {
                    item.BotCreateShopCommand -= CreateNewBot;
                }
            }
            else
            {
                _commanderSelf.BotCreateCommand -= CreateNewBot;
                _commanderSelf.BotCommandSent -= SetCurrentBotCommand;
            }
        }

        /// <summary>
        /// Bot types are offset by one from prefab indices: type value 3 uses prefab 2 and material
        /// 2. Requests made while away from the own flag are dropped.
        /// </summary>
        private void CreateNewBot(BotTypes botType)
        {
            if (botType == BotTypes.None || !_isNearFlag) return;

            CreateNewNpc(TeamsData.CurrentTeamsData.BotPrefabs[(int)botType - 1].gameObject, (int)botType - 1);
        }

        private void CreateNewNpc(GameObject botPrefab, int botIndex)
        {
            // With 8 bots already present the request is ignored before any money is taken.
            if (_botsContainer.Count >= MAX_BOTS_COUNT) return;

            // Bots are only spawned locally when not playing over the network. The player pays
            // only for a bot that comes.
            if (!NetworkMainController.IsPlayingNet)
            {
                if (_isControlledByPlayer)
                {
                    PlayerState.Instance.ChangeMoneyAmount(-TeamsData.CurrentTeamsData.BotPrefabs[botIndex].Data.Price);
                }

                // Spawns at a random point around the own flag, parented to this object's root and
                // facing the way this spawner does.
                var newBot = Instantiate(botPrefab, GetOffsetPosition(_ownFlag.Transform.position), transform.rotation, transform.root).GetComponent<BotController>();
                newBot.SkinnedMeshRenderer.material = TeamsData.CurrentTeamsData.TeamDatas[_self.TeamId].BotMaterials[botIndex];
                // The bot gets the count before it is added as its slot, together with the shared
                // container. It takes the current command, so it starts with the squad's order.
                newBot.SetNpcSpawnerController(this, _botsContainer.Count, _botsContainer);
                newBot.SetCommand(_currentCommand);
                // Subscribing here lets OnBotDied remove the bot from the container when it dies.
                newBot.Died += OnBotDied;
                _botsContainer.Add(newBot);
                NewBotCreated?.Invoke();
                BotsAmountChanged?.Invoke();
            }
        }

        /// <summary>
        /// Unsubscribes, drops the bot and notifies listeners of the new count; the cast matches
        /// the BotController type that was added.
        /// </summary>
        private void OnBotDied(ITakeDamage bot)
        {
            bot.Died -= OnBotDied;
            _botsContainer.Remove(bot as BotController);
            BotsAmountChanged?.Invoke();
        }

        /// <summary>
        /// The command is stored for bots spawned later and pushed to every current bot at once.
        /// </summary>
        private void SetCurrentBotCommand(BotCommandType command)
        {
            _currentCommand = command;
            SendBotCommand();
        }

        private void SendBotCommand()
        {
            foreach (BotController item in _botsContainer)
            {
                item.SetCommand(_currentCommand);
            }
        }

        /// <summary>
        /// With _distanceToSpawnNear 3 and a flag at (10, 0, 5), x lands in 7 to 13 and z in 2 to
        /// 8; height is kept.
        /// </summary>
        private Vector3 GetOffsetPosition(Vector3 position)
        {
            return new Vector3(position.x + RandomFloat(-_distanceToSpawnNear, _distanceToSpawnNear), position.y, position.z + RandomFloat(-_distanceToSpawnNear, _distanceToSpawnNear));
        }

        private float RandomFloat(float min, float max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        private void ScanLocation()
        {
            // A collider reaches at most one of the three branches below, because each branch ends
            // with continue on every path. Enemy targetables are checked first, then damage
            // receivers whose target is an enemy, then the own team's flag.
            List<Collider> colliders = _npcLocator.ScanLocation(transform.position, _layerMask).ToList();

            foreach (var collider in colliders)
            {
                if (collider.TryGetComponent(out ITargetable targetable) && targetable.TeamId != _self.TeamId)
                {
                    switch (targetable.TargetType)
                    {
                        case TargetType.Bot:
                            // Missing or dead damage receivers are skipped, so a dying unit is not
                            // added as an enemy.
                            if (targetable.Damagable == null || !targetable.Damagable.IsAlive) continue;
                            AddBotEnemy(targetable);
                            continue;
                        case TargetType.Commander:
                            if (targetable.Damagable == null || !targetable.Damagable.IsAlive) continue;
                            AddCommanderEnemy(targetable);
                            continue;
                        case TargetType.Turret:
                            if (targetable.Damagable == null || !targetable.Damagable.IsAlive) continue;
                            AddTurretEnemy(targetable);
                            continue;
                        case TargetType.Flag:
                            // An enemy main base is never chosen as the bots' flag target; seeing
                            // one clears _flag, and the last flag met in the loop wins.
                            _flag = (targetable as Flag).IsMainBase ? null : targetable;
                            continue;
                        default:
                            continue;
                    }
                }

                // Reached by colliders, such as hitboxes, that are not enemy targetables
                // themselves; their owning target decides team and type.
                if (collider.TryGetComponent(out ITakeDamage iTakeDamage))
                {
                    if (iTakeDamage.Target == null || iTakeDamage.Target.TeamId == _self.TeamId || !iTakeDamage.IsAlive || iTakeDamage.IsDestroyed) continue;
                    switch (iTakeDamage.Target.TargetType)
                    {
                        case TargetType.Bot:
                            AddBotEnemy(iTakeDamage.Target);
                            continue;
                        case TargetType.Commander:
                            AddCommanderEnemy(iTakeDamage.Target);
                            continue;
                        case TargetType.Turret:
                            AddTurretEnemy(iTakeDamage.Target);
                            continue;
                        case TargetType.Flag:
                            _flag = (iTakeDamage.Target as Flag).IsMainBase ? null : iTakeDamage.Target;
                            continue;
                        default:
                            continue;
                    }
                }

                // Only colliders that matched neither branch above get here, so the own flag is
                // found only if its collider has no ITakeDamage component.
                if (collider.TryGetComponent(out ITargetable t) && t.TeamId == _self.TeamId && t.TargetType == TargetType.Flag)
                {
                    _ownFlag = t;
                }
            }

            // Listeners see the lists already rebuilt for this scan.
            AreaScanned?.Invoke();
        }

        private void AddBotEnemy(ITargetable bot)
        {
            // The enemy is stored as the Body hitbox found under the bot's root, inactive ones
            // included, and First throws if there is none. Several colliders of one bot lead to
            // the same hitbox, which Contains keeps from being added twice.
            HitBoxController findedHitbox = bot.Transform.root.GetComponentsInChildren<HitBoxController>(true).Where(x => x.HitDamagePart == HitBoxController.DamagePart.Body).First();

            if (!_enemyContainer.Contains(findedHitbox))
            {
                _enemyContainer.Add(findedHitbox);
                findedHitbox.Died += OnEnemyDie;
            }
        }

        private void AddCommanderEnemy(ITargetable commander)
        {
            HitBoxController findedHitbox = commander.Transform.root.GetComponentsInChildren<HitBoxController>(true).Where(x => x.HitDamagePart == HitBoxController.DamagePart.Body).First();

            if (!_enemyContainer.Contains(findedHitbox))
            {
                _enemyContainer.Add(findedHitbox);
                findedHitbox.Died += OnEnemyDie;
            }
        }

        private void AddTurretEnemy(ITargetable turret)
        {
            // Unlike bots and commanders, the search starts at the turret's own transform rather
            // than at its root.
            HitBoxController findedHitbox = turret.Transform.GetComponentsInChildren<HitBoxController>(true).Where(x => x.HitDamagePart == HitBoxController.DamagePart.Body).First();

            if (!_turretContainer.Contains(findedHitbox))
            {
                _turretContainer.Add(findedHitbox);
                findedHitbox.Died += OnEnemyDie;
            }
        }

        /// <summary>
        /// Removes the dead enemy from the list for its type, so Enemies stops returning it before
        /// the next scan.
        /// </summary>
        private void OnEnemyDie(ITakeDamage deadEnemy)
        {
            deadEnemy.Died -= OnEnemyDie;

            switch (deadEnemy.Target.TargetType)
            {
                case TargetType.Bot:
                    if (_enemyContainer.Contains(deadEnemy))
                        _enemyContainer.Remove(deadEnemy);
                    break;
                case TargetType.Commander:
                    if (_enemyContainer.Contains(deadEnemy))
                        _enemyContainer.Remove(deadEnemy);
                    break;
                case TargetType.Turret:
                    if (_turretContainer.Contains(deadEnemy))
                        _turretContainer.Remove(deadEnemy);
                    break;
            }
        }

        private void UnsubscribeEnemies()
        {
            foreach (var iTakeDamage in _enemyContainer)
            {
                iTakeDamage.Died -= OnEnemyDie;
            }
        }

        private void UnsubscribeTurrets()
        {
            foreach (var iTakeDamage in _turretContainer)
            {
                iTakeDamage.Died -= OnEnemyDie;
            }
        }

        /// <summary>
        /// Handlers are removed before clearing, so each rescan does not stack a second OnEnemyDie
        /// subscription on the same hitbox.
        /// </summary>
        private void ClearLocationInfo()
        {
            UnsubscribeEnemies();
            UnsubscribeTurrets();
            _enemyContainer.Clear();
            _turretContainer.Clear();
            _flag = null;
            _ownFlag = null;
        }

        /// <summary>
        /// The nearest enemy is measured from this spawner, not from each bot, so every bot gets
        /// the same target. With no enemies, each bot's target is cleared. When _flag is null, the
        /// flag passed is null too.
        /// </summary>
        private void SetNpcTargets()
        {
            foreach (var item in _botsContainer)
            {
                if (Enemies.Count > 0)
                {
                    ITakeDamage chosenEnemy = Enemies.OrderBy(x => (x.DamagableTransform.position - transform.position).sqrMagnitude).First();
                    item.SetAttackTarget(chosenEnemy, true);
                }
                else
                {
                    item.SetAttackTarget(null, true);
                }

                item.SetCurrentFlag(_flag?.Transform);
            }
        }

        private void CheckDistanceToFlag()
        {
            // -1 stands for no own flag, and a squared distance of 900 or less, which is 30 units,
            // sets _isNearFlag. This runs before the timed scan, so it uses the flag found by the
            // previous scan.
            float range = _ownFlag != null ? (_ownFlag.Transform.position - transform.position).sqrMagnitude : -1.0f;

            if (range <= DISTANCE_TO_OWN_FLAG_FOR_PURCHASING && range != -1.0f)
                _isNearFlag = true;
            else
                _isNearFlag = false;
        }

        private T GetRandomFromList<T>(List<T> list)
        {
            return list.GetRandomElement();
        }
    }
}
