using UnityEngine;

public static class TransformExtension
{
    // degrees from the transform's position to the point
    public static float CallAngle(this Transform transform, Vector2 point)
    {
        return Mathf.Atan2(point.y - transform.position.y, point.x - transform.position.x) * Mathf.Rad2Deg;
    }
}
