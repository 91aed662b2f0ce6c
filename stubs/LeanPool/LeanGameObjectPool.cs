// Stand-in for Lean.Pool.LeanGameObjectPool (Lean Pool), in the modified form this game's BallPool
// derives from: Spawn is virtual, despawnedClones and spawnedClonesList are visible to subclasses,
// and TickUpdate(delta) does the per-frame work of the pool.
// A real pool of clones of Prefab:
// - TrySpawn/Spawn reuse the last despawned clone (destroyed ones are skipped and forgotten) or
//   Instantiate Prefab; the clone is placed (world position/rotation, or local ones under parent
//   when worldPositionStays is false), activated (so its OnEnable runs first), then OnSpawn is
//   called on every IPoolable component of the clone and its children.
// - Despawn(clone) calls OnDespawn on those components, deactivates the clone and parents it under
//   the pool. A clone that is not currently spawned from this pool is left alone.
// - Despawn(clone, t) with t > 0 despawns it once t seconds have passed: the countdown runs in
//   TickUpdate(delta), which BallPool calls on every server tick (LevelManagerServer.OnTick, itself
//   driven by the frame loop); this pool has no Update of its own, so nothing counts twice.
// - DespawnAll despawns every spawned clone and drops pending delayed despawns.
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Pool
{
    public class LeanGameObjectPool : MonoBehaviour
    {
        private class Delay
        {
            public GameObject Clone;
            public float Life;
        }

        public GameObject Prefab;

        protected List<GameObject> despawnedClones = new List<GameObject>();

        protected List<GameObject> spawnedClonesList = new List<GameObject>();

        private readonly List<Delay> delays = new List<Delay>();

        public virtual GameObject Spawn(Vector3 position, Quaternion rotation, Transform parent = null, bool worldPositionStays = true)
        {
            GameObject clone = null;
            TrySpawn(position, rotation, parent, worldPositionStays, ref clone);
            return clone;
        }

        public bool TrySpawn(Vector3 position, Quaternion rotation, Transform parent, bool worldPositionStays, ref GameObject clone)
        {
            if (Prefab == null)
            {
                return false;
            }

            clone = null;
            while (clone == null && despawnedClones.Count > 0)
            {
                int last = despawnedClones.Count - 1;
                clone = despawnedClones[last];
                despawnedClones.RemoveAt(last);
            }

            if (clone == null)
            {
                clone = Instantiate(Prefab, position, rotation);
            }

            Transform cloneTransform = clone.transform;
            cloneTransform.parent = parent;
            if (parent != null && !worldPositionStays)
            {
                cloneTransform.localPosition = position;
                cloneTransform.localRotation = rotation;
            }
            else
            {
                cloneTransform.position = position;
                cloneTransform.rotation = rotation;
            }

            spawnedClonesList.Add(clone);
            clone.SetActive(true);

            foreach (IPoolable poolable in clone.GetComponentsInChildren<IPoolable>())
            {
                poolable.OnSpawn();
            }
            return true;
        }

        public void Despawn(GameObject clone, float t = 0)
        {
            if (t > 0)
            {
                delays.Add(new Delay { Clone = clone, Life = t });
                return;
            }

            if (!spawnedClonesList.Remove(clone))
            {
                return;
            }
            delays.RemoveAll(d => d.Clone == clone);
            if (clone == null)
            {
                // Destroyed while spawned: only forgotten.
                return;
            }

            foreach (IPoolable poolable in clone.GetComponentsInChildren<IPoolable>())
            {
                poolable.OnDespawn();
            }
            clone.SetActive(false);
            clone.transform.parent = transform;
            despawnedClones.Add(clone);
        }

        public void DespawnAll()
        {
            delays.Clear();
            GameObject[] spawned = spawnedClonesList.ToArray();
            for (int i = spawned.Length - 1; i >= 0; i--)
            {
                Despawn(spawned[i]);
            }
        }

        public void TickUpdate(float delta)
        {
            Delay[] pending = delays.ToArray();
            foreach (Delay delay in pending)
            {
                delay.Life -= delta;
            }
            foreach (Delay delay in pending)
            {
                if (delay.Life <= 0 && delays.Remove(delay))
                {
                    Despawn(delay.Clone);
                }
            }
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }
    }
}
