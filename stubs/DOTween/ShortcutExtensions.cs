// Stand-in for DG.Tweening.ShortcutExtensions (DOTween): the Transform shortcuts the code calls.
// Each tween applies its end value at once (see Tween.cs); a punch ends where it started, so it
// changes nothing.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.localScale;
            return new Tweener(relative => target.localScale = relative ? start + endValue : endValue);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            float startY = target.position.y;
            return new Tweener(relative =>
            {
                Vector3 position = target.position;
                position.y = relative ? startY + endValue : endValue;
                target.position = position;
            });
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return new Tweener(relative => { });
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
        {
            return new Tweener(relative => { });
        }
    }
}
