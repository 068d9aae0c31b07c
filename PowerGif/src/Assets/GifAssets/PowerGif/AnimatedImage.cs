using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.GifAssets.PowerGif {
    [RequireComponent(typeof(Image))]
    public class AnimatedImage : MonoBehaviour {
        public Gif Gif;
        private Sprite sprite;

        public void Start() {
            if(this.Gif != null) {
                StartCoroutine(Animate(this.Gif, 0));
            }
        }

        public void Play(Gif gif) {
            this.Gif = gif;
            // Stops the previous chain so that two animations don't alternate frames on the same
            // Image.
            this.StopAllCoroutines();
            StartCoroutine(Animate(this.Gif, 0));
        }

        private IEnumerator Animate(Gif gif, int index) {
            // render frame as sprite
            Texture2D frame = gif.Frames[index].Texture;
            // A new sprite is created every frame, with a centre pivot and 100 pixels per unit; the
            // previous frame's sprite is destroyed.
            if(sprite != null) {
                Destroy(sprite);
            }
            sprite = Sprite.Create(frame, new Rect(0, 0, frame.width, frame.height), new Vector2(0.5f, 0.5f), 100);
            GetComponent<Image>().sprite = sprite;
            GetComponent<Image>().preserveAspect = true;

            // don't cycle if there is only one frame
            if(gif.Frames.Count == 1) {
                yield break;
            }

            // determine delay before next frame
            float delay = gif.Frames[index].Delay;
            // Delays under 0.02 s are played as 0.1 s.
            if(delay < 0.02f) {
                delay = 0.10f;
            }

            // wait to render next frame
            yield return new WaitForSeconds(delay);

            ++index;

            // Wraps to the first frame: with 3 frames, index 2 is followed by 0.
            if(index == gif.Frames.Count) {
                index = 0;
            }
            // Each frame starts the next as a new coroutine; StopAllCoroutines ends the whole
            // chain.
            StartCoroutine(Animate(gif, index));
        }
    }
}
