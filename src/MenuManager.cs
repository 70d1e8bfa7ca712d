/*
 * Title screen: fades the press prompt and button image in and out, and loads scene index 1 when
 * joystick button 1 is pressed or Play is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

namespace CALBERIA {
    public class MenuManager : MonoBehaviour
    {
        public TextMeshProUGUI PressText;
        public Image XButton;
        public float blinkSpeed;

        private void Update() {
            if (Input.GetKeyDown(KeyCode.JoystickButton1)) {
                Play();
            }

            // Sine gives -1 to 1; adding 1 and halving maps it to 0 to 1, so sin -1 gives alpha 0
            // and sin 0 gives 0.5.
            float oscillate = Mathf.Sin(Time.time * blinkSpeed);
            oscillate += 1.0f;
            oscillate *= 0.5f;

            Color c = PressText.color;
            c.a = oscillate;

            PressText.color = c;
            // The image takes the text's whole color, RGB included, not just its alpha.
            XButton.color   = c;
        }

        public void Play() {
            SceneManager.LoadScene(1); 
        }
    }
}
