// Stand-in for DG.Tweening.DOTween (DOTween): the entry point that makes sequences.
namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }
    }
}
