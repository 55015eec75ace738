namespace Solrovik
{
    /// <summary>
    /// States of a weapon's state machine.
    /// </summary>
    public enum WeaponStates
    {
        None,
        Idle,
        Hidden,
        Aiming,
        AimShooting,
        Reloading,
        Shooting
    }
}
