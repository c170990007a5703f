using UnityEngine;

/// <summary>
/// The points an item follows through a machine: from an input point through the machine's centre to
/// an output point, with the item riding half its size above them.
/// </summary>
public class ItemPathToFollow
{
    public Vector3[] points;
    public float pathLength;

    public ItemPathToFollow(InputPoint from, OutputPoint to, int pointsInPath, float worldCellSize, float itemsSize)
    {
        Vector3 centre = from.parentMachine.transform.position;
        Vector3 lift = Vector3.up * (itemsSize / 2f);
        points = new Vector3[pointsInPath];
        for (int i = 0; i < pointsInPath; i++)
        {
            // t runs from 0 at the input to 1 at the centre and 2 at the output.
            float t = 2f * i / (pointsInPath - 1);
            points[i] = lift + (t < 1f ? Vector3.Lerp(from.position, centre, t) : Vector3.Lerp(centre, to.position, t - 1f));
        }
        for (int i = 1; i < pointsInPath; i++)
        {
            pathLength += Vector3.Distance(points[i - 1], points[i]);
        }
    }

    /// <summary>
    /// The point at this fraction of the path's length.
    /// </summary>
    public Vector3 GetPoint(float fraction)
    {
        float distance = fraction * pathLength;
        for (int i = 1; i < points.Length; i++)
        {
            float segment = Vector3.Distance(points[i - 1], points[i]);
            if (distance <= segment || i == points.Length - 1)
            {
                return Vector3.Lerp(points[i - 1], points[i], segment > 0f ? distance / segment : 1f);
            }
            distance -= segment;
        }
        return points[0];
    }
}
