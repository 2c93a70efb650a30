using UnityEngine;
using System.Diagnostics;

#if UNITY_STANDALONE_WIN
using Debug = UnityEngine.Debug;
using TorteDor.AppWindowUtility;
#endif

namespace TorteDor.AppWindowUtility {
    internal static class InitializeOnLoad {

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Install() {
            // set platform dependent implementation
#if UNITY_STANDALONE_WIN
            AppWindowUtility.platform = new Windows();
#endif
        }
    }

}
