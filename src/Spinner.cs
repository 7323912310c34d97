using UnityEngine;

namespace ConsolaCW;

public class Spinner : MonoBehaviour
{
    private void Update()
    {
        // Spins about world Y at speed degrees per second; 720 is two turns a second.
        transform.Rotate(0f, speed * Time.deltaTime, 0f, Space.World);
    }

    public float speed = 720f;
}
