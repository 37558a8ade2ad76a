// Stand-in for the phone's ad, billing and analytics SDK behind AndroidJavaObject.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        internal readonly string className;

        internal AndroidJavaObject(string className)
        {
            this.className = className;
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && PhoneSdk.Activity is FieldType activity)
            {
                return activity;
            }
            return default;
        }

        public void Call(string methodName, params object[] args)
        {
            if (ReferenceEquals(this, PhoneSdk.Activity)) PhoneSdk.Receive(methodName, args ?? new object[0]);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    // Prints each call on one line and answers as the Android side would: a message to the "SDKManager" object on a later frame.
    public static class PhoneSdk
    {
        internal static readonly AndroidJavaObject Activity = new AndroidJavaObject("activity");
        private static readonly List<(int frame, string method, string argument)> answers = new List<(int, string, string)>();
        // Products bought while paid and not consumed: what the store gives back on RestoreProducts.
        private static readonly List<string> owned = new List<string>();

        // Purchases answer unpaid (OnBoughtFailed) and restoring gives nothing back unless this is set.
        public static bool Paid { get; set; }

        // The app goes to the background for that many seconds and comes back; BackgroundBonus follows on a later frame.
        public static void SendToBackground(int seconds)
        {
            Player.Log("SDK background " + seconds);
            Answer("BackgroundBonus", seconds.ToString());
        }

        internal static void Receive(string method, object[] args)
        {
            Player.Log("SDK " + method + "(" + string.Join(", ", args.Select(a => a?.ToString() ?? "null")) + ")");
            switch (method)
            {
                case "ShowRewardVideo":
                    Answer("OnRewardVideoCompleted", "");
                    break;
                case "BuyProduct":
                    string productId = args.Length > 0 ? args[0]?.ToString() : "";
                    if (Paid)
                    {
                        owned.Add(productId);
                        Answer("OnProductBought", JsonUtility.ToJson(new Purchase { productId = productId }));
                    }
                    else
                    {
                        Answer("OnBoughtFailed", "Purchase cancelled");
                    }
                    break;
                case "ConsumePurchase":
                    owned.Remove(JsonUtility.FromJson<Purchase>(args[0].ToString()).productId);
                    break;
                case "RestoreProducts":
                    if (Paid) foreach (var id in owned.Distinct()) Answer("OnRestoreProduct", id);
                    break;
            }
        }

        private static void Answer(string method, string argument)
        {
            answers.Add((Player.frameCount + 1, method, argument));
        }

        internal static void Deliver()
        {
            var due = answers.Where(a => a.frame <= Player.frameCount).ToList();
            answers.RemoveAll(a => a.frame <= Player.frameCount);
            foreach (var (_, method, argument) in due)
            {
                var manager = GameObject.Find("SDKManager");
                if (manager == null) Player.Log("SDK answer " + method + " found no SDKManager");
                else manager.SendMessage(method, argument);
            }
        }

        internal static void ResetState()
        {
            answers.Clear();
            owned.Clear();
            Paid = false;
        }

        // The purchase record; the game reads only its product id.
        private class Purchase
        {
            public string productId;
        }
    }
}
