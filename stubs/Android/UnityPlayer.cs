// Stand-in for the Android Unity player's Java class com.unity3d.player.UnityPlayer (and its activity);
// written for this project, not Unity's code.
namespace com.unity3d.player
{
    public class UnityPlayer
    {
        /// <summary>The activity the game runs in; the stand-ins only pass it around.</summary>
        public static UnityPlayerActivity currentActivity = new UnityPlayerActivity();

        /// <summary>Queues SendMessage(method, arg) to the GameObject named objectName for the next frame.</summary>
        public static void UnitySendMessage(string objectName, string method, string arg)
        {
            UnityEngine.Engine.QueueSendMessage(objectName, method, arg ?? string.Empty);
        }
    }

    public class UnityPlayerActivity
    {
        public override string ToString()
        {
            return "UnityPlayerActivity";
        }
    }
}
