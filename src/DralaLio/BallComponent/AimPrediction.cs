/*
 * Aim helper that sphere-casts from the item's position on the ground plane, with a 2D direction
 * (x, y) mapped to world (x, z). SpherePredictDirectShot fans casts around a direction to snap aim
 * onto a usable hole. SpherePredictFromDir follows a shot through up to four bounces, records the
 * path, and sets hitHole and directHitHole. Both use the same sphereRadius and layerMask.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaLio.BallComponent
{
    public class AimPrediction : MonoBehaviour
    {
        public float maxDistance;
        public LayerMask layerMask;
        public int numberOfCast;
        public float angleOfCast;

        public float sphereRadius = 1f;

        public bool hitHole;
        public bool directHitHole;
        public bool showPrediction;

        public PropertyEvent<Vector3[]> Property_AimLine = new PropertyEvent<Vector3[]>();

        /// <summary>
        /// Copies the cast count, fan angle and layer mask from the game's physics data, replacing
        /// the inspector values.
        /// </summary>
        public void Reset()
        {
            var gamePhysicData = SingletonMB<GameType>.Instance.gamePhysicData;
            numberOfCast = gamePhysicData.numberOfCastAimAssist;
            angleOfCast = gamePhysicData.angleOfCastAimAssist;
            layerMask = gamePhysicData.layerMaskAimAssist;
        }

        /// <summary>
        /// Casts numberOfCast+1 spheres across a fan of angleOfCast centred on dir. The result is
        /// the middle of the first and last rays that hit a usable hole, or dir itself if none do.
        /// </summary>
        public Vector2 SpherePredictDirectShot(Vector2 dir, Team team = Team.Spectator)
        {
            Vector3 from = transform.position;

            // Example: with angleOfCast 30 and numberOfCast 3, casts run at -15, -5, 5 and 15
            // degrees from dir.
            Vector2 dirCast = MathUtils.Rotate(dir, -(angleOfCast / 2f));
            Vector3 goodHoleDirCast = new Vector3(dirCast.x, 0, dirCast.y);
            
            RaycastHit hit;

            Vector2 finalDir = dir;
            
            List<Vector2> possibleHits = new List<Vector2>();
            bool goodHole = false;
            for (int i = 0; i < numberOfCast + 1; i++)
            {
                // The first cast is along the fan's starting edge.
                hit = SphereCastInDirectionToNearestObstacle(from, goodHoleDirCast, maxDistance);

                if (hit.collider != null)
                {
                    if (hit.collider.CompareTag("Hole"))
                    {
                        Hole hole = hit.collider.GetComponent<Hole>();

                        if (hole != null && !hole.isBlocked)
                        {
                            bool onlyOnTeamHole = SingletonMB<GameType>.Instance.gameModeData.aimAssistOnlyOnTeamHole;
                            // A hole is accepted when team filtering is off, when the hole is
                            // neutral (Spectator), or when it belongs to the caller's team.
                            if (!onlyOnTeamHole || hole.assignedTeam == Team.Spectator
                                || (onlyOnTeamHole && hole.assignedTeam == team))
                            {
                                possibleHits.Add(dirCast);
                                goodHole = true;
                                finalDir = dirCast;
                            }
                        }
                    }
                }

                // The step is the fan angle divided by numberOfCast, so numberOfCast+1 casts reach
                // both edges.
                dirCast = MathUtils.Rotate(dirCast, angleOfCast / numberOfCast);
                goodHoleDirCast = new Vector3(dirCast.x, 0, dirCast.y).normalized;
            }

            directHitHole = goodHole;
            if (possibleHits.Count > 0)
            {
                if (possibleHits.Count == 1)
                {
                    finalDir = possibleHits[0];
                }
                else
                {
                    // Only the first and last accepted rays matter. Accepted rays at -15 and 5
                    // give -5, and any gap between them is ignored.
                    finalDir = CenterOfTwoVector(possibleHits[0], possibleHits[possibleHits.Count - 1]);
                }

                goodHoleDirCast = new Vector3(finalDir.x, 0, finalDir.y).normalized;
                Debug.DrawRay(transform.position, goodHoleDirCast * maxDistance, Color.yellow);
            }

            return finalDir;
        }
        
        private Vector2 CenterOfTwoVector(Vector2 first, Vector2 second)
        {
            // Rotating the first vector by half the signed angle gives the bisector of the smaller
            // arc between the two vectors.
            float angle = Vector2.SignedAngle(first, second);
            return MathUtils.Rotate(first, angle / 2f);
        }

        /// <summary>
        /// The path always starts at the item's position. It gains one point per bounce, up to five
        /// points, and stops early at open space, at a hole or when the distance runs out.
        /// </summary>
        public void SpherePredictFromDir(Vector3 dir, float charge)
        {
            List<Vector3> points = new List<Vector3>();

            Vector3 from = transform.position;
            Vector3 velocity = new Vector3(dir.x, 0, dir.y);

            points.Add(from);

            // The range scales with charge, so a charge of 0.5 halves how far the prediction
            // reaches.
            var maxDistance = this.maxDistance * charge;

            for (int i = 0; i < 4; i++)
            {
                if (maxDistance <= 0)
                    break;

                from = points[points.Count - 1];
                RaycastHit hit = SphereCastInDirectionToNearestObstacle(from, velocity, maxDistance);

                Vector3 nextDestination;

                if (hit.collider == null)
                {
                    // With nothing hit, the last segment uses up all the remaining distance.
                    nextDestination = from + velocity.normalized * maxDistance;
                    points.Add(nextDestination);
                    break;
                }

                // The point is pushed out along the normal by the sphere radius, so the next cast
                // starts clear of the surface just hit. The length of that segment is then taken
                // off the remaining range.
                nextDestination = hit.point + hit.normal.normalized * sphereRadius;
                maxDistance -= Vector3.Distance(nextDestination, from);

                points.Add(nextDestination);
                velocity = Vector3.Reflect(velocity, hit.normal);

                // Only a hole on the first segment counts as a direct hit. Any other hit clears
                // directHitHole. This method only ever sets hitHole to true and never clears it.
                if (hit.collider.CompareTag("Hole") && i == 0)
                {
                    directHitHole = true;
                    hitHole = true;
                    break;
                }
                else
                {
                    directHitHole = false;
                }

                if (hit.collider.CompareTag("Hole"))
                {
                    hitHole = true;
                    break;
                }
            }

            // Listeners get the path only while showPrediction is on.
            if (showPrediction)
                Property_AimLine.Fire(points.ToArray());
        }

        /// <summary>
        /// When nothing is hit, the returned hit has a null collider, which is what both callers
        /// test.
        /// </summary>
        private RaycastHit SphereCastInDirectionToNearestObstacle(Vector3 from, Vector3 dir, float distance)
        {
            RaycastHit hit;
            Physics.SphereCast(from, sphereRadius, dir.normalized, out hit, distance, layerMask);

            return hit;
        }
    }
}
