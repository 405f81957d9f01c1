/*
 * Plays a short scale pulse on its object: the scale grows from MinSize toward MaxSize and back,
 * one step at each end of frame. OnEnable resets the sprite's alpha to full and runs the pulse.
 * SetGameObjectInactive runs the pulse again while fading the sprite, then deactivates the object.
 */
using UnityEngine;
using System.Collections;

namespace Pal
{
    public class UIBounceAnimation : MonoBehaviour
    {
        public UISprite BGSprite = null;

        public Vector3 MaxSize = new Vector3(1.1f, 1.1f, 1.1f);
        public Vector3 MinSize = new Vector3(1.0f, 1.0f, 1.0f);

        public int FrameLength = 4;

        protected void OnEnable()
        {
            if (null != BGSprite)
            {
                Color curColor = BGSprite.color;
                curColor.a = 1.0f;
                BGSprite.color = curColor;
            }
            StartCoroutine(ShowAnimation(true));
        }

        private IEnumerator ShowAnimation(bool active)
        {
            // Half the frames grow the scale and half shrink it. With the defaults, FrameLength 4
            // gives 2 steps each way of (1.1 - 1.0) / 2 = 0.05, so the scale goes 1.05, 1.1, 1.05,
            // 1.0. An odd FrameLength loses one frame to integer division.
            int frameLength = FrameLength / 2;
            float xVariable = (MaxSize.x - MinSize.x) / frameLength;
            float yVariable = (MaxSize.y - MinSize.y) / frameLength;
            float zVariable = (MaxSize.z - MinSize.z) / frameLength;

            float alphaVariable = 0.0f;

            Vector3 curSize = MinSize;
            Color curColor = Color.white;

            if (null != BGSprite)
            {
                curColor = BGSprite.color;
                // The fade spreads the sprite's current alpha over all frameLength * 2 steps, so
                // the alpha reaches about zero on the last step. The fade is applied only when
                // active is false.
                alphaVariable = BGSprite.color.a / (frameLength * 2);
            }
            for (int i = 0; i < frameLength * 2; i++)
            {
                yield return new WaitForEndOfFrame();
                if (i < frameLength)
                {
                    curSize.x += xVariable;
                    curSize.y += yVariable;
                    curSize.z += zVariable;
                }
                else
                {
                    curSize.x -= xVariable;
                    curSize.y -= yVariable;
                    curSize.z -= zVariable;
                }

                if (null != BGSprite && !active)
                {
                    curColor.a -= alphaVariable;
                    BGSprite.color = curColor;
                }
                gameObject.transform.localScale = curSize;
            }

            if(!active)
            {
                gameObject.SetActive(active);
            }
        }

        public void SetGameObjectInactive()
        {
            StartCoroutine(ShowAnimation(false));
        }
    }
}
