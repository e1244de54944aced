using System;
using UnityEngine;

namespace ZalraVel
{
    static class PiracyChecker
    {
        public static string GetPackageName()
        {
            string ret = "None";
#if UNITY_ANDROID
            try
            {
                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (AndroidJavaObject currActivityObj = jc.GetStatic<AndroidJavaObject>("currentActivity")) //AndroidUnityPlayer
                    {
                        ret = currActivityObj.Call<string>("getPackageName");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
            }
#endif //UNITY_ANDROID
            return ret;
        }

        public static int GetSignatureHash()
        {
#if UNITY_ANDROID
            try
            {
                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (AndroidJavaObject currActivityObj = jc.GetStatic<AndroidJavaObject>("currentActivity")) // swig wrapper of android.content.Context
                    {
                        using (AndroidJavaObject packageMgrObj = currActivityObj.Call<AndroidJavaObject>("getPackageManager"))
                        {
                            string packageName = currActivityObj.Call<string>("getPackageName");
                            int PackageMgr_GET_SIGNATURES = packageMgrObj.GetStatic<int>("GET_SIGNATURES");
                            using (AndroidJavaObject sig = packageMgrObj.Call<AndroidJavaObject>("getPackageInfo", packageName, PackageMgr_GET_SIGNATURES))
                            {
                                var signatures = sig.Get<AndroidJavaObject[]>("signatures");
                                if (signatures != null)
                                {
                                    if (signatures.Length > 0)
                                    {
                                        int signatureHash = signatures[0].Call<int>("hashCode");
                                        return signatureHash;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
                return 0;
            }
#endif //UNITY_ANDROID
            return 0;
        }

        public static int CheckInstaller()
        {
#if UNITY_ANDROID
            try
            {
                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (AndroidJavaObject currActivityObj = jc.GetStatic<AndroidJavaObject>("currentActivity")) //AndroidUnityPlayer
                    {
                        using (AndroidJavaObject packageMgrObj = currActivityObj.Call<AndroidJavaObject>("getPackageManager"))
                        {
                            string packageName = currActivityObj.Call<string>("getPackageName");
                            string installer = packageMgrObj.Call<string>("getInstallerPackageName", packageName);

                            if (installer.StartsWith("com.android.vending"))
                            {
                                return 1;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
                return -1;
            }
#endif //UNITY_ANDROID
            return 0;
        }

        public static void LogInfo()
        {
            int sig = GetSignatureHash();
            string pkg = GetPackageName();
            Debug.Log("Check info: Sig - " + sig + ", PackageName - " + pkg);
        }

        //get one letter for each sig value
        public static string PiracyCheck()
        {
            string code = string.Empty;
            int sig = GetSignatureHash();
            if (sig == -1495330107) //signature check
            {
                code += "O";
            }
            else if (sig == 0) //BlueStacks
            {
                code += "I";
            }
            else
            {
                code += "X";
            }
            
            string pkg = GetPackageName();
            if (pkg == "com.zalravel.DreamMachineAndroid") //package name
            {
                code += "O";
            }
            else if (pkg == "None")
            {
                code += "I";
            }
            else
            {
                code += "X";
            }

            int installer = CheckInstaller();
            if (installer == 1) //installer check
            {
                code += "O";
            }
            else if (installer == -1) //BlueStacks
            {
                code += "I";
            }
            else
            {
                code += "X";
            }
            return code;
        }
    }
}
