/*
 * Plays one entrance or exit effect on a UI object each time it is enabled, chosen by
 * visualEffect. Awake records the object's local position and scale as its rest pose. OnEnable
 * then does one of three things: it schedules a delayed show or hide through Invoke, starts a
 * blink loop of two callbacks, or moves the object off its rest pose and sets status. In the last
 * case FixedUpdate steps the object back by a tenth of the distance each fixed step. Pending
 * invokes are cancelled on enable, on disable and by StopEffect, so each enable starts with
 * nothing scheduled.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimationController : MonoBehaviour
{
    string UNIQUE_NAME;

    public VISUALEFFECT visualEffect;

    public GameObject targetObject;

    /// <summary>
    /// Overwritten in Awake from the transform, so any Inspector value is lost; finished moves snap
    /// back to this point.
    /// </summary>
    public float defaultLocalX;
    public float defaultLocalY;
    float moveX;
    float moveY;

    public float defaultScaleX;
    public float defaultScaleY;
    float moveSX;
    float moveSY;

    STATUS status;


    void Awake()
    {
        UNIQUE_NAME = transform.name;

        Debug.Log($"[{UNIQUE_NAME}] Awaken");
        
        // Moving
        defaultLocalX = this.transform.localPosition.x;
        defaultLocalY = this.transform.localPosition.y;
        moveX = 0;
        moveY = 0;

        // Resizing
        defaultScaleX = this.transform.localScale.x;
        defaultScaleY = this.transform.localScale.y;
        moveSX = 0;
        moveSY = 0;

        status = STATUS.NONE;
    }


    void OnEnable()
    {
        this.gameObject.SetActive(true);
        // Drops any show, hide or blink callback still pending from an earlier effect.
        this.CancelInvoke();

        switch (visualEffect)
        {
            case VISUALEFFECT.BLINK:
                Blink();
                break;

            case VISUALEFFECT.SHOWFAST:
                CallInvoke("ShowThis", 1f);
                break;

            case VISUALEFFECT.SHOWSLOW:
                CallInvoke("ShowThis", 3f);
                break;

            case VISUALEFFECT.HIDEFAST:
                CallInvoke("HideThis", 1f);
                break;

            case VISUALEFFECT.HIDESLOW:
                CallInvoke("HideThis", 3f);
                break;

            case VISUALEFFECT.EXPAND:
                ResizeThis(1);
                status = STATUS.RESIZING;
                break;

            case VISUALEFFECT.SHRINK:
                ResizeThis(-1);
                status = STATUS.RESIZING;
                break;

            case VISUALEFFECT.APPEARFROMLEFT:
                TakeOutFromScreen(-1, 0);
                status = STATUS.MOVING;
                break;

            case VISUALEFFECT.APPEARFROMRIGHT:
                TakeOutFromScreen(1, 0);
                status = STATUS.MOVING;
                break;

            case VISUALEFFECT.APPEARFROMTOP:
                TakeOutFromScreen(0, 1);
                status = STATUS.MOVING;
                break;

            case VISUALEFFECT.APPEARFROMBOTTOM:
                TakeOutFromScreen(0, -1);
                status = STATUS.MOVING;
                break;

            case VISUALEFFECT.APPEAR:
            default:
                break;
        }
    }


    void FixedUpdate()
    {
        if (status == STATUS.MOVING)
        {
            // Tested before stepping. Example: width 200 from the left gives moveX 20; after nine
            // steps the gap is 20, so the tenth call snaps. An offset under 40 snaps on the first
            // call.
            if (System.Math.Abs(transform.localPosition.x - defaultLocalX) < 40f && System.Math.Abs(transform.localPosition.y - defaultLocalY) < 40f)
            {
                transform.localPosition = new Vector3(defaultLocalX, defaultLocalY, 0);
                status = STATUS.NONE;
                
                return;
            }

            transform.localPosition = new Vector3(transform.localPosition.x + moveX, transform.localPosition.y + moveY, 0);
        }
        else if (status == STATUS.RESIZING)
        {
            // The target is defaultScaleX when moveSX is positive and 0 when it is negative.
            // Example: defaultScaleX 1 while expanding adds 0.1 per step and stops once x is
            // within 0.01 of 1.
            if (System.Math.Abs(transform.localScale.x - (defaultScaleX / 2f + (defaultScaleX / 2f) * (moveSX / System.Math.Abs(moveSX)))) < 0.01f)
            {
                // Growing snaps to the rest scale; shrinking ends by deactivating the object,
                // which also runs OnDisable.
                if (moveSX > 0)
                    transform.localScale = new Vector3(defaultScaleX, defaultScaleY);
                else
                    this.gameObject.SetActive(false);
                    
                status = STATUS.NONE;

                return;
            }

            transform.localScale = new Vector3(transform.localScale.x + moveSX, transform.localScale.y + moveSY);
        }
    }


    /// <summary>
    /// Invoke finds the method by name, so the strings passed must match ShowThis and HideThis
    /// exactly.
    /// </summary>
    void CallInvoke(string methodName, float seconds)
    {
        this.Invoke(methodName, seconds);
    }


    void ShowThis()
    {
        this.gameObject.SetActive(true);
    }


    void HideThis()
    {
        this.gameObject.SetActive(false);
    }


    /// <summary>
    /// Any toA other than 1 shrinks. Example: defaultScaleX 2 and toA 1 starts at scale 0 with
    /// moveSX 0.2; toA -1 starts at 2 with moveSX -0.2.
    /// </summary>
    public void ResizeThis(int toA)
    {
        float adder = toA == 1 ? defaultScaleX : 0f;
        float adderY = toA == 1 ? defaultScaleY : 0f;

        // Resizing into 0 and back
        transform.localScale = new Vector3(defaultScaleX - adder, defaultScaleY - adderY);

        moveSX = (adder - transform.localScale.x) / 10;
        moveSY = (adderY - transform.localScale.y) / 10;
    }


    void ShowTarget()
    {
        targetObject.SetActive(true);
    }


    void HideTarget()
    {
        targetObject.SetActive(false);
    }


    /// <summary>
    /// Blink and BlinkRoutine schedule each other every 0.5 seconds while visualEffect is BLINK.
    /// With an Image, the alpha alternates between 0.5 and 0.4. Without one, the object is switched
    /// on here and off in BlinkRoutine. Once the effect changes, the next callback leaves the
    /// object active and schedules nothing.
    /// </summary>
    void Blink()
    {
        if (visualEffect == VISUALEFFECT.BLINK)
        {
            if (this.gameObject.GetComponent<Image>() != null)
            {
                this.gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
            }
            else
            {
                this.gameObject.SetActive(true);
            }

            Invoke("BlinkRoutine", 0.5f);
        }
        else
        {
            this.gameObject.SetActive(true);
        }
    }


    void BlinkRoutine()
    {
        if (visualEffect == VISUALEFFECT.BLINK)
        {
            if (this.gameObject.GetComponent<Image>() != null)
            {
                this.gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.4f);
            }
            else
            {
                this.gameObject.SetActive(false);
            }

            Invoke("Blink", 0.5f);
        }
        else
        {
            this.gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// The size comes from the RectTransform, so the object must have one. The start point is one
    /// full width or height past the rest position on the given side. Example: rest (0,0), width
    /// 300, toX 1 starts at (300,0) with moveX -30.
    /// </summary>
    void TakeOutFromScreen(int toX, int toY)
    {
        if (targetObject != null)
            targetObject.SetActive(true);

        // Get size of current object
        Rect sizeRect = this.gameObject.GetComponent<Transform>().GetComponent<RectTransform>().rect;
        float width = sizeRect.width;
        float height = sizeRect.height;

        Debug.Log($"[{UNIQUE_NAME}] Object Size: {width}, {height}");

        // Make effect to move an object horizontally and/or vertically
        //   - toX
        //     -1: left,   0: no change, 1: right
        //   - toY
        //     -1: bottom, 0: no change, 1: top
        float afterLocalX = defaultLocalX + (width * toX);
        float afterLocalY = defaultLocalY + (height * toY);

        moveX = (defaultLocalX - afterLocalX) / 10f;
        moveY = (defaultLocalY - afterLocalY) / 10f;

        Debug.Log($"[{UNIQUE_NAME}] Moving from ({afterLocalX}, {afterLocalY}) to ({defaultLocalX}, {defaultLocalY})");

        transform.localPosition = new Vector3(afterLocalX, afterLocalY, 0);
    }


    /// <summary>
    /// Leaves status unchanged, so a move or resize already running in FixedUpdate still finishes.
    /// </summary>
    public void StopEffect()
    {
        this.CancelInvoke();

        visualEffect = VISUALEFFECT.NONE;
    }


    void OnDisable()
    {
        // Keeps a show, hide or blink scheduled before deactivation from firing later.
        this.CancelInvoke();
    }
}
