using UnityEngine;

namespace CALBERIA {
    /// <summary>
    /// Has no behavior yet; because of its name, WorldInfo has to write UnityEngine.GUI explicitly.
    /// </summary>
    public class GUI : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
        
        }
    }
}
