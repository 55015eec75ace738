/*
 * Colours the crosshair from the local player's aim target and flashes a hit marker when damage
 * lands. Start caches the local player controller and subscribes PaintCrosshair to its
 * AimTargetChanged event, and OnDestroy removes that handler. The local player controller must
 * therefore exist by Start. EnemyHit is static and reaches the component through the singleton
 * Instance.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public class Crosshair : Singleton<Crosshair>
    {
        public delegate void OnEnemyHit(ITakeDamage target);

        [Header("UI")]
        public Image[] crosshairParts = new Image[0];

        public Image hitCrosshair;
        /// <summary>
        /// The default delegate forwards to the static EnemyHit, so invoking onEnemyHit with the
        /// damaged target triggers the flash.
        /// </summary>
        public OnEnemyHit onEnemyHit = new OnEnemyHit((ITakeDamage target) => EnemyHit(target));

        private PlayerController _localPlayer;

        private void Start()
        {
            _localPlayer = NetworkGameController.LocalPlayerController;
            SubscribeEvents();
        }

        private void OnDestroy()
        {
            UnsubscribeEvents();
        }

        public static void EnemyHit(ITakeDamage target)
        {
            // A target that is non-null with health above zero flashes white; a null target or one
            // at zero or less flashes red.
            Crosshair.Instance.hitCrosshair.color = (target != null && target.CurrentHealth > 0) ? Color.white : Color.red;
            // Plays the default clip of the Animation on the hit marker object, so that object
            // needs an Animation component.
            Crosshair.Instance.hitCrosshair.GetComponent<Animation>().Play();
        }

        private void SubscribeEvents()
        {
            _localPlayer.AimTargetChanged += PaintCrosshair;
        }

        private void UnsubscribeEvents()
        {
            _localPlayer.AimTargetChanged -= PaintCrosshair;
        }

        /// <summary>
        /// Null, or a damageable with no target, paints white, a target on the local player's team
        /// paints green, and enemies paint red. An enemy Flag paints green. Any other TargetType
        /// leaves the colour as it was.
        /// </summary>
        private void PaintCrosshair(ITakeDamage damagable)
        {
            if (damagable == null || damagable.Target == null)
            {
                PaintCrosshair(Color.white);
                return;
            }

            // The team check comes before the type switch, so any allied target paints green
            // whatever its TargetType.
            if (damagable.Target.TeamId == _localPlayer.TeamId)
            {
                PaintCrosshair(Color.green);
                return;
            }

            switch (damagable.Target.TargetType)
            {
                case TargetType.Bot:
                    PaintCrosshair(Color.red);
                    break;
                case TargetType.Commander:
                    PaintCrosshair(Color.red);
                    break;
                case TargetType.Turret:
                    PaintCrosshair(Color.red);
                    break;
                case TargetType.Flag:
                    PaintCrosshair(Color.green);
                    break;
            }
        }

        private void PaintCrosshair(Color color)
        {
            // Every Image in crosshairParts gets the same colour; an empty array paints nothing.
            foreach (var part in crosshairParts)
            {
                part.color = color;
            }
        }
    }
}
