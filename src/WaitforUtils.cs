using UnityEngine;

/// <summary>
/// Yield instructions for coroutines.
/// </summary>
public static class WaitforUtils
{
    // Resumes once the current frame is done; stateless, so one instance serves everyone.
    public static readonly WaitForEndOfFrame WaitFrame = new WaitForEndOfFrame();

    public static UnityEngine.WaitForSeconds WaitForSeconds(float seconds)
    {
        return new UnityEngine.WaitForSeconds(seconds);
    }

    public static UnityEngine.WaitForSecondsRealtime WaitForSecondsRealtime(float seconds)
    {
        return new UnityEngine.WaitForSecondsRealtime(seconds);
    }
}
