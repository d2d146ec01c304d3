/// <summary>
/// GameManager's setter pauses enemies and towers when this is Paused.
/// </summary>
public enum GameState { Running, Paused }
