/*
 * Reports the ball's effective radius from its child capsule collider and tweens the ball between
 * scale 1 and scale 2 with DOTween.
 */
using DG.Tweening;
using UnityEngine;

namespace DralaLio.BallComponent
{
    public class BallSize : MonoBehaviour
    {
        private Vector3 growScale = Vector3.one * 2;
        private Vector3 shrinkScale = Vector3.one * 1;

        private float duration = 0.5f;


        private CapsuleCollider _col;
        public float Radius
        {
            get
            {
                if (_col == null)
                {
                    // Inactive included: an item deactivated mid-impact (a player just killed)
                    // still has its radius.
                    _col = GetComponentInChildren<CapsuleCollider>(true);
                }
                // Collider radius times the x scale; e.g. radius 0.5 at scale 2 gives 1.
                return _col.radius * transform.localScale.x;
            }
            set
            {
                if (_col == null)
                {
                    _col = GetComponentInChildren<CapsuleCollider>();
                }
                // Sets the unscaled collider radius, so reading it back multiplies the value by
                // the scale.
                _col.radius = value;
            }
        }

        /// <summary>
        /// Kick reach is 20% beyond the radius.
        /// </summary>
        public float RadiusKick { get { return Radius * 1.2f; } }

        public GameObject ballHolder
        {
            get
            {

                if (_col == null) { _col = GetComponentInChildren<CapsuleCollider>(); }
                return _col.gameObject;
            }
        }

        [ContextMenu("Grow")]
        public void Grow(bool anim = true)
        {
            if (anim)
            {
                // Lifts the ball 1.07 relative to its position while scaling it to 2 and punching
                // the collider's object; without anim, only the scale changes.
                var sequence = DOTween.Sequence()
                    .Append(transform.DOMoveY(1.07f, duration).SetRelative())
                    .Join(transform.DOScale(growScale, duration))
                    .Join(ballHolder.transform.DOPunchScale(growScale, duration, 10));
            }
            else transform.localScale = growScale;
        }

        [ContextMenu("Shrink")]
        public void Shrink()
        {
            // Tweens the scale only, with no matching downward move.
            transform.DOScale(shrinkScale, duration);
        }

    }
}
