// Stand-in for Unity's UnityEngine.SceneManagement namespace; written for this project, not Unity's code.
// The scripts import it but use nothing from it; this member-less type only makes the namespace exist.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
