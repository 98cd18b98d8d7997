/*
 * Calls a native Android SDK class through Unity's Java bridge for login, and offers a payment
 * hook. Init must run first: it sets Installed, which decides Type. Login hands the native side a
 * Java proxy, whose result is prefixed with "code=" and may get the stored udid appended. The
 * Asyncable versions post their results through Loop.Idle, so Token, IsPay and PayOrder are set on
 * the loop just before the waiting action resumes.
 */
using UnityEngine;
using System;
using TinyMUD;

namespace Module
{
    [Export]
    public static class SDK
    {
        public static string Token { get; private set; }

        public static bool IsPay { get; private set; }
        public static string PayOrder { get; private set; }

        [NotExport]
        public static void Init()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.lanvivex.SDK");
            // Installed takes the boolean returned by the native init, and Type reports "wechat"
            // only when it is true.
            Installed = jc.CallStatic<bool>("init", "YOUR_WECHAT_APP_ID");
        }

        public static string Type
        {
            get
            {
                if(Installed)
                {
                    return "wechat";
                }
                else
                {
                    return "test";
                }
            }
        }

        public static bool Installed { get; private set; }

        public delegate void LoginCallback(string token);

        public static void Login(LoginCallback callback)
        {
            // With no stored udid, the callback is passed through unchanged. Otherwise the token
            // gains a suffix, so "code=abc" becomes "code=abc&udid=xyz".
            var udid = Preferences.Get("udid");
            AndroidJavaClass jc = new AndroidJavaClass("com.lanvivex.SDK");
            jc.CallStatic("login", new LoginListener(udid == null ? callback : token =>
            {
                callback(token + "&udid=" + udid);
            }));
        }

        /// <summary>
        /// Token is assigned inside Loop.Idle, so read it only after this Asyncable completes.
        /// </summary>
        public static Asyncable Login()
        {
            return new Asyncable(Async.Create(action =>
            {
                Login(token =>
                {
                    Loop.Idle(() =>
                    {
                        Token = token;
                        action();
                    });
                });
            }));
        }

        public delegate void PayCallback(bool success, string order);

        public static void Pay(string name, int price, string order, PayCallback callback)
        {
            callback(true, "success");
        }

        /// <summary>
        /// Follows the same pattern as Login, storing success in IsPay and the order text in
        /// PayOrder before resuming.
        /// </summary>
        public static Asyncable Pay(string name, int price, string order)
        {
            return new Asyncable(Async.Create(action =>
            {
                Pay(name, price, order, (success, payorder) =>
                {
                    Loop.Idle(() =>
                    {
                        IsPay = success;
                        PayOrder = payorder;
                        action();
                    });
                });
            }));
        }

        /// <summary>
        /// Stands in for the Java LoginCallback interface, and the Java side calls result by name.
        /// Each result is prefixed with "code=" before the callback runs.
        /// </summary>
        private class LoginListener : AndroidJavaProxy
        {
            private readonly LoginCallback callback;
            public LoginListener(LoginCallback callback) : base("com.lanvivex.SDK$LoginCallback")
            {
                this.callback = callback;
            }

            public void result(string result)
            {
                callback("code=" + result);
            }
        }
    }
}
