// Stand-in for Lean Touch (Lean.Touch.LeanTouch, LeanGesture): no input arrives on its own. The
// fingers on the screen are the ones a host or test puts in LeanTouch.Fingers, and a touch is what it
// raises: OnFingerDown when a finger lands, OnFingerSet each frame it stays, OnFingerUp when it
// lifts, OnFingerTap for a tap (e.g. LeanTouch.OnFingerTap?.Invoke(finger)). All are cleared when the
// frame loop is reset.
using System;
using System.Collections.Generic;
using Lean.Common;
using UnityEngine;

namespace Lean.Touch
{
    public static class LeanTouch
    {
        public static List<LeanFinger> Fingers = new List<LeanFinger>();

        public static Action<LeanFinger> OnFingerDown;
        public static Action<LeanFinger> OnFingerSet;
        public static Action<LeanFinger> OnFingerUp;
        public static Action<LeanFinger> OnFingerTap;

        static LeanTouch()
        {
            Engine.Resetting += () => { Fingers.Clear(); OnFingerDown = null; OnFingerSet = null; OnFingerUp = null; OnFingerTap = null; };
        }

        /// <summary>The fingers on the screen, less those over the UI if asked; none unless exactly requiredFingerCount are left (0: any).</summary>
        public static List<LeanFinger> GetFingers(bool ignoreGuiFingers, int requiredFingerCount = 0, LeanSelectable requiredSelectable = null)
        {
            var fingers = Fingers.FindAll(f => !ignoreGuiFingers || !f.IsOverGui);
            if (requiredFingerCount > 0 && fingers.Count != requiredFingerCount) fingers.Clear();
            return fingers;
        }
    }

    public static class LeanGesture
    {
        /// <summary>How much the fingers spread since the last frame, around their centre: 1 is no pinch (fewer than two fingers, or no movement).</summary>
        public static float GetPinchScale(List<LeanFinger> fingers, float wheelSensitivity = 0f)
        {
            if (fingers.Count < 2) return 1f;
            Vector2 center = Vector2.zero, lastCenter = Vector2.zero;
            foreach (LeanFinger f in fingers) { center += f.ScreenPosition; lastCenter += f.LastScreenPosition; }
            center /= fingers.Count;
            lastCenter /= fingers.Count;
            float distance = 0f, lastDistance = 0f;
            foreach (LeanFinger f in fingers)
            {
                distance += Vector2.Distance(f.ScreenPosition, center);
                lastDistance += Vector2.Distance(f.LastScreenPosition, lastCenter);
            }
            return lastDistance > 0f ? distance / lastDistance : 1f;
        }
    }
}
