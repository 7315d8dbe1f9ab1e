/*
 * Declares a game-event enum and three interfaces for objects that are picked up, rendered, or
 * initialized and updated.
 */
using UnityEngine;


public enum GameEvents
{ 
    MissionState,
    LicationType,
    CutsceneStarted,
    GameState
}

public interface IPickable
{
    void PickUp (bool pickedByPlayer);
}

public interface IRenderableObject
{
    bool IsObjectRendered();
    void UpdateRenderableObject();
}

public interface IUpdatableComponent
{
    void InitComponent();
    void UpdateComponent();
}
