/*
 * A ghost that flies to a target player and makes them the hot potato. StartSpawnAnimation aims
 * the spawn path at the target and runs SpawnAnimationCoroutine, which moves the model along the
 * path at a speed shaped by speedAlongTrack. ZoomToTarget then steers toward the player while
 * speeding up. On arrival it calls rules.SetHotPotato with true. GetState reports the model's
 * transform, not the root's, because the two separate during the animation.
 */
using System.Collections;
using System.Collections.Generic;
using PathCreation;
using DralaLio.SpecialRules;
using UnityEngine;

namespace DralaLio.Props
{
    public class JinxGhostServer : PickableObject
    {
        public GameObject model;

        /// <summary>
        /// Evaluated at the fraction of path length already covered, from 0 to 1, and multiplied by
        /// animationSpeed to give the distance gained per second.
        /// </summary>
        public AnimationCurve speedAlongTrack;
        
        public float spawnAnimationDuration;

        public float maxMoveSpeed = default;
        public float animationSpeed = default;

        public PathCreator spawnAnimationPath;

        /// <summary>
        /// Every coroutine here reads this, so it must be set first; StartSpawnAnimation does that.
        /// </summary>
        public PlayerItem target;
        Coroutine chaseCoroutine;

        /// <summary>
        /// Spawn sets this to forward; ZoomToTarget steers with its own local direction instead of
        /// this field.
        /// </summary>
        public Vector3 dir;
        /// <summary>
        /// Added to the chase speed every second, starting from animationSpeed.
        /// </summary>
        public float acceleration;
        /// <summary>
        /// Passed each frame, not scaled by deltaTime, as the radians limit of
        /// Vector3.RotateTowards.
        /// </summary>
        public float maxRotSpeed = 180f;
        public float rotationSpeed = 180f;
        /// <summary>
        /// Magnitude change limit passed to Vector3.RotateTowards.
        /// </summary>
        public float maxMagnitudedelta = 12f;
 
        HotPotatoSpecialRules rules;

        public static JinxGhostServer Spawn(JinxGhostServer Prefab, Vector3 position, Quaternion rotation, HotPotatoSpecialRules rules)
        {
            JinxGhostServer JinxGhostServer = Instantiate(Prefab, position, rotation);
            JinxGhostServer.dir = Vector3.forward;
            // Stored so the ghost can hand the hot potato over when it arrives.
            JinxGhostServer.rules = rules;
            JinxGhostServer.SetId(PickabaleIdGenerator.GetId(PickabaleType.JinxGhost));
            return JinxGhostServer;
        }

        

        public void StartSpawnAnimation(PlayerItem newTarget, bool firstChase = false)
        {
            this.target = newTarget;

            // The path faces the target, then is tilted by -90 degrees about X. The coroutine
            // re-aims it the same way every frame, so the arc follows a moving player.
            var lookRot = Quaternion.LookRotation(target.transform.position - this.transform.position) * Quaternion.Euler(-90, 0, 0);

            spawnAnimationPath.transform.rotation = lookRot;

            this.StartCoroutine(SpawnAnimationCoroutine(firstChase));
        }

        public IEnumerator SpawnAnimationCoroutine(bool firstChase)
        {
            if (firstChase)
            {
                // The first chase waits 1.2 seconds before the path animation starts.
                yield return new WaitForSeconds(1.2f);
            }

            var startTime = Time.time;
            var dist = 0f;
            var t = 0f;

            model.transform.position = spawnAnimationPath.path.GetPointAtTime(0, EndOfPathInstruction.Loop);

            while (t <= 1)
            {
                yield return null;

                // t comes from the distance before this frame's step, so the loop ends one frame
                // after the distance passes the path length. EndOfPathInstruction.Stop keeps the
                // model at the path's end.
                t = dist / spawnAnimationPath.path.length;

                dist += speedAlongTrack.Evaluate(t) * animationSpeed * Time.deltaTime;

                var lookRot = Quaternion.LookRotation(target.transform.position - this.transform.position) * Quaternion.Euler(-90, 0, 0);

                spawnAnimationPath.transform.rotation = lookRot;

                model.transform.position = spawnAnimationPath.path.GetPointAtDistance(dist, EndOfPathInstruction.Stop);

                model.transform.rotation = spawnAnimationPath.path.GetRotationAtDistance(dist);
            }


            StartCoroutine(ZoomToTarget());
        }

        public IEnumerator ZoomToTarget()
        {
            var desiredDir = (target.transform.position - model.transform.position).normalized;
            Vector3 dir = desiredDir;

            var speed = animationSpeed;

            // Closeness and the steering are measured from the model; the movement is applied to
            // the root transform, which carries the model.
            while (Vector3.Distance(model.transform.position, target.transform.position) > 0.5f)
            {
                // Speed grows every frame. Example: animationSpeed 10 and acceleration 5 give 15
                // units per second after one second.
                speed += this.acceleration * Time.deltaTime;

                desiredDir = (target.transform.position - model.transform.position).normalized;
                dir = Vector3.RotateTowards(dir, desiredDir, maxRotSpeed, maxMagnitudedelta);

                // The snap threshold uses animationSpeed, not the current speed. Only the model is
                // snapped, not the root.
                if (Vector3.Distance(model.transform.position, target.transform.position) < animationSpeed * Time.deltaTime)
                {
                    model.transform.position = target.transform.position;
                    break;
                }

                this.transform.Translate(dir * speed * Time.deltaTime);
                yield return null;
            }

            // Reached either by the snap or once the model is within 0.5 units of the target.
            rules.SetHotPotato(target, true);
        }
        
        
        public override PickableItemState GetState()
        {
            PickableItemState state = new PickableItemState();

            state.PositionX = model.transform.position.x;
            state.PositionY = model.transform.position.y;
            state.PositionZ = model.transform.position.z;
            state.RotationX = model.transform.rotation.eulerAngles.x;
            state.RotationY = model.transform.rotation.eulerAngles.y;
            state.RotationZ = model.transform.rotation.eulerAngles.z;

            return state;
        }
    }
}
