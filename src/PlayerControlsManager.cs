/*
 * Shows a controls panel only while JoystickButton11 is held, and lets the D-pad set a volume
 * level from 0 to 10 meanwhile. The level is applied as a fraction to both the music and
 * sound-effect sources and shown as a percentage.
 */
using TMPro;
using UnityEngine;


namespace CALBERIA
{
    public class PlayerControlsManager : MonoBehaviour
    {
        public GameObject ControlsHolder;
        public AudioSource _BGMManager;
        public AudioSource _SFXManager;

        public TextMeshProUGUI volumeText;

        public bool controlsActive;
        public bool canTakeInput;

        public int currentVolume;

        void Start()
        {
            // Applies the inspector's starting level before any input, for example 7 becomes 0.7.
            _BGMManager.volume = currentVolume / 10.0f;
            _SFXManager.volume = currentVolume / 10.0f;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.JoystickButton11))
            {
                controlsActive = true;
            }

            if (Input.GetKeyUp(KeyCode.JoystickButton11))
            {
                controlsActive = false;
            }

            ControlsHolder.SetActive(controlsActive);
            if (!controlsActive) return;



            int yVal = (int)Input.GetAxisRaw("DPADVertical");

            // One step per press: canTakeInput drops after a step and comes back only when the
            // axis reads zero.
            if (canTakeInput)
            {
                if (yVal != 0)
                {
                    currentVolume += (int)Mathf.Sign(yVal);
                    currentVolume = Mathf.Clamp(currentVolume, 0, 10);
                    canTakeInput = false;
                }
            }
            else
            {
                if (yVal == 0)
                {
                    canTakeInput = true;
                }
            }

            _BGMManager.volume = currentVolume / 10.0f; 
            _SFXManager.volume = currentVolume / 10.0f; 

            // Level 7 shows as "Volume : 70%".
            volumeText.text = "Volume : " + (currentVolume * 10).ToString() + "%";
        }
    }
}
