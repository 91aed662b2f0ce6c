// Stand-in for DG.Tweening.Tweener (DOTween): one tween of one value, already complete (see
// Tween.cs). It keeps how to apply its end value, absolute or relative to the start, so that
// SetRelative after creation moves the target to start + end as DOTween would by the end.
using System;

namespace DG.Tweening
{
    public class Tweener : Tween
    {
        private readonly Action<bool> _applyEnd;

        // applyEnd(relative) writes the end value to the target; it is applied at once.
        internal Tweener(Action<bool> applyEnd)
        {
            _applyEnd = applyEnd;
            _applyEnd(false);
        }

        public Tweener SetRelative()
        {
            _applyEnd(true);
            return this;
        }

        // A From tween still ends at its end value, which is already applied.
        public Tweener From(float fromValue, bool setImmediately)
        {
            return this;
        }
    }
}
