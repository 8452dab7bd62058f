// Stand-in for PrimeTween.Ease (PrimeTween plug-in): the easing curves the game asks for.
namespace PrimeTween
{
    public enum Ease
    {
        InOutSine,
    }
}
