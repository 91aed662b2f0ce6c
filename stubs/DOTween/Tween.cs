// Stand-in for DG.Tweening.Tween (DOTween): the base of tweens and sequences. In this stand-in a
// tween is finished as soon as it is made: its end value is applied at once (a punch returns to
// where it started, so it leaves nothing), so what the server reads back afterwards (a ball's
// scale and height) is the tween's end state. No callbacks are kept because the code sets none.
namespace DG.Tweening
{
    public abstract class Tween
    {
    }
}
