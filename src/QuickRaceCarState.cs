/// <summary>
/// An empty subclass of State that adds no members of its own.
/// </summary>
[System.Serializable]
public class QuickRaceCarState : State
{
}
