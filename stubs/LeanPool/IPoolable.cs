// Stand-in for Lean.Pool.IPoolable (Lean Pool): a component of a pooled clone that wants to hear
// when the clone is spawned from or despawned to its pool (see LeanGameObjectPool).
namespace Lean.Pool
{
    public interface IPoolable
    {
        void OnSpawn();

        void OnDespawn();
    }
}
