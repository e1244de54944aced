using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public Transform camTransform;

    // How long the object should shake for.
    float shake = 0f;

    // Amplitude of the shake. A larger value shakes the camera harder.
    public float shakeAmount = 0.7f;
    public float decreaseFactor = 1.0f;

    Vector3 originalPos;

    public void ShakeCamera(float time)
    {
        shake = time;
    }

    void Awake()
    {
        if (camTransform == null)
        {
            camTransform = (Transform)GetComponent(typeof(Transform));
        }
        originalPos = camTransform.localPosition;
    }

    void Update()
    {
        if (shake > 0)
        {
            camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount * shake;

            shake -= Time.deltaTime * decreaseFactor;
        }
        else
        {
            shake = 0f;
            camTransform.localPosition = originalPos;
        }
    }
}
