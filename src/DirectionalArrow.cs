using UnityEngine;

/// <summary>
/// An arrow on a side of a selected cell that, while it shows, slides again and again along its own
/// axis toward the cell (In) or away from it (Out).
/// </summary>
public class DirectionalArrow : MonoBehaviour
{
    public enum ArrowMovingDirection
    {
        In,
        Out
    }

    [SerializeField] private float speed = 0.5f;
    [SerializeField] private float travel = 0.3f;
    public ArrowMovingDirection direction;
    private float offset;

    public void GetStarted(ArrowMovingDirection _direction)
    {
        direction = _direction;
        offset = 0f;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        offset = (offset + speed * Time.deltaTime) % travel;
        transform.localPosition = transform.localRotation * Vector3.forward * (direction == ArrowMovingDirection.In ? offset : -offset);
    }
}
