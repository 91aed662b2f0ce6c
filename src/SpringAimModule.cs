/*
 * Smooths an aim direction toward the player's input with a damped angular spring, optionally held
 * inside an arc between two bound directions. BeginNewAim resets the spring and must come before
 * UpdateAim; its three-argument form also turns the bounds on. Each UpdateAim call advances one
 * tick and rotates the previous result by a clamped spring amount.
 */
using MoreMountains.Tools;
using UnityEngine;

public class SpringAimModule
{
    Vector2 lastFrameAim;
    float deltaAimAngle;
    float springForce;
    float maxAimRotSpeed;
    float aimSpringK;
    float aimSpringDampingCoef;
    Vector2 previousInputDir;
    float rotationSpeed;

    Vector2 aimMaxDir;
    Vector2 aimMinDir;
    bool bounded;
    Vector2 previousResult;
    int inBound;

    public SpringAimModule(float k, float damp, float maxRotSpeed)
    {
        aimSpringK = k;
        aimSpringDampingCoef = damp;
        maxAimRotSpeed = maxRotSpeed;
        bounded = false;
        aimMaxDir = Vector2.zero;
        aimMinDir = Vector2.zero;
    }

    public void BeginNewAim(Vector2 initialDir)
    {
        lastFrameAim = initialDir.normalized;
        previousResult = initialDir.normalized;
        previousInputDir = initialDir.normalized;
        springForce = 0;
        rotationSpeed = 0;
        bounded = false;
    }

    public void BeginNewAim(Vector2 initialDir, Vector2 newMaxBound, Vector2 newMinBound)
    {
        BeginNewAim(initialDir);
        bounded = true;
        inBound = 0;
        aimMaxDir = newMaxBound;
        aimMinDir = newMinBound;
    }

    public Vector2 UpdateAim(Vector2 newInputDir)
    {
        // A zero input reuses the last input direction, so letting go of the stick keeps the aim
        // target.
        if (newInputDir == Vector2.zero)
        {
            newInputDir = previousInputDir;
        }

        previousInputDir = newInputDir;

        Vector2 adjustedInput = newInputDir;

        if (bounded)
        {
            float minDeltaAng = Vector2.SignedAngle(newInputDir, aimMaxDir);
            float maxDeltaAng = Vector2.SignedAngle(newInputDir, aimMinDir);

            // Inside the arc means aimMaxDir is not clockwise of the input and aimMinDir is not
            // counterclockwise of it.
            bool outsideArc = (minDeltaAng < 0 || maxDeltaAng > 0);

            if (outsideArc)
            {
                // On first leaving the arc, the nearer bound is latched in inBound and held until
                // the input returns inside, so sweeping behind the arc does not flip bounds.
                if (inBound == 0)
                {
                    if (Mathf.Abs(minDeltaAng) < Mathf.Abs(maxDeltaAng))
                    {
                        inBound = 1;
                        adjustedInput = aimMaxDir;
                    }
                    else
                    {
                        inBound = -1;
                        adjustedInput = aimMinDir;
                    }
                }
                else if (inBound == -1)
                {
                    adjustedInput = aimMinDir;
                }
                else
                {
                    adjustedInput = aimMaxDir;
                }
            }
            else
            {
                inBound = 0;
            }
        }

        float dt = TimeData.TickRate;

        float inputDelta = Vector2.SignedAngle(previousResult, adjustedInput);

        deltaAimAngle = Vector2.SignedAngle(lastFrameAim, previousResult);

        // E.g. k = 10, dt = 0.02, a 90 degree gap and zero speed add 10 * 90 * 0.02 = 18; damping
        // subtracts the last tick's rotation times the coefficient.
        springForce += (inputDelta * aimSpringK * dt) - (rotationSpeed * aimSpringDampingCoef);
        lastFrameAim = previousResult;

        // Clamping keeps each tick's rotation within maxAimRotSpeed * dt.
        springForce = Mathf.Clamp(springForce, -maxAimRotSpeed, maxAimRotSpeed);

        rotationSpeed = springForce * dt;

        Vector2 newDir = MMVector2Extensions.MMRotate(previousResult, springForce * dt);

        previousResult = newDir.normalized;

        return newDir;

    }
}
