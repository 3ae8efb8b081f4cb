/*
 * Computes launch velocities for ballistic jumps under constant downward gravity of size
 * gravityMag, with every position first made relative to the takeoff point. Any component the
 * maths cannot solve is left at zero.
 */
using UnityEngine;

public static class PhysicsHelper {
    public static Vector2 ComputeRequiredJumpVelocity(Vector2 takeoffPos, Vector2 landingPos, float peakHeight, float gravityMag, out float landTime) {
        Vector2 velocity = Vector2.zero;
        landTime = 0.0f;

        landingPos -= takeoffPos;
        // peakHeight arrives as an absolute y, so it becomes the height above takeoff.
        peakHeight -= takeoffPos.y;

        if (peakHeight > 0.0f) {
            // Speed that just reaches the peak, from v² = 2gh; for example, h = 2 and g = 10 give
            // about 6.32.
            velocity.y = Mathf.Sqrt(2.0f * peakHeight * gravityMag);
            {
                float t1; float t2;
                // Solves -g/2·t² + vy·t - dy = 0, takes t1 as the landing time, and divides the
                // horizontal distance by it.
                if (MathHelper.SolveQuadratic(-0.5f * gravityMag, velocity.y, -landingPos.y, out t1, out t2)) {
                    landTime = t1;
                    velocity.x = landingPos.x / landTime;
                }
            }
        }

        return velocity;
    }

    public static Vector2 ComputeRequiredJumpVelocity2(Vector2 takeoffPos, Vector2 landingPos, float peakHeight, float gravityMag, float timeStep, out float landTime) {
        Vector2 velocity = Vector2.zero;
        landTime = 0.0f;
        float root1; float root2;

        landingPos -= takeoffPos;
        peakHeight -= takeoffPos.y;
        // Adds a half-time-step term: vy solves -v²/(2g) + (dt/2)·v + h = 0, and only a positive
        // first root is used.
        if (peakHeight > 0.0f && MathHelper.SolveQuadratic(-0.5f / gravityMag, 0.5f * timeStep, peakHeight, out root1, out root2) && root1 > 0.0f) {
            velocity.y = root1;
            if (MathHelper.SolveQuadratic(-0.5f * gravityMag, velocity.y - 0.5f * gravityMag * timeStep, -landingPos.y, out root1, out root2)) {
                landTime = root1;
                velocity.x = landingPos.x / landTime;
            }
        }

        return velocity;
    }

    public static float ComputeRequiredJumpVelocityY(Vector2 takeoffPos, Vector2 landingPos, float velocityX, float gravityMag, out float landTime) {
        float velocityY = 0.0f;
        landTime = 0.0f;

        landingPos -= takeoffPos;
        if (Mathf.Abs(velocityX) != 0.0f) {
            // The land time is positive only when velocityX points toward the landing x; otherwise
            // velocityY stays zero.
            landTime = landingPos.x / velocityX;
            if (landTime > 0.0f) {
                // From dy = vy·t - g·t²/2; for example, dx = 4, vx = 2, dy = 0 and g = 10 give t =
                // 2 and vy = 10.
                velocityY = ((landingPos.y + 0.5f * gravityMag * landTime * landTime) / landTime);
            }
        }

        return velocityY;
    }
}
