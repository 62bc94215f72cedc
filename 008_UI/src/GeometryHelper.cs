/*
 * Angle conversion and 2D geometry helpers that work in degrees. GetCirclePoint and
 * GetTriangleSide convert their degree inputs with ConvertToRadians before calling the trig
 * functions. AngleBetween2Lines converts its radian result back with ConvertToDegrees, and no
 * method keeps state.
 */
using System.Numerics;

namespace UI;

public static class GeometryHelper
{
    public static float ConvertToRadians(float angle)
    {
        return (MathF.PI / 180) * angle;
    }

    public static float ConvertToDegrees(float radians)
    {
        return (180 / MathF.PI) * radians;
    }

    public static Vector2 GetCirclePoint(float startAngleAdjustment, float targetAngle, float radiusX, float radiusY, Vector2 center)
    {
        // The adjustment rotates where angle 0 falls and the two radii trace an ellipse:
        // adjustment -90 with target 0 gives -90°, so cos is 0 and sin is -1, and the point is
        // (center.X, center.Y - radiusY).
        targetAngle += startAngleAdjustment;

        // Rounding to two decimals clears float residues such as cos(90°) not coming out exactly
        // zero.
        float newX = MathF.Round(radiusX * MathF.Cos(ConvertToRadians(targetAngle)) + center.X, 2);
        float newY = MathF.Round(radiusY * MathF.Sin(ConvertToRadians(targetAngle)) + center.Y, 2);

        return new Vector2(newX, newY);
    }

    public static Vector2 GetNewPointForShortenedLine(Vector2 point1, Vector2 point2, float lengthToSubtract, bool shortenFromStart)
    {
        // Subtract  X and Y of start point from end point to get new vector
        float vx = point2.X - point1.X;
        float vy = point2.Y - point1.Y;

        // Calculate length of vector
        float vectorLength = MathF.Sqrt(vx * vx + vy * vy);

        // A zero-length line skips normalising, so vx and vy stay zero and point1 is returned
        // whatever lengthToSubtract is.
        if (vectorLength > 0)
        {
            vx /= vectorLength;
            vy /= vectorLength;
        }

        // From the start the result lies lengthToSubtract along the line from point1; otherwise it
        // lies lengthToSubtract short of point2. For (0,0) to (10,0) with 3 that gives (3,0) or
        // (7,0).
        if (shortenFromStart)
        {
            vx *= lengthToSubtract;
            vy *= lengthToSubtract;
        }
        else
        {
            vx *= (vectorLength - lengthToSubtract);
            vy *= (vectorLength - lengthToSubtract);
        }

        float newX = point1.X + vx;
        float newY = point1.Y + vy;

        return new Vector2(newX, newY);
    }

    /*
     * Sine rule
     */
    public static float GetTriangleSide(float angle1, float angle2, float sideLengthBetweenAngles)
    {
        // Angles are in degrees, and the result is the side opposite angle1, computed as side /
        // sin(third) * sin(angle1); for example 60, 60 and 10 give 10.
        float thirdAngle = 180 - (angle1 + angle2);

        return sideLengthBetweenAngles / MathF.Sin(ConvertToRadians(thirdAngle)) * MathF.Sin(ConvertToRadians(angle1));
    }

    public static float AngleBetween2Lines(Vector2 line1Point1, Vector2 line1Point2, Vector2 line2Point1, Vector2 line2Point2)
    {
        var angle1 = MathF.Atan2(line1Point1.Y - line1Point2.Y, line1Point1.X - line1Point2.X);
        var angle2 = MathF.Atan2(line2Point1.Y - line2Point2.Y, line2Point1.X - line2Point2.X);
        // Each Atan2 gives a line's direction from its second point to its first. Their difference
        // in degrees lies in (-360, 360) and is shifted 180 toward zero, so 90 becomes -90 and -30
        // becomes 150.
        var angle3 = ConvertToDegrees(angle1 - angle2);
        if (angle3 < 0)
        {
            return angle3 + 180;
        }
        return angle3 - 180;
    }
}
