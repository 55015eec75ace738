using Solrovik;
using Xunit;
using Xunit.Abstractions;
namespace Game.Tests
{
    public sealed class TmpDebug : GameTest
    {
        private readonly ITestOutputHelper _out;
        public TmpDebug(ITestOutputHelper o) { _out = o; }
        [Fact]
        public void Shoot()
        {
            ReachMainMenu();
            Game.Execute("click Canvas/Menu/Play");
            Game.Execute("frames 20");
            var pc = NetworkGameController.LocalPlayerController;
            var cam = pc.MainCamera; var wcam = pc.WeaponCamera;
            Game.Execute("key Mouse1 down");
            for (int i = 0; i < 15; i++) { Game.Execute("frames 1"); _out.WriteLine($"a{i} state {pc.CurrentWeapon.CurrentState.StateName} fov {cam.fieldOfView} {wcam.fieldOfView} rifle {pc.CanvasContext.AutomatocRifleCrosshair.activeSelf}"); }
            Game.Execute("key Mouse1 up");
            Game.Execute("frames 15");
            _out.WriteLine($"released state {pc.CurrentWeapon.CurrentState.StateName} fov {cam.fieldOfView} {wcam.fieldOfView} rifle {pc.CanvasContext.AutomatocRifleCrosshair.activeSelf}");
            Game.Execute("key Main Weapon Select down");
            for (int i = 0; i < 40; i++) { Game.Execute("frames 1"); }
            _out.WriteLine($"switched {pc.CurrentWeapon.name} arms {pc.fullBodyAnimatorController.ArmsAnimator.CurrentState}");
            Game.Execute("key F down");
            _out.WriteLine($"flash {pc.Flashlight.IsTernOn}");
            foreach (var e in UnityEngine.Engine.Exceptions) _out.WriteLine(e.ToString());
        }
    }
}
