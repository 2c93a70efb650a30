// Stand-in for the window library's AppWindowUtility, Windows and WinApi, written from their
// callers: this machine has no Win32 window, so Windows keeps the window's state and prints each
// change.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorteDor.AppWindowUtility {
    public static class AppWindowUtility {
        internal static Windows platform;

        public static bool Transparent {
            get => platform?.transparent ?? false;
            set => platform?.Change(ref platform.transparent, value, "transparent");
        }

        public static bool FrameVisibility {
            get => platform?.frameVisibility ?? true;
            set => platform?.Change(ref platform.frameVisibility, value, "frame");
        }

        public static bool AlwaysOnTop {
            get => platform?.alwaysOnTop ?? false;
            set => platform?.Change(ref platform.alwaysOnTop, value, "always on top");
        }

        public static bool ClickThrough {
            get => platform?.clickThrough ?? false;
            set => platform?.Change(ref platform.clickThrough, value, "click-through");
        }

        public static void SetWindowOpacity(byte opacity) {
            platform?.Change(ref platform.opacity, opacity, "opacity");
        }
    }

    public class Windows {
        internal bool transparent, frameVisibility = true, alwaysOnTop, clickThrough;
        internal byte opacity = 255;

        internal void Change<T>(ref T state, T value, string name) {
            if (!EqualityComparer<T>.Default.Equals(state, value)) {
                Console.WriteLine($"[window] {name}: {value}");
            }
            state = value;
        }
    }

    public static class WinApi {
        public static Vector2 GetWindowsMousePosition() {
            return Input.mousePosition;
        }
    }
}
