/*
 * Animates a panel so it grows to fill its Parent and shrinks back to nothing, pinned to the
 * parent's left and bottom edges. Open and Close are coroutines that ease a cached size toward the
 * target once per frame. InvokeOpen and InvokeClose start them and coordinate through three flags:
 * an open cancels a running close, and a close asked for during an open waits until the open has
 * finished. Init must run before either coroutine touches myTransform, and Start runs Init and
 * then closes the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelStretchAnimation : MonoBehaviour
{
    /// <summary>
    /// Snap distance in UI units: once the remaining gap on both axes is under 2, the animation
    /// jumps to its exact end size and stops.
    /// </summary>
    private const float SizeToEnd = 2f;

    public RectTransform Parent;
    public float AnimateSpeed = 10;

    private RectTransform myTransform;
    private Vector2 mySize;

    private Coroutine openCoroutine;
    private Coroutine closeCoroutine;

    private bool isOpening;
    private bool isClosing;
    /// <summary>
    /// Set when InvokeClose arrives while Open is still running; Open clears it and closes once it
    /// has reached full size.
    /// </summary>
    private bool needClose;

    public void InvokeClose()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (isOpening)
        {
            needClose = true;
            return;
        }

        if (isClosing)
        {
            return;
        }

        // Closing always starts from the parent's full size, whatever size the panel currently
        // has.
        mySize = new Vector2(Parent.rect.width, Parent.rect.height);

        isClosing = true;
        closeCoroutine = StartCoroutine(Close());
    }

    public void InvokeOpen()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (isOpening)
        {
            return;
        }

        if(isClosing)
        {
            // Stopping the close leaves mySize at its partial value, so Open grows the panel from
            // wherever the close left it.
            StopCoroutine(closeCoroutine);
            isClosing = false;
        }

        openCoroutine = StartCoroutine(Open());
    }


    IEnumerator Open()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();

            // Compares the gap to the parent instead of testing for equality, because the lerp
            // only ever approaches its target; for example, a 400-wide parent with mySize.x at
            // 398.5 leaves a gap of 1.5, which is under 2, so the panel snaps to full size.
            if (Parent.rect.width - mySize.x < SizeToEnd && Parent.rect.height - mySize.y < SizeToEnd)
            {
                myTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, Parent.rect.width);
                myTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, Parent.rect.height);

                isOpening = false;

                if(needClose)
                {
                    needClose = false;
                    InvokeClose();
                }

                yield break;
            }

            isOpening = true;

            
            // With AnimateSpeed 10 at 60 fps, t is about 0.17, so each frame covers a sixth of the
            // remaining gap and the motion eases out; when t reaches 1 or more, Lerp clamps and
            // the panel gets there in a single frame.
            mySize = Vector2.Lerp(mySize, new Vector2(Parent.rect.width, Parent.rect.height), AnimateSpeed * Time.deltaTime);

            myTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, mySize.x);
            myTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, mySize.y);
        }
    }

    IEnumerator Close()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();

            // Close finishes only when both axes are below the snap distance, then zeroes the size
            // so the next close or open starts from an exact value.
            if (mySize.x < SizeToEnd && mySize.y < SizeToEnd)
            {
                mySize = Vector2.zero;

                myTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
                myTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, 0);

                isClosing = false;

                yield break;
            }
            
            isClosing = true;

            mySize = Vector2.Lerp(mySize, Vector2.zero, AnimateSpeed * Time.deltaTime);

            myTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, mySize.x);
            myTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, mySize.y);
        }
    }

    public void Init()
    {
        // Reparenting to Parent and resetting the scale makes the edge insets and sizes above
        // measure in the parent's own units.
        myTransform = GetComponent<RectTransform>();

        myTransform.SetParent(Parent);
        myTransform.localScale = Vector3.one;
        
    }

    void Start()
    {
        Init();
        InvokeClose();
    }
}
