/*
 * Spins the visual model so it looks like it rolls over the ground, turning it each physics step
 * by the distance moved divided by the radius. On a player it pauses while Property_Freeze is
 * true.
 */
using DG.Tweening;
using UnityEngine;

namespace DralaLio.BallComponent
{
    public class BallRollingEffect : MonoBehaviour
    {
        public GameObject model;
        public float rollingSpeed;
        private Vector3 lastPosition;

        public bool notRealBall;
        private ComponentManager _componentManager;

        private bool active = true;

        private void Start()
        {
            lastPosition = transform.position;
        }

        private void OnEnable()
        {
            var player = ComponentManager as PlayerItem;
            if (player != null)
                player.Property_Freeze.AddEventAndFire(OnFreezeChanged, this, true);
        }
        private void OnDisable()
        {
            var player = ComponentManager as PlayerItem;
            if (player != null)
                player.Property_Freeze.RemoveEvent(OnFreezeChanged);
        }

        private void OnFreezeChanged(bool freeze)
        {
            active = !freeze;
        }

        public void FixedUpdate()
        {
            // While paused, lastPosition isn't updated, so the distance covered in the meantime is
            // applied in one step on resume.
            if (!active) return;
            if (notRealBall || ComponentManager.IsRolling())
            {
                rotateBall();
                lastPosition = transform.position;
            }
        }

        private void rotateBall()
        {
            if (!notRealBall && ComponentManager.BallSize.Radius == 0) { return; }//return if don't need to move ball

            Vector3 movement = lastPosition - transform.position;

            float distance = movement.magnitude;
            if (distance == 0) { return; }

            // The axis is horizontal and perpendicular to the motion; purely vertical motion gives
            // a zero axis and no rotation.
            var axis = Vector3.Cross(Vector3.down, movement);
            if (axis == Vector3.zero) { return; }

            // The angle in degrees is distance / radius × 180/π; notRealBall uses radius 0.5, so
            // moving 1 unit turns 2 rad, about 114.6°.
            var rotation = Quaternion.AngleAxis(distance / (notRealBall ? 0.5f : ComponentManager.BallSize.Radius) * 180 / Mathf.PI, axis);

            // Pre-multiplying applies the new turn in world space on top of the current
            // orientation.
            model.transform.rotation = rotation * model.transform.rotation;
            lastPosition = transform.position;

        }

        public ComponentManager ComponentManager
        {
            get
            {
                if (_componentManager == null)
                {
                    _componentManager = GetComponent<ComponentManager>();
                }
                return _componentManager;
            }
            set
            {
                _componentManager = value;
            }
        }
    }
}
