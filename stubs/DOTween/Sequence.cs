// Stand-in for DG.Tweening.Sequence (DOTween): a group of tweens. Its tweens are already complete
// when appended (see Tween.cs), so Append and Join only chain.
namespace DG.Tweening
{
    public class Sequence : Tween
    {
        public Sequence Append(Tween t)
        {
            return this;
        }

        public Sequence Join(Tween t)
        {
            return this;
        }
    }
}
