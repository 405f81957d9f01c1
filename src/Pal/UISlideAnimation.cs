/*
 * Slides its object along local x or y between HideOffset and NormalOffset with accelerating
 * motion, run as a coroutine. ShowWithAnim activates the object and slides it from the hidden
 * offset to the normal one. HideWithAnim slides it the other way and may deactivate it. Optional
 * callbacks run before and after each slide, and isShowingAnim is true while a slide is in
 * progress.
 */
using UnityEngine;
using System.Collections;

namespace Pal
{
    public class UISlideAnimation : MonoBehaviour
    {
        public PlayCondition PlayType = PlayCondition.OnlyForWindow;

        public Direction SlideDirection;

        /// <summary>
        /// Offsets are positions on the slide axis. While sliding, the other components of
        /// localPosition are set to zero.
        /// </summary>
        public int HideOffset = 630;
        public int NormalOffset = 0;
        /// <summary>
        /// Only scales the acceleration. It is not the exact length of the slide in seconds.
        /// </summary>
        public float time = 2f;
        /// <summary>
        /// When false, a hide slide leaves the object active at the hidden offset.
        /// </summary>
        public bool NeedHideObj = true;

        [HideInInspector]
        public bool isShowingAnim = false;

        [HideInInspector]
        public ShowAnimOperation OpenBeforeOpt;

        [HideInInspector]
        public ShowAnimOperation OpenAfterOpt;

        [HideInInspector]
        public ShowAnimOperation CloseBeforeOpt;

        [HideInInspector]
        public ShowAnimOperation CloseAfterOpt;

        public enum Direction
        {
            Horizontal,
            Vertical
        }

        public enum PlayCondition
        {
            AlwaysPlay,
            OnlyForWindow
        }

        /// <summary>
        /// Activation comes first because Unity cannot start a coroutine on an inactive object.
        /// </summary>
        public void ShowWithAnim()
        {
            gameObject.SetActive(true);
            StartCoroutine(PlayTranslateAnim(true, OpenBeforeOpt, OpenAfterOpt));
        }

        /// <summary>
        /// The object must already be active for this coroutine to start.
        /// </summary>
        public void HideWithAnim()
        {
            StartCoroutine(PlayTranslateAnim(false, CloseBeforeOpt, CloseAfterOpt));
        }

        private IEnumerator PlayTranslateAnim(bool NeedShow, ShowAnimOperation beforeOpt, ShowAnimOperation afterOpt)
        {
            if (beforeOpt != null)
            {
                beforeOpt();
            }

            isShowingAnim = true;
            Vector3 tempVec = Vector3.zero;

            float beginValue, endValue;

            if (NeedShow)
            {

                beginValue = HideOffset;
                endValue = NormalOffset;

            }
            else
            {

                beginValue = NormalOffset;
                endValue = HideOffset;

            }


            float currentValue = beginValue;
            // With the defaults, a show slide goes from 630 to 0 with time 2, so acceSpeed is (0 -
            // 630) * 2 / 2 = -630 per second squared. The sign carries the direction.
            float acceSpeed = (endValue - beginValue) * 2 / time;

            float currentTime = 0;

            if (beginValue < endValue)
            {
                while (currentValue < endValue)
                {
                    currentTime += Time.deltaTime;
                    // Each frame adds half the acceleration times the squared elapsed time to the
                    // running value, so the steps grow as time passes. For example, at 60 fps with
                    // acceSpeed 630, the first step is about 0.5 * 630 * (1/60)^2 ≈ 0.09.
                    currentValue += (float)(0.5 * acceSpeed * currentTime * currentTime);

                    if (SlideDirection == Direction.Horizontal)
                    {
                        // Reaching or passing the target clamps the position to endValue and
                        // leaves the loop at once, without another yield.
                        if (currentValue < endValue)
                        {
                            tempVec.x = currentValue;
                            gameObject.transform.localPosition = tempVec;
                        }
                        else
                        {
                            tempVec.x = endValue;
                            gameObject.transform.localPosition = tempVec;
                            break;
                        }
                    }
                    else
                    {
                        if (currentValue < endValue)
                        {
                            tempVec.y = currentValue;
                            gameObject.transform.localPosition = tempVec;
                        }
                        else
                        {
                            tempVec.y = endValue;
                            gameObject.transform.localPosition = tempVec;
                            break;
                        }
                    }

                    yield return null;
                }
            }
            else
            {
                // Mirrors the increasing branch for a decreasing slide. Equal begin and end values
                // land here and skip the loop entirely.
                while (currentValue > endValue)
                {
                    currentTime += Time.deltaTime;
                    currentValue += (float)(0.5 * acceSpeed * currentTime * currentTime);

                    if (SlideDirection == Direction.Horizontal)
                    {
                        if (currentValue > endValue)
                        {
                            tempVec.x = currentValue;
                            gameObject.transform.localPosition = tempVec;
                        }
                        else
                        {
                            tempVec.x = endValue;
                            gameObject.transform.localPosition = tempVec;
                            break;
                        }
                    }
                    else
                    {
                        if (currentValue > endValue)
                        {
                            tempVec.y = currentValue;
                            gameObject.transform.localPosition = tempVec;
                        }
                        else
                        {
                            tempVec.y = endValue;
                            gameObject.transform.localPosition = tempVec;
                            break;
                        }
                    }

                    yield return null;
                }
            }

            if (afterOpt != null)
            {
                afterOpt();
            }

            // A show always ends active. After a hide with NeedHideObj false, the active state is
            // left as it is.
            if (!NeedShow && NeedHideObj)
            {
                gameObject.SetActive(false);
            }
            else if (NeedShow)
            {
                gameObject.SetActive(true);
            }

            isShowingAnim = false;
        }

   
        /// <summary>
        /// Parameterless callback type for the before and after hooks of a slide.
        /// </summary>
        public delegate void ShowAnimOperation();
    }
}
