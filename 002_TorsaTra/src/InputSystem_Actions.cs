using System;
using UnityEngine.InputSystem;

/// <summary>
/// The project's input actions, in the form the Input System generates a C# class from an actions
/// asset: a Player map whose Look action reads the pointer's movement.
/// </summary>
public class InputSystem_Actions : IDisposable
{
    private readonly InputActionMap _player = new InputActionMap("Player");

    public InputSystem_Actions()
    {
        _player.AddAction("Look", InputActionType.Value, "<Pointer>/delta");
        Player = new PlayerActions(_player);
    }

    public PlayerActions Player { get; }

    public void Dispose() => _player.Dispose();

    public readonly struct PlayerActions
    {
        private readonly InputActionMap _map;
        public PlayerActions(InputActionMap map) { _map = map; }
        public InputAction Look => _map["Look"];
        public void Enable() => _map.Enable();
        public void Disable() => _map.Disable();
    }
}
