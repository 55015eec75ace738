using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    /// <summary>
    /// Places one mini-map marker for a tracked entity, relative to the local player. Entity must
    /// be set before Start, because Initialize reads the tracker it fetches.
    /// </summary>
    public class MarkerDisplayer : MonoBehaviour
    {
        /// <summary>
        /// Flag markers are drawn five times larger on x and y; z stays 1.
        /// </summary>
        private const float FLAG_MARKERS_SCALE = 5f;
        /// <summary>
        /// Markers stop at 90% of the map radius. For example, a radius of 50 gives a limit of 45
        /// world units.
        /// </summary>
        private const float MAP_RADIUS_REDUCER = 0.9f;

        protected Image _marker;
        protected Transform _player;
        
        private Transform _entity;
        private ObjectTracker _tracker;
        private Flag _flag;

        private Vector2 _localPosition;
        private Vector3 _directions;
        
        private float _distanceToPlayer;
        private float _maxDistanceToPlayer;

        private bool _isDisplaying;

        public Transform Entity
        {
            get => _entity;
            set
            {
                _entity = value;
                // Every entity given here needs an ObjectTracker, since Update and OnDestroy read
                // its type.
                _tracker = _entity.GetComponent<ObjectTracker>();
            }
        }

        /// <summary>
        /// Выводится ли маркер на миникарте? 
        /// </summary>
        public bool IsDisplayingOnMap
        {
            get => _isDisplaying;
            set
            {
                // Skips re-setting the Image when nothing changed.
                if (_isDisplaying == value)
                    return;

                _isDisplaying = value;
                _marker.enabled = value;
            }
        }
        
        private void Start() =>
            Initialize();
        protected virtual void Update()
        {
            // This is a full 3D distance, so height difference counts toward range and marker
            // offset.
            _distanceToPlayer = Vector3.Distance(_player.position, Entity.position);
            
            //Для Флагов фиксированная локальная позиция 
            if(_tracker.ObjectType == TrackableObjects.Flag)
            {
                //На всем карте можно видеть состояние всех флагов
                _marker.transform.rotation = Quaternion.identity;
                
                // Flags skip the range check, so they stay visible at any distance and are clamped
                // to the map edge.
                UpdateMarkerPosition();
                return;
            }
            //Для всех остальных объектов
            IsDisplayingOnMap = IsEntityInMapRange();
            // Markers of players and NPCs are hidden outside the range, and only visible ones are
            // repositioned.
            if (IsDisplayingOnMap)
                UpdateMarkerPosition();
        }
        /// <summary>
        /// The flag's event would otherwise keep calling into this destroyed marker.
        /// </summary>
        private void OnDestroy()
        {
            //Убираем подписку для Флагов
            if (_tracker.ObjectType == TrackableObjects.Flag)
                _flag.TemporaryOwnerChanged -= UpdateMarkerSprite;
        }

        //Виртуальный метод для расширения инициализации
        protected virtual void Initialize()
        {
            _marker = GetComponent<Image>();
            //Получение локального игрока 
            _player = NetworkGameController.LocalPlayerController.transform;

            // MapRadius must already be set, so the mini-map controller has to exist before this
            // runs.
            _maxDistanceToPlayer = MiniMapController.Instance.MapRadius * MAP_RADIUS_REDUCER;
            
            IsDisplayingOnMap = IsEntityInMapRange(); //первичная установка 
            SetMarkerSprite();
        }

        /// <summary>
        /// Установить определённый спрайт в зависимости от типа отслеживаемого объекта, а именно:  
        /// от его принадлежнотси команде 
        /// </summary>
        private void SetMarkerSprite()
        {
            TrackableObjects type = _tracker.ObjectType;
            switch (type)
            {
                //Игрок или ИИ => устанавливаем Цвет в зависимости от его принадлежности команде 
                case TrackableObjects.NPC:
                    // TeamId is used as an index into TeamDatas, so it must be a valid index.
                    _marker.color = TeamsData.CurrentTeamsData.TeamDatas[_tracker.GetComponent<NpcController>().TeamId].TeamColor;
                    break;
                case TrackableObjects.Player:
                    _marker.color = TeamsData.CurrentTeamsData.TeamDatas[_tracker.GetComponent<PlayerController>().TeamId].TeamColor;
                    break;
                case TrackableObjects.Flag:
                    //Устанавливаем спрайты для флагов
                    _flag = _tracker.GetComponent<Flag>();
                    
                    // PointIndex picks the flag's sprite and must be within FlagSprites.
                    _marker.sprite = HUDController.Instance.FlagSprites[_flag.PointIndex];
                    // The flag starts in its starting owner's colour until the temporary owner
                    // changes.
                    _marker.color = TeamsData.CurrentTeamsData.TeamDatas[_flag.StartingOwner].TeamColor;
                    _marker.transform.localScale = new Vector3(FLAG_MARKERS_SCALE, FLAG_MARKERS_SCALE, 1);
                    
                    //Подписка на измениение владельца
                    _flag.TemporaryOwnerChanged += UpdateMarkerSprite;
                    break;
            }
        }
        /// <summary>
        /// Установка спрайта при измениении временного владельца 
        /// </summary>
        private void UpdateMarkerSprite(Flag flag) =>
            _marker.color = TeamsData.CurrentTeamsData.TeamDatas[_flag.TemporaryOwnerId].TeamColor;
        
        /// <summary>
        /// Обновить положение маркера на миникарте, исходя из данных  
        /// </summary>
        private void UpdateMarkerPosition()
        {
            //Получаем характеристики позиции
            _directions = Entity.position - _player.position;
            // Only the ground plane counts: world x and z become map x and y, and height is
            // dropped.
            _localPosition.Set(_directions.x, _directions.z);
            
            //Установка локальной позиции
            SetAnchoredPosition();
        }

        private void SetAnchoredPosition()
        {
            //Вычисление смещения  
            Vector2 projection = _localPosition.x * Vector2.right + _localPosition.y * Vector2.up;
            // Direction comes from x/z and length from the clamped distance times pixels per unit.
            // With MapScale 2 and a limit of 45, the marker sits at most 90 px from the centre.
            // When the entity is directly on the player, normalized gives zero and the marker sits
            // at the centre.
            Vector2 offset = projection.normalized
                             * (Mathf.Clamp(_distanceToPlayer, 0, _maxDistanceToPlayer)
                                * MiniMapController.Instance.MapScale);
            
            _marker.rectTransform.anchoredPosition = offset;
        }
        
        /// <summary>
        /// Проверяем находится ли объект в рамках допустимой видимости миникарты
        /// </summary>
        private bool IsEntityInMapRange() => _distanceToPlayer <= _maxDistanceToPlayer;
    }
}
