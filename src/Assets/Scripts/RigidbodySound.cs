using UnityEngine;

// a behaviour that can play some audio if the colliding object has enough force
public class RigidbodySound : MonoBehaviour {

    [SerializeField] private AudioSource audioSource;
    
    [SerializeField] private float requiredMagnitude = 2f;


    private void OnCollisionEnter(Collision collision) {
        if (collision.relativeVelocity.magnitude > requiredMagnitude) {
            audioSource.Play();
        }
    }
    
}
