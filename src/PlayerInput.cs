/*
 * Defines the per-player input data. LocalPlayerInput holds one controller's movement and four
 * button states, and its explicit cast to PlayerInput copies them and stamps a frame number.
 * PlayerInput also carries a last direction, and its ButtonState pairs a press phase with a held
 * time. The wrapper classes let these structs sit on GameObjects.
 */
using System.Diagnostics;
using Unity.Entities;
using UnityEngine;
using Rewired;
using Unity.Mathematics;
using Debug = UnityEngine.Debug;

[System.Serializable]
public struct LocalPlayerInput : IComponentData
{
    public int controllerId;
    
    public Vector2 movement;
    public PlayerInput.ButtonState attackButtonState;
    public PlayerInput.ButtonState jumpButtonState;
    public PlayerInput.ButtonState specialButtonState;
    public PlayerInput.ButtonState blockButtonState;
    public float lastChanged;

    public static explicit operator PlayerInput(LocalPlayerInput local)
    {
        // Frame counts sixtieths of a second since level load, floored, so 2.5 s gives 150.
        // controllerId is not copied, and lastDirection stays zero.
        return new PlayerInput()
        {
            attackButtonState = local.attackButtonState,
            jumpButtonState = local.jumpButtonState,
            specialButtonState = local.specialButtonState,
            blockButtonState = local.blockButtonState,
            movement = local.movement,
            frame = (int) math.floor(Time.timeSinceLevelLoad * 60f),
            lastChanged = local.lastChanged
        };
    }
}
public class LocalPlayerInputComponent : ComponentDataWrapper<LocalPlayerInput> { }

public class PlayerBlastComponent : ComponentDataWrapper<PlayerBlast> { }
public class PlayerInputComponent : ComponentDataWrapper<PlayerInput> { }
[System.Serializable]
public struct PlayerInput : IComponentData
{
    public Vector2 movement;
    public Vector2 lastDirection;
    public int frame;
    public ButtonState attackButtonState;
    public ButtonState jumpButtonState;
    public ButtonState specialButtonState;
    public ButtonState blockButtonState;
    public float lastChanged;

    [System.Serializable]
    public struct ButtonState
    {
        public enum State
        {
            Null,
            Pressed,
            Held,
            Released
        }

        public State state;
        public float heldTime;
    }

    public ButtonState[] buttonStates()
    {
        // The order is jump, block, attack, special, which is not the declaration order. The
        // entries are copies, so changing them leaves this input unchanged.
        return new[]
        {
            jumpButtonState, blockButtonState, attackButtonState, specialButtonState
        };
    }
}
