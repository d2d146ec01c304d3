using UnityEngine;

/// <summary>
/// Moves the camera between the battle view and the higher towers view.
/// </summary>
public class CameraZoomIn : MonoBehaviour
{
    public Vector3 battlePosition;
    public Vector3 towersPosition;

    public void MoveUp()
    {
        transform.position = towersPosition;
    }

    public void MoveDown()
    {
        transform.position = battlePosition;
    }
}
