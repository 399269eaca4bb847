using System;
using UnityEngine;

/// <summary>
/// Switches between the menu screens: the current one is exited before the next is entered.
/// </summary>
public static class StateMachine
{
    public static State currentState;

    /// <summary>
    /// Enters the scene's state of the given type, hidden ones included.
    /// </summary>
    public static void LoadSpawnedState(Type type)
    {
        CloseState();
        if (type == null) return;

        foreach (State state in UnityEngine.Object.FindObjectsOfType(type, true))
        {
            Enter(state);
            return;
        }
        Debug.LogError("No " + type + " in the scene");
    }

    /// <summary>
    /// Spawns the named state resource and enters it.
    /// </summary>
    public static void LoadStateResource(Type type, string name)
    {
        CloseState();
        Enter(UnityEngine.Object.Instantiate(Resources.Load(name, type)) as State);
    }

    public static void CloseState()
    {
        if (currentState != null) currentState.OnExit();
        currentState = null;
    }

    private static void Enter(State state)
    {
        currentState = state;
        state.OnEnter();
    }
}
