using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// Rotates the mini-map with the local player's heading and supplies the pixels-per-world-unit
    /// scale for markers.
    /// </summary>
    public sealed class MiniMapController : Singleton<MiniMapController>
    {
        [SerializeField] private RectTransform _map;   //Surface
        [SerializeField] private int _mapRadius;  //Область видимости миникарты 

        private Transform _player;
        private Vector2 _mapRotation;

        public RectTransform Map => _map;
        /// <summary>
        /// Visible range of the mini-map in world units.
        /// </summary>
        public float MapRadius => _mapRadius;
        /// <summary>
        /// Отношение высоты UI в пикселях к максимальной дистанции в мировых единицах 
        /// </summary>
        public float MapScale { get; private set; }

        private void Start() =>
            Initialize();

        private void Update()
        {
            //Если не найден игрок => не выполняем вращение 
            if (_player == null)
                return;
            
            //Обновляем вращение мини-карты в привязке к вращению игрока
            _mapRotation.Set(-_player.transform.forward.x, _player.transform.forward.z);
            // The map turns so that the player's facing points to the top of the screen. For
            // example, facing +x gives up = (-1, 0), a 90° turn that puts world +x at the top.
            _map.up = _mapRotation;
        }

        private void Initialize()
        {
            //Получение локального игрока 
            _player = NetworkGameController.LocalPlayer.transform;
            
            //Инициализация отношения высоты к области видимости миникарты
            MapScale = (transform as RectTransform).rect.height / (MapRadius * 2);
        }
    }
}
