/*
 * Looks up the transform of a PuppetAnimationController on the same object and logs left mouse
 * button presses and releases each frame.
 */
using UnityEngine;

namespace Puppet
{
    public class ModelRotator : MonoBehaviour
    {
        Transform puppet;

        void Update()
        {
            // Retries the lookup every frame until the component is found.
            if (puppet == null)
                GetPuppet();

            if (Input.GetKeyDown (KeyCode.Mouse0))
                Debug.Log("Click");
            else if (Input.GetKeyUp (KeyCode.Mouse0))
                Debug.Log("Unclick");
        }
            void GetPuppet()
            { 
            var puppetAnimationController = GetComponent<PuppetAnimationController>();
            if (puppetAnimationController != null)
                puppet = puppetAnimationController.transform;
        }
        }
    }
