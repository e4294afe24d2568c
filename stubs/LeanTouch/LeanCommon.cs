// Stand-in for Lean Common (Lean.Common), the helpers Lean Touch ships with. The interaction files
// import the namespace; only LeanTouch.GetFingers names a type of it, as its filter (null there).
namespace Lean.Common
{
    public class LeanSelectable : UnityEngine.MonoBehaviour
    {
    }
}
