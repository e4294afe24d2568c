// Stand-in for Lean Touch: a finger as the input callbacks hand it over; no input arrives. A host
// or test makes one and sets where it is and whether it is over the UI.
using UnityEngine;

namespace Lean.Touch
{
    public class LeanFinger
    {
        public Vector2 ScreenPosition;
        public Vector2 LastScreenPosition;
        public bool IsOverGui;
    }
}
