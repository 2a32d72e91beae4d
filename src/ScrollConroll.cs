/*
 * Turns a pointer press and release into one step of the InfiniteScroll. A drag longer than 20
 * units steps by swipe direction; anything shorter is treated as a tap and steps by which side of
 * the screen center it lands on.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollConroll : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public float CenterFilter = 150;
    public InfiniteScroll Scroll;
    public bool IsSlide = true;
    public bool IsTup = true;
    public bool InversSlide;
    public bool InversTap;
    private const float SlideAspect = 20f;
    private Vector2 downPos;

    public void OnPointerDown(PointerEventData eventData)
    {
        downPos = eventData.position;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        var upPos = eventData.position;
        // With IsSlide off, even long drags fall through to Tap.
        if (Vector2.Distance(downPos, upPos) > SlideAspect && IsSlide)
            Slide(downPos, upPos);
        else
            Tap(upPos);
    }

    private void Slide(Vector2 dPos, Vector2 uPos)
    {
        if (!IsSlide)
            return;
        // A leftward swipe passes true unless InversSlide flips it.
        Scroll.Nextitem((uPos.x < dPos.x) == !InversSlide);
    }

    private void Tap(Vector2 uPos)
    {
        if (!IsTup)
            return;
        var center = Screen.width / 2;
        // Taps within CenterFilter of the middle are ignored; e.g. width 1080 gives center 540,
        // and a tap at 700 is 160 away and passes true.
        if (Mathf.Abs(center - uPos.x) > CenterFilter)
            Scroll.Nextitem((uPos.x > center) == !InversTap);
    }
}
