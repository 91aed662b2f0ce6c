/*
 * Plays short DOTween position punches on the camera transform. Start subscribes ImpactPunch and
 * AddPunch to ImpactManager properties, so game impacts arrive as events. Every punch first snaps
 * the local position back to zero, turns a world direction into local space and starts a tween.
 * ImpactPunch takes its strength from the stats asset and skips punches that come too soon after
 * the last one. Zoom punches aim at a target transform, either at once, after a delay, or every
 * two seconds.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace DralaLio.CameraComponents
{
    /// <summary>
    /// Pairs a world-space direction with an index into CameraShakeStats.impactShakesMult, which
    /// picks the strength multiplier.
    /// </summary>
    public struct ImpactPunchParams
    {
        public Vector3 Direction;
        public int speedIdx;

        public ImpactPunchParams(Vector3 direction, int speedIdx)
        {
            this.Direction = direction;
            this.speedIdx = speedIdx;
        }
    }

    /// <summary>
    /// Describes a direct punch: a world direction, a punch distance and a tween duration in
    /// seconds.
    /// </summary>
    public struct AddPunchParams
    {
        public Vector3 Direction;
        public float Strength;
        public float Duration;

        public AddPunchParams(Vector3 direction, float strength, float duration)
        {
            this.Direction = direction;
            this.Strength = strength;
            this.Duration = duration;
        }
    }

    /// <summary>
    /// ImpactPunch multiplies impactShakeRegular by impactShakesMult[speedIdx], so impactShakesMult
    /// needs an entry for every speed index that is sent.
    /// </summary>
    [CreateAssetMenu(fileName = "CameraShakeStats", menuName = "DralaLio/Stats/CameraShakesStats")]
    public class CameraShakeStats : ScriptableObject
    {
        public float shakeIntensityKickStart;
        public float shakeIntensityKickEnd;
        public float[] speedStateMultiplier;
        public float[] impactShakesMult;
        public float impactShakeRegular;
    }


    public class CameraPunch : MonoBehaviour
    {
        public CameraShakeStats shakeStats;
        

        //Singleton
        public static CameraPunch _instance;
        
        /// <summary>
        /// Minimum number of seconds between two impact punches. Start sets it back to 0.2,
        /// replacing any serialized value.
        /// </summary>
        [SerializeField] private float timeBetweenImpactShake = 0.2f;
        /// <summary>
        /// Time.time of the last impact punch that actually started; skipped punches leave it
        /// unchanged.
        /// </summary>
        [SerializeField] private float lastImpactShake = 0;
        

        /// <summary>
        /// zoomForce, zoomDuration and zoomVibration set the distance, duration and vibrato of
        /// AddPunchZoom.
        /// </summary>
        public float zoomForce;
        public float zoomDuration;
        public int zoomVibration; 

        /// <summary>
        /// Zoom target that ConstanteZoom uses on each cycle.
        /// </summary>
        public Transform objectToMoveTo;


        private void Awake()
        {

            // Only the first instance is stored; later instances keep running but GetInstance does
            // not return them.
            if (_instance == null)
            {
                _instance = this;
            }
        }

        public static CameraPunch GetInstance()
        {
            return _instance;
        }

        private void Start()
        {
            // Without an ImpactManager no event-driven punches arrive, but the public methods can
            // still be called directly.
            if (SingletonMB<ImpactManager>.Instance == null) return;

            SingletonMB<ImpactManager>.Instance.Property_ImpactPunch.AddEvent(ImpactPunch, this, false);
            SingletonMB<ImpactManager>.Instance.Property_AddPunch.AddEvent(AddPunch, this, false);
            timeBetweenImpactShake = 0.2f;
        }

        private void OnDisable()
        {
        }

        /// <summary>
        /// strength is used both as the punch distance and as the duration. Example:
        /// impactShakeRegular 0.5 and a multiplier of 2 give a punch of 1 unit over 1 second. A
        /// zero multiplier turns impact punches off for that speed index.
        /// </summary>
        public void ImpactPunch(ImpactPunchParams impactPunchParams)
        {
            // Snaps to the rest position so the new punch starts from zero offset rather than from
            // wherever an earlier punch left the camera.
            transform.localPosition = Vector3.zero;

            var strength = shakeStats.impactShakeRegular * shakeStats.impactShakesMult[impactPunchParams.speedIdx];

            if (strength == 0 || Time.time < lastImpactShake + timeBetweenImpactShake) return;

            // DOPunchPosition moves localPosition, so the world direction is converted to local
            // space. Normalizing keeps only the direction, so strength alone sets the distance.
            var dir = transform.InverseTransformDirection(impactPunchParams.Direction);

            transform.DOPunchPosition(dir.normalized * strength, strength, 13, 0.61f, false);

            lastImpactShake = Time.time;
        }

        /// <summary>
        /// Unlike ImpactPunch, this has no rate limit and no zero-strength check; the caller sets
        /// distance and duration directly.
        /// </summary>
        public void AddPunch(AddPunchParams addPunchParams)
        {
            transform.localPosition = Vector3.zero;

            var dir = transform.InverseTransformDirection(addPunchParams.Direction);

            transform.DOPunchPosition(dir.normalized * addPunchParams.Strength, addPunchParams.Duration, 13, 0.61f, false);
        }

        /// <summary>
        /// Loops forever and zooms toward objectToMoveTo every two seconds until the coroutine is
        /// stopped or the object is disabled.
        /// </summary>
        public IEnumerator ConstanteZoom()
        {
            while (true)
            {
                yield return new WaitForSeconds(2);
                AddPunchZoom(objectToMoveTo);
            }
        }

        public void AddZoomAfterDelay(Transform objectToZoomOn, float delay)
        {
            // The coroutine runs on this component, so disabling the object cancels a zoom that is
            // still waiting.
            StartCoroutine(ZoomAfterDelay(objectToZoomOn, delay));
        }

        public IEnumerator ZoomAfterDelay(Transform objectToZoomOn, float delay)
        {
            yield return new WaitForSeconds(delay);

            AddPunchZoom(objectToZoomOn);
        }

        public void AddPunchZoom(Transform objectToZoomOn)
        {
            transform.localPosition = Vector3.zero;

            var dir = transform.forward;

            // With no target the punch goes along the camera's forward axis. A target at the
            // camera's own position gives a zero vector, which normalizes to zero, so no movement
            // happens.
            if(objectToZoomOn != null)
            {
                dir = objectToZoomOn.transform.position - transform.position;
            }           
            
            
            dir = transform.InverseTransformDirection(dir);
            Debug.LogError("DRAW RAY " + dir);

            transform.DOPunchPosition(dir.normalized * zoomForce, zoomDuration, zoomVibration, 0.61f, false);
        }
    }
}
